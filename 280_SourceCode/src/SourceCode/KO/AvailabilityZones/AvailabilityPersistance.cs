/*
 * Exposes availability-zone storage through IAvailabilityPersistance by passing every call, with
 * its arguments unchanged, to the static Persistance class and handing back its result. The class
 * keeps no fields, so any connection or zone state lives in Persistance, and each method is
 * virtual so a subclass can replace single operations.
 */
using System;
using System.Collections.Generic;
using SourceCode.KO.AvailabilityZones;

namespace SourceCode.KO.AvailabilityZones
{
	/// <summary>
	/// Has no constructor or fields, so instances are interchangeable: each one reaches the same
	/// static Persistance members.
	/// </summary>
	class AvailabilityPersistance : IAvailabilityPersistance
	{
		public virtual void Init(String ConnString)
		{
			Persistance.Init(ConnString);
		}
		public virtual void Unload()
		{
			Persistance.Unload();
		}
		public virtual List<String> ZoneListAll()
		{
			return Persistance.ZoneListAll();
		}
		public virtual void ZoneCreateNew(AvailabilityZone newzone)
		{
			Persistance.ZoneCreateNew(newzone);
		}
		public virtual AvailabilityZone ZoneLoad(String zonename)
		{
			return Persistance.ZoneLoad(zonename);
		}
		public virtual void ZoneSave(AvailabilityZone zone)
		{
			Persistance.ZoneSave(zone);
		}
		public virtual Boolean ZoneExists(String zonename)
		{
			return Persistance.ZoneExists(zonename);
		}
		public virtual void ZoneDelete(String zonename)
		{
			Persistance.ZoneDelete(zonename);
		}
		/// <summary>
		/// The default zone is set and read only through Persistance; this class neither checks nor
		/// caches the name.
		/// </summary>
		public virtual void ZoneSetDefault(String zonename)
		{
			Persistance.ZoneSetDefault(zonename);
		}
		public virtual String ZoneGetDefault()
		{
			return Persistance.ZoneGetDefault();
		}
		public virtual List<String> ZoneListUsers(String zonename)
		{
			return Persistance.ZoneListUsers(zonename);
		}
		public virtual void UserSetZone(String username, String zonename)
		{
			Persistance.UserSetZone(username, zonename);
		}
		public virtual String UserGetZone(String username)
		{
			return Persistance.UserGetZone(username);
		}
		public virtual void UserDeleteZone(String username)
		{
			Persistance.UserDeleteZone(username);
		}
	}
	
}
