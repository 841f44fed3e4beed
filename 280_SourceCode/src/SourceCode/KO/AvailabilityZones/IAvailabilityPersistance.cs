/*
 * Declares the storage contract behind availability zones: zones are listed, created, loaded,
 * saved, checked and deleted, one zone name can be marked default, and each user name maps to a
 * single zone name.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.KO.AvailabilityZones
{
	/// <summary>
	/// Where the availability server keeps its zones and the users' zones.
	/// </summary>
	interface IAvailabilityPersistance
	{
		void Init(String ConnString);
		List<String> ZoneListAll();
		void ZoneCreateNew(AvailabilityZone newzone);
		AvailabilityZone ZoneLoad(String zonename);
		void ZoneSave(AvailabilityZone zone);
		Boolean ZoneExists(String zonename);
		void ZoneDelete(String zonename);
		void ZoneSetDefault(String zonename);
		String ZoneGetDefault();
		List<String> ZoneListUsers(String zonename);
		void UserSetZone(String username, String zonename);
		String UserGetZone(String username);
		void UserDeleteZone(String username);
	}
}
