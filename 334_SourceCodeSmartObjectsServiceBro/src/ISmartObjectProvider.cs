/*
 * Provider contract that looks up a SmartObject by Guid and applies protected states to
 * associations, keyed by long.
 */
#region Imports

using System;
using System.Collections.Generic;

using SourceCode.SmartObjects.ServiceBrokerStore.Model;

#endregion

namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public interface ISmartObjectProvider
	{
		SmartObject GetSmartObjectInfo(Guid smartObjectGuid);
		void SetProtectedStateOnAssociations(IDictionary<long, SmartObjectAssociationProtectedState> associationProtectedStates);
	}
}
