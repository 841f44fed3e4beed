/*
 * A flat, serializable ACE that keeps its identity and class as plain fields rather than as
 * identity and entity objects. It is filled from a data reader, either one row through
 * ReadClassAce or every row through ReadClassAcl, or from an ArchiveX through Load, and written
 * out again with Save. Load and Save must handle the same eleven values in the same order, because
 * Load reads back exactly the sequence that Save wrote.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Common;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Serialization;

namespace SourceCode.Authorization
{
	/// <summary>
	/// It implements IAuthorizationAce only for the four granted and denied values. The members
	/// that return identity or entity objects, and ObjectDisplayName, throw NotSupportedException,
	/// so callers must use the flat Identity and Class properties.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("Identity={Identity}, Class={ClassName}")]
	public class AuthorizationClassAce : IAuthorizationClassAce, IAuthorizationAce
	{
		// Identity
		private Int32 _identityID;
		private String _identityName;
		private IdentityType _identityType;
		private String _identityDisplayName;
		private Boolean _identityEnabled;

		// Class
		private Guid _classID;
		private String _className;

		// Allowed / Denied
		private Int64 _granted;
		private Int64 _denied;
		private Int64 _inheritedGranted;
		private Int64 _inheritedDenied;

		/// <summary>
		/// All fields start at their defaults, and the reader methods overwrite only the fields
		/// whose column is non-null.
		/// </summary>
		internal AuthorizationClassAce()
		{
		}

		public string IdentityName
		{
			get { return _identityName; }
		}

		public IdentityType IdentityType
		{
			get { return _identityType; }
		}

		public string IdentityDisplayName
		{
			get { return _identityDisplayName; }
		}

		public bool IdentityEnabled
		{
			get { return _identityEnabled; }
		}

		public Guid ClassID
		{
			get { return _classID; }
		}

		public string ClassName
		{
			get { return _className; }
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

		public string ObjectDisplayName
		{
			get { throw new NotSupportedException(); }
		}

		public IIdentityReference Identity
		{
			get { throw new NotSupportedException(); }
		}

		public IAuthorizationEntity Entity
		{
			get { throw new NotSupportedException(); }
		}

		public IAuthorizationEntity ClassEntity
		{
			get { throw new NotSupportedException(); }
		}

		public IAuthorizationEntity AuthoritativeEntity
		{
			get { throw new NotSupportedException(); }
		}

		public IIdentityReference OwnerIdentity
		{
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Reads fields in exactly the order Save writes them: Int32, String, Byte, String, Bool,
		/// Guid, String, then four Int64 values. Any change here must be mirrored in Save, or every
		/// later field is read from the wrong position.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			if (ax == null)
			{
				throw new ArgumentNullException("ax");
			}

			_identityID = ax.GetInt32();
			_identityName = ax.GetString();
			// IdentityType travels as a single byte, so only enum values that fit in a byte
			// survive the round trip.
			_identityType = (IdentityType)ax.GetByte();
			_identityDisplayName = ax.GetString();
			_identityEnabled = ax.GetBool();
			_classID = ax.GetGuid();
			_className = ax.GetString();
			_granted = ax.GetInt64();
			_denied = ax.GetInt64();
			_inheritedGranted = ax.GetInt64();
			_inheritedDenied = ax.GetInt64();
		}

		/// <summary>
		/// Writes the eleven values in the order Load expects, starting with the identity ID, which
		/// is stored and serialized but has no property of its own.
		/// </summary>
		internal void Save(ArchiveX ax)
		{
			if (ax == null)
			{
				throw new ArgumentNullException("ax");
			}

			ax.AddInt32(_identityID);
			ax.AddString(_identityName);
			ax.AddByte((Byte)_identityType);
			ax.AddString(_identityDisplayName);
			ax.AddBool(_identityEnabled);
			ax.AddGuid(_classID);
			ax.AddString(_className);
			ax.AddInt64(_granted);
			ax.AddInt64(_denied);
			ax.AddInt64(_inheritedGranted);
			ax.AddInt64(_inheritedDenied);
		}

		/// <summary>
		/// Reads only the first row and returns null when the reader is empty; ordinals are looked
		/// up only once a row exists. A null column leaves its field at the default, so a null
		/// IdentityEnabled reads as false, a null ClassID as Guid.Empty and a null Granted as 0.
		/// </summary>
		internal static IAuthorizationClassAce ReadClassAce(IDataReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			AuthorizationClassAce ace = null;

			if (reader.Read())
			{
				ace = new AuthorizationClassAce();

				int IdentityID = reader.GetOrdinal("IdentityID");
				int IdentityFQN = reader.GetOrdinal("IdentityFQN");
				int IdentityTypeOrdinal = reader.GetOrdinal("IdentityType");
				int IdentityDisplayName = reader.GetOrdinal("IdentityDisplayName");
				int IdentityEnabled = reader.GetOrdinal("IdentityEnabled");
				int ClassID = reader.GetOrdinal("ClassID");
				int ClassName = reader.GetOrdinal("ClassName");
				int Granted = reader.GetOrdinal("Granted");
				int Denied = reader.GetOrdinal("Denied");
				int InheritedGranted = reader.GetOrdinal("InheritedGranted");
				int InheritedDenied = reader.GetOrdinal("InheritedDenied");

				if (!reader.IsDBNull(IdentityID))
				{
					ace._identityID = reader.GetInt32(IdentityID);
				}
				if (!reader.IsDBNull(IdentityFQN))
				{
					ace._identityName = reader.GetString(IdentityFQN);
				}
				if (!reader.IsDBNull(IdentityTypeOrdinal))
				{
					ace._identityType = (IdentityType)reader.GetByte(IdentityTypeOrdinal);
				}
				if (!reader.IsDBNull(IdentityDisplayName))
				{
					ace._identityDisplayName = reader.GetString(IdentityDisplayName);
				}
				if (!reader.IsDBNull(IdentityEnabled))
				{
					ace._identityEnabled = reader.GetBoolean(IdentityEnabled);
				}
				if (!reader.IsDBNull(ClassID))
				{
					ace._classID = reader.GetGuid(ClassID);
				}
				if (!reader.IsDBNull(ClassName))
				{
					ace._className = reader.GetString(ClassName);
				}
				if (!reader.IsDBNull(Granted))
				{
					ace._granted = reader.GetInt64(Granted);
				}
				if (!reader.IsDBNull(Denied))
				{
					ace._denied = reader.GetInt64(Denied);
				}
				if (!reader.IsDBNull(InheritedGranted))
				{
					ace._inheritedGranted = reader.GetInt64(InheritedGranted);
				}
				if (!reader.IsDBNull(InheritedDenied))
				{
					ace._inheritedDenied = reader.GetInt64(InheritedDenied);
				}
			}

			return ace;
		}

		/// <summary>
		/// Reads every row into an AuthorizationClassAceCollection with the same null handling as
		/// ReadClassAce. Ordinals are resolved once before the loop, and an empty reader gives an
		/// empty collection.
		/// </summary>
		internal static IEnumerable<IAuthorizationClassAce> ReadClassAcl(IDataReader reader, Filters.Criteria criteria)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			int IdentityID = reader.GetOrdinal("IdentityID");
			int IdentityFQN = reader.GetOrdinal("IdentityFQN");
			int IdentityTypeOrdinal = reader.GetOrdinal("IdentityType");
			int IdentityEnabled = reader.GetOrdinal("IdentityEnabled");
			int IdentityDisplayName = reader.GetOrdinal("IdentityDisplayName");
			int ClassID = reader.GetOrdinal("ClassID");
			int ClassName = reader.GetOrdinal("ClassName");
			int Granted = reader.GetOrdinal("Granted");
			int Denied = reader.GetOrdinal("Denied");
			int InheritedGranted = reader.GetOrdinal("InheritedGranted");
			int InheritedDenied = reader.GetOrdinal("InheritedDenied");

			bool getTotalResults = criteria != null;

			var list = new AuthorizationClassAceCollection();

			while (reader.Read())
			{
				if (getTotalResults)
				{
					if (criteria != null)
					{
						// Only a caller-supplied -1 is replaced, and only from the first row. This
						// catch takes any exception, unlike the ACE list readers, so a missing
						// TotalResults column and a value outside the Int32 range both record -2.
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
							catch
							{
								criteria.TotalResults = -2;
							}
						}
					}
					getTotalResults = false;
				}

				// A fresh instance is made for each row, and every row is added without any null
				// or duplicate filtering.
				var ace = new AuthorizationClassAce();

				if (!reader.IsDBNull(IdentityID))
				{
					ace._identityID = reader.GetInt32(IdentityID);
				}
				if (!reader.IsDBNull(IdentityFQN))
				{
					ace._identityName = reader.GetString(IdentityFQN);
				}
				if (!reader.IsDBNull(IdentityTypeOrdinal))
				{
					ace._identityType = (IdentityType)reader.GetByte(IdentityTypeOrdinal);
				}
				if (!reader.IsDBNull(IdentityDisplayName))
				{
					ace._identityDisplayName = reader.GetString(IdentityDisplayName);
				}
				if (!reader.IsDBNull(IdentityEnabled))
				{
					ace._identityEnabled = reader.GetBoolean(IdentityEnabled);
				}
				if (!reader.IsDBNull(ClassID))
				{
					ace._classID = reader.GetGuid(ClassID);
				}
				if (!reader.IsDBNull(ClassName))
				{
					ace._className = reader.GetString(ClassName);
				}
				if (!reader.IsDBNull(Granted))
				{
					ace._granted = reader.GetInt64(Granted);
				}
				if (!reader.IsDBNull(Denied))
				{
					ace._denied = reader.GetInt64(Denied);
				}
				if (!reader.IsDBNull(InheritedGranted))
				{
					ace._inheritedGranted = reader.GetInt64(InheritedGranted);
				}
				if (!reader.IsDBNull(InheritedDenied))
				{
					ace._inheritedDenied = reader.GetInt64(InheritedDenied);
				}

				list.Add(ace);
			}

			return list;
		}
	}
}
