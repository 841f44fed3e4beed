/*
 * Scheduling store: sets an instance's sync interval in minutes, stamps its last sync time by id,
 * and lists the instances ready for sync.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Sync.Interfaces
{
	public interface ISchedulerRepository
	{
		IProviderInstance UpdateProviderInstanceSchedule(string providerName, string providerInstanceName, int syncIntervalMinutes);

		IProviderInstance UpdateProviderInstanceLastSync(int id, DateTimeOffset lastSyncDateOffset);

		IEnumerable<IProviderInstance> ListProviderInstancesReadyForSync();
	}
}
