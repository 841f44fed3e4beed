/*
 * Turns rows of an IDataReader into access-control entries, each pairing an identity with an
 * entity and four 64-bit granted and denied values that never change after construction. There are
 * two read paths. In one, the caller supplies the entity type and the row carries an authoritative
 * entity. In the other, the row carries its own entity type, a class entity and an owner identity.
 * ReadAce reads only the first row and returns null when there is none, while ReadAcl resolves
 * column ordinals once, walks every row into an AuthorizationAceCollection and, given a Criteria,
 * may fill in its TotalResults from the first row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using SourceCode.Hosting.Common;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Authorization.Filters;
using SourceCode.Authorization.Interfaces;
using SourceCode.Authorization.Interfaces.Internal;

namespace SourceCode.Authorization
{
	using IAuthorizationIdentity = IIdentityReference;

	/// <summary>
	/// Every field is set only in a constructor and exposed through get-only properties, so an
	/// instance never changes after it is built.
	/// </summary>
	[DebuggerDisplay("Identity={Identity}, Entity={Entity}")]
	public class AuthorizationAce : IAuthorizationAce
	{
		/// <summary>
		/// Shared instance from the parameterless constructor, so its entity, identities and all
		/// four values stay at their defaults (null and zero); it skips the entity null check that
		/// the full constructor enforces.
		/// </summary>
		private static readonly IAuthorizationAce _empty = new AuthorizationAce();
		private IIdentityReference _identity;
		private IAuthorizationEntity _entity;
		/// <summary>
		/// The seven-argument constructor sets this to AuthorizationClass.EmptyEntity; only the
		/// owner-aware read path supplies a class entity taken from the row.
		/// </summary>
		private IAuthorizationEntity _classEntity;
		private IAuthorizationEntity _authoritativeEntity;
		private Int64 _granted;
		private Int64 _denied;
		private Int64 _inheritedGranted;
		private Int64 _inheritedDenied;
		/// <summary>
		/// Null unless the owner-aware read path found a non-null, non-zero OwnerIdentityID.
		/// </summary>
		private IIdentityReference _ownerIdentity;

		public static IAuthorizationAce Empty
		{
			get { return _empty; }
		}

		internal AuthorizationAce()
		{
		}

		/// <summary>
		/// Used by the path where the caller supplies the entity type: it fills ClassEntity with
		/// AuthorizationClass.EmptyEntity and leaves OwnerIdentity null.
		/// </summary>
		internal AuthorizationAce(Int64 granted,
			Int64 denied,
			Int64 inheritedGranted,
			Int64 inheritedDenied,
			IAuthorizationEntity entity,
			IAuthorizationEntity authoritativeEntity,
			IIdentityReference identity)
			: this(granted, denied, inheritedGranted, inheritedDenied, entity, AuthorizationClass.EmptyEntity, authoritativeEntity, identity, null)
		{
		}

		internal AuthorizationAce(Int64 granted,
			Int64 denied,
			Int64 inheritedGranted,
			Int64 inheritedDenied,
			IAuthorizationEntity entity,
			IAuthorizationEntity classEntity,
			IAuthorizationEntity authoritativeEntity,
			IIdentityReference identity,
			IIdentityReference ownerIdentity)
		{
			// Entity is the only required argument; the identity, owner, class entity and
			// authoritative entity may each be null.
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			_granted = granted;
			_denied = denied;
			_inheritedDenied = inheritedDenied;
			_inheritedGranted = inheritedGranted;

			_entity = entity;
			_classEntity = classEntity;
			_identity = identity;
			_authoritativeEntity = authoritativeEntity;
			_ownerIdentity = ownerIdentity;
		}

		public IIdentityReference Identity
		{
			get { return _identity; }
		}

		public IAuthorizationEntity Entity
		{
			get { return _entity; }
		}

		public IAuthorizationEntity ClassEntity
		{
			get { return _classEntity; }
		}

		public IAuthorizationEntity AuthoritativeEntity
		{
			get { return _authoritativeEntity; }
		}

		public Int64 Granted
		{
			get { return _granted; }
		}

		public Int64 Denied
		{
			get { return _denied; }
		}

		public Int64 InheritedGranted
		{
			get { return _inheritedGranted; }
		}

		public Int64 InheritedDenied
		{
			get { return _inheritedDenied; }
		}

		public IIdentityReference OwnerIdentity
		{
			get
			{
					return _ownerIdentity;
			}

		}

		/// <summary>
		/// Advances the reader exactly once, so a second call reads the next row; with no row it
		/// returns null instead of throwing. Every listed column must exist in the result set,
		/// because GetOrdinal is called for each of them before any value is read.
		/// </summary>
		internal static IAuthorizationAce ReadAce(EntityType entityType, IDataReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			if (reader.Read())
			{
				int IdentityID = reader.GetOrdinal("IdentityID");
				int IdentityFQN = reader.GetOrdinal("IdentityFQN");
				int IdentityType = reader.GetOrdinal("IdentityType");
				int IdentityDisplayName = reader.GetOrdinal("IdentityDisplayName");
				int IdentityEnabled = reader.GetOrdinal("IdentityEnabled");
				int EntityID = reader.GetOrdinal("EntityID");
				int EntityName = reader.GetOrdinal("EntityName");
				int Granted = reader.GetOrdinal("Granted");
				int Denied = reader.GetOrdinal("Denied");
				int InheritedGranted = reader.GetOrdinal("InheritedGranted");
				int InheritedDenied = reader.GetOrdinal("InheritedDenied");
				int AuthoritativeEntityID = reader.GetOrdinal("AuthoritativeEntityID");
				int AuthoritativeEntityName = reader.GetOrdinal("AuthoritativeEntityName");

				return ReadAceGivenOrdinals(
					entityType,
					reader,
					IdentityID,
					IdentityFQN,
					IdentityType,
					IdentityDisplayName,
					IdentityEnabled,
					EntityID,
					EntityName,
					Granted,
					Denied,
					InheritedGranted,
					InheritedDenied,
					AuthoritativeEntityID,
					AuthoritativeEntityName
					);
			}

			return null;
		}

		/// <summary>
		/// Builds one ACE from the current row and stamps the supplied entityType on both the
		/// entity and the authoritative entity. Nullable columns fall back to defaults: IdentityID
		/// to 0, IdentityType to User, entity IDs to Guid.Empty, names to null and each of the four
		/// values to 0. IdentityFQN, IdentityDisplayName and IdentityEnabled are read without a
		/// null check, so rows are expected to carry them.
		/// </summary>
		private static IAuthorizationAce ReadAceGivenOrdinals(
			EntityType entityType,
			IDataReader reader,
			int ordinalIdentityId,
			int ordinalIdentityFQN,
			int ordinalIdentityType,
			int ordinalIdentityDisplayName,
			int ordinalIdentityEnabled,
			int ordinalEntityId,
			int ordinalEntityName,
			int ordinalGranted,
			int ordinalDenied,
			int ordinalInheritedGranted,
			int ordinalInheritedDenied,
			int ordinalAuthoritativeEntityId,
			int ordinalAuthoritativeEntityName)
		{
			// A null IdentityID still produces an identity object with ID 0, whereas the
			// owner-aware path leaves the identity null in that case.
			int identityId = (reader.IsDBNull(ordinalIdentityId)) ? 0 : reader.GetInt32(ordinalIdentityId);
			IAuthorizationIdentity identity = new ConcreteAuthorizationIdentity(
				identityId,
				new FQName(reader.GetString(ordinalIdentityFQN)),
				(reader.IsDBNull(ordinalIdentityType)) ? IdentityType.User : (IdentityType)reader.GetByte(ordinalIdentityType),
				reader.GetBoolean(ordinalIdentityEnabled),
				reader.GetString(ordinalIdentityDisplayName));

			IAuthorizationEntity entity = new AuthorizationEntity(
				(reader.IsDBNull(ordinalEntityId)) ? Guid.Empty : reader.GetGuid(ordinalEntityId),
				(reader.IsDBNull(ordinalEntityName)) ? null : reader.GetString(ordinalEntityName),
				entityType
				);

			IAuthorizationEntity authoritativeEntity = new AuthorizationEntity(
				(reader.IsDBNull(ordinalAuthoritativeEntityId)) ? Guid.Empty : reader.GetGuid(ordinalAuthoritativeEntityId),
				(reader.IsDBNull(ordinalAuthoritativeEntityName)) ? null : reader.GetString(ordinalAuthoritativeEntityName),
				entityType
				);

			// Goes through the seven-argument constructor, so ClassEntity becomes
			// AuthorizationClass.EmptyEntity and OwnerIdentity stays null.
			return new AuthorizationAce(
				(reader.IsDBNull(ordinalGranted)) ? (0) : reader.GetInt64(ordinalGranted),
				(reader.IsDBNull(ordinalDenied)) ? (0) : reader.GetInt64(ordinalDenied),
				(reader.IsDBNull(ordinalInheritedGranted)) ? (0) : reader.GetInt64(ordinalInheritedGranted),
				(reader.IsDBNull(ordinalInheritedDenied)) ? (0) : reader.GetInt64(ordinalInheritedDenied),
				entity,
				authoritativeEntity,
				identity);
		}

		/// <summary>
		/// Owner-aware variant: the row states its own EntityType and may carry a class entity and
		/// an owner. Like the overload above, it reads a single row and returns null when the
		/// reader is empty.
		/// </summary>
		internal static IAuthorizationAce ReadAce(IDataReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			if (reader.Read())
			{
				int IdentityID = reader.GetOrdinal("IdentityID");
				int IdentityFQN = reader.GetOrdinal("IdentityFQN");
				int IdentityType = reader.GetOrdinal("IdentityType");
				int IdentityDisplayName = reader.GetOrdinal("IdentityDisplayName");
				int IdentityEnabled = reader.GetOrdinal("IdentityEnabled");
				int EntityType = reader.GetOrdinal("EntityType");
				int EntityID = reader.GetOrdinal("EntityID");
				int EntityName = reader.GetOrdinal("EntityName");
				int ClassEntityID = reader.GetOrdinal("ClassEntityID");
				int ClassEntityName = reader.GetOrdinal("ClassEntityName");
				int Granted = reader.GetOrdinal("Granted");
				int Denied = reader.GetOrdinal("Denied");
				int InheritedGranted = reader.GetOrdinal("InheritedGranted");
				int InheritedDenied = reader.GetOrdinal("InheritedDenied");

				int OwnerIdentityID = reader.GetOrdinal("OwnerIdentityID");
				int OwnerIdentityFQN = reader.GetOrdinal("OwnerIdentityFQN");
				int OwnerIdentityType = reader.GetOrdinal("OwnerIdentityType");
				int OwnerIdentityDisplayName = reader.GetOrdinal("OwnerIdentityDisplayName");

				return ReadAceGivenOrdinals(
					reader,
					IdentityID,
					IdentityFQN,
					IdentityType,
					IdentityDisplayName,
					IdentityEnabled,
					EntityType,
					EntityID,
					EntityName,
					ClassEntityID,
					ClassEntityName,
					Granted,
					Denied,
					InheritedGranted,
					InheritedDenied,
					OwnerIdentityID,
					OwnerIdentityFQN,
					OwnerIdentityType,
					OwnerIdentityDisplayName);
			}

			return null;
		}

		/// <summary>
		/// Builds one ACE in which each related object is optional and depends on its key column.
		/// For example, a row with IdentityID 0, a non-null EntityType and a null ClassEntityID
		/// gives a null identity, an entity of that type, and a class entity copied from
		/// AuthorizationClass.EmptyEntity.
		/// </summary>
		private static IAuthorizationAce ReadAceGivenOrdinals(
			IDataReader reader,
			int ordinalIdentityId,
			int ordinalIdentityFQN,
			int ordinalIdentityType,
			int ordinalIdentityDisplayName,
			int ordinalIdentityEnabled,
			int ordinalEntityType,
			int ordinalEntityId,
			int ordinalEntityName,
			int ordinalClassEntityId,
			int ordinalClassEntityName,
			int ordinalGranted,
			int ordinalDenied,
			int ordinalInheritedGranted,
			int ordinalInheritedDenied,
			int ordinalOwnerIdentityId,
			int ordinalOwnerIdentityFQN,
			int ordinalOwnerIdentityType,
			int ordinalOwnerIdentityDisplayName)
		{
			IAuthorizationIdentity identity = null;
			IAuthorizationEntity entity = null;
			IAuthorizationEntity classEntity = null;
			IAuthorizationEntity authoritativeEntity = null;
			IAuthorizationIdentity ownerIdentity = null;

			int? identityIdNullable = reader.IsDBNull(ordinalIdentityId)
					? (int?)null
					: reader.GetInt32(ordinalIdentityId);

			// The EntityType column is read as an Int32 and later cast to the EntityType enum.
			int? entityType = reader.IsDBNull(ordinalEntityType)
				? (int?)null
				: reader.GetInt32(ordinalEntityType);

			var ownerIdentityId = reader.IsDBNull(ordinalOwnerIdentityId)
				? (int?)null
				: reader.GetInt32(ordinalOwnerIdentityId);

			Guid? classEntityId = reader.IsDBNull(ordinalClassEntityId)
				? (Guid?)null
				: reader.GetGuid(ordinalClassEntityId);

			// Null and 0 both mean no identity, so the entry is built with a null Identity.
			if (identityIdNullable != null && identityIdNullable != 0)
			{
				int identityId = identityIdNullable.Value;

				identity = new ConcreteAuthorizationIdentity(
					identityId,
					new FQName(reader.GetString(ordinalIdentityFQN)),
					(reader.IsDBNull(ordinalIdentityType)) ? IdentityType.User : (IdentityType)reader.GetByte(ordinalIdentityType),
					reader.GetBoolean(ordinalIdentityEnabled),
					reader.GetString(ordinalIdentityDisplayName));

			}

			// When EntityType is null the entity stays null, and the full constructor then throws
			// ArgumentNullException for entity.
			if (entityType != null)
			{
				entity = new AuthorizationEntity(
					(reader.IsDBNull(ordinalEntityId)) ? Guid.Empty : reader.GetGuid(ordinalEntityId),
					(reader.IsDBNull(ordinalEntityName)) ? null : reader.GetString(ordinalEntityName),
					(EntityType)entityType.Value);

			}

			if (classEntityId != null)
			{
				classEntity = new AuthorizationEntity(
					(reader.IsDBNull(ordinalClassEntityId)) ? Guid.Empty : reader.GetGuid(ordinalClassEntityId),
					(reader.IsDBNull(ordinalClassEntityName)) ? null : reader.GetString(ordinalClassEntityName),
					EntityType.Class);
			}
			else
			{
				// Without a class entity in the row, fall back to the default class
				classEntity = new AuthorizationEntity(
					AuthorizationClass.EmptyEntity.ID,
					AuthorizationClass.EmptyEntity.Name,
					EntityType.Class);
			}

			// Same rule as for the main identity: null or 0 leaves OwnerIdentity null. The owner
			// is always created as enabled, because no enabled column is read for it.
			if (ownerIdentityId != null && ownerIdentityId != 0)
			{
				int identityId = ownerIdentityId.Value;

				ownerIdentity = new ConcreteAuthorizationIdentity(
					identityId,
					new FQName(reader.GetString(ordinalOwnerIdentityFQN)),
					(reader.IsDBNull(ordinalOwnerIdentityType)) ? IdentityType.User : (IdentityType)reader.GetByte(ordinalOwnerIdentityType),
					true,
					reader.GetString(ordinalOwnerIdentityDisplayName));
			}

			return new AuthorizationAce(
				(reader.IsDBNull(ordinalGranted)) ? (0) : reader.GetInt64(ordinalGranted),
				(reader.IsDBNull(ordinalDenied)) ? (0) : reader.GetInt64(ordinalDenied),
				(reader.IsDBNull(ordinalInheritedGranted)) ? (0) : reader.GetInt64(ordinalInheritedGranted),
				(reader.IsDBNull(ordinalInheritedDenied)) ? (0) : reader.GetInt64(ordinalInheritedDenied),
				entity,
				classEntity,
				authoritativeEntity,
				identity,
				ownerIdentity);
		}

		/// <summary>
		/// Resolves all column ordinals before the loop and reuses them for every row; an empty
		/// reader yields an empty collection, not null.
		/// </summary>
		internal static IEnumerable<IAuthorizationAce> ReadAcl(EntityType entityType, IDataReader reader, Criteria criteria)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			int IdentityID = reader.GetOrdinal("IdentityID");
			int IdentityFQN = reader.GetOrdinal("IdentityFQN");
			int IdentityType = reader.GetOrdinal("IdentityType");
			int IdentityDisplayName = reader.GetOrdinal("IdentityDisplayName");
			int IdentityEnabled = reader.GetOrdinal("IdentityEnabled");
			int EntityID = reader.GetOrdinal("EntityID");
			int EntityName = reader.GetOrdinal("EntityName");
			int Granted = reader.GetOrdinal("Granted");
			int Denied = reader.GetOrdinal("Denied");
			int InheritedGranted = reader.GetOrdinal("InheritedGranted");
			int InheritedDenied = reader.GetOrdinal("InheritedDenied");
			int AuthoritativeEntityID = reader.GetOrdinal("AuthoritativeEntityID");
			int AuthoritativeEntityName = reader.GetOrdinal("AuthoritativeEntityName");
			// This flag limits the total-results lookup to the first row; every later row skips
			// it.
			bool getTotalResults = criteria != null;

			AuthorizationAceCollection list = new AuthorizationAceCollection();

			while (reader.Read())
			{
				if (getTotalResults)
				{
					if (criteria != null)
					{
						// Only a TotalResults of -1 is overwritten, so a total the caller already
						// set is kept. A null column leaves it at -1. A value outside the Int32
						// range, such as 3,000,000,000, makes Convert.ToInt32 throw
						// OverflowException, and -2 is recorded instead. Any other exception, such
						// as one from GetOrdinal, propagates to the caller.
						if (criteria.TotalResults == -1)
						{
							try
							{
								int tr = reader.GetOrdinal("TotalResults");
								if (!reader.IsDBNull(tr))
								{
									criteria.TotalResults = Convert.ToInt32(reader.GetInt64(tr));
								}
							}
							catch (OverflowException)
							{
								criteria.TotalResults = -2;
							}
						}
					}
					getTotalResults = false;
				}

				IAuthorizationAce ace = ReadAceGivenOrdinals(
					entityType,
					reader,
					IdentityID,
					IdentityFQN,
					IdentityType,
					IdentityDisplayName,
					IdentityEnabled,
					EntityID,
					EntityName,
					Granted,
					Denied,
					InheritedGranted,
					InheritedDenied,
					AuthoritativeEntityID,
					AuthoritativeEntityName);

				if (ace != null)
				{
					list.Add(ace);
				}
			}

			return list;
		}

		/// <summary>
		/// Owner-aware list read with the same loop and TotalResults handling as the overload
		/// above; each row goes through the owner-aware builder, so a row with a null EntityType
		/// makes the whole call throw.
		/// </summary>
		internal static IEnumerable<IAuthorizationAce> ReadAcl(IDataReader reader, Criteria criteria)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			int IdentityID = reader.GetOrdinal("IdentityID");
			int IdentityFQN = reader.GetOrdinal("IdentityFQN");
			int IdentityType = reader.GetOrdinal("IdentityType");
			int IdentityDisplayName = reader.GetOrdinal("IdentityDisplayName");
			int IdentityEnabled = reader.GetOrdinal("IdentityEnabled");
			int EntityType = reader.GetOrdinal("EntityType");
			int EntityID = reader.GetOrdinal("EntityID");
			int EntityName = reader.GetOrdinal("EntityName");
			int ClassEntityID = reader.GetOrdinal("ClassEntityID");
			int ClassEntityName = reader.GetOrdinal("ClassEntityName");
			int Granted = reader.GetOrdinal("Granted");
			int Denied = reader.GetOrdinal("Denied");
			int InheritedGranted = reader.GetOrdinal("InheritedGranted");
			int InheritedDenied = reader.GetOrdinal("InheritedDenied");

			int OwnerIdentityID = reader.GetOrdinal("OwnerIdentityID");
			int OwnerIdentityFQN = reader.GetOrdinal("OwnerIdentityFQN");
			int OwnerIdentityType = reader.GetOrdinal("OwnerIdentityType");
			int OwnerIdentityDisplayName = reader.GetOrdinal("OwnerIdentityDisplayName");

			bool getTotalResults = criteria != null;

			AuthorizationAceCollection list = new AuthorizationAceCollection();

			while (reader.Read())
			{
				if (getTotalResults)
				{
					if (criteria != null)
					{
						if (criteria.TotalResults == -1)
						{
							try
							{
								int tr = reader.GetOrdinal("TotalResults");
								if (!reader.IsDBNull(tr))
								{
									criteria.TotalResults = Convert.ToInt32(reader.GetInt64(tr));
								}
							}
							catch (OverflowException)
							{
								criteria.TotalResults = -2;
							}
						}
					}
					getTotalResults = false;
				}

				IAuthorizationAce ace = ReadAceGivenOrdinals(
					reader,
					IdentityID,
					IdentityFQN,
					IdentityType,
					IdentityDisplayName,
					IdentityEnabled,
					EntityType,
					EntityID,
					EntityName,
					ClassEntityID,
					ClassEntityName,
					Granted,
					Denied,
					InheritedGranted,
					InheritedDenied,
					OwnerIdentityID,
					OwnerIdentityFQN,
					OwnerIdentityType,
					OwnerIdentityDisplayName);

				if (ace != null)
				{
					list.Add(ace);
				}
			}

			return list;
		}
	}
}
