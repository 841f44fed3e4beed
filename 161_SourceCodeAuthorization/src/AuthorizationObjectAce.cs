/*
 * Holds one entry that ties an identity to a class and an object together with Int64 granted and
 * denied rights values and their inherited counterparts, and collects such entries in a list.
 * Entries are filled from a database reader, either the first row via ReadObjectAce or all rows
 * via ReadObjectAcl, or from an ArchiveX stream via Load, and Save writes them back. The
 * collection's Save and Load wrap the per-entry calls with an Int32 count, so writer and reader
 * must agree on field order. Fields are assigned only inside this class, so callers see them as
 * read-only.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Serialization;
using SourceCode.Authorization.Filters;

using SCIAX = SourceCode.Authorization.Interfaces;

#endregion

namespace SourceCode.Authorization
{
	/// <summary>
	/// Summary description for AuthorizationObjectAce.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("Identity={Identity}, Object={ObjectName}, Class={ClassName}")]
	public class AuthorizationObjectAce :
		SCIAX.IAuthorizationObjectAce
	{
		#region Fields

		// Identity
		private Int32					_identityID;
		private String					_identityName;
		private IdentityType			_identityType;
		private String					_identityDisplayName;
		private Boolean					_identityEnabled;

		// Class
		private Guid					_classID;
		private String					_className;

		// Object
		private Guid					_objectID;
		private String					_objectName;

		// Rights
		private Int64					_granted;
		private Int64					_denied;
		/// <summary>
		/// The inherited values are kept apart from the direct Granted and Denied values; nothing
		/// in this class combines them.
		/// </summary>
		private Int64					_inheritedGranted;
		private Int64					_inheritedDenied;

		#endregion

		#region Constructors

		/// <summary>
		/// Internal, so instances are made by code in this assembly such as ReadObjectAce,
		/// ReadObjectAcl and the collection's Load; every field keeps its default (null,
		/// Guid.Empty, 0, false) until one of those fills it.
		/// </summary>
		internal AuthorizationObjectAce()
		{
		}

		#endregion

		#region Public Properties

		public String							IdentityName
		{
			get { return _identityName; }
		}

		public IdentityType						IdentityType
		{
			get { return _identityType; }
		}

		public String							IdentityDisplayName
		{
			get { return _identityDisplayName; }
		}

		public Boolean							IdentityEnabled
		{
			get { return _identityEnabled; }
		}

		public Guid								ClassID
		{
			get { return _classID; }
		}

		public String							ClassName
		{
			get { return _className; }
		}

		public Guid								ObjectID
		{
			get { return _objectID; }
		}

		public String							ObjectName
		{
			get { return _objectName; }
		}

		public Int64							Granted
		{
			get { return _granted; }
		}

		public Int64							Denied
		{
			get { return _denied; }
		}

		public Int64							InheritedGranted
		{
			get { return _inheritedGranted; }
		}

		public Int64							InheritedDenied
		{
			get { return _inheritedDenied; }
		}

		#endregion

		#region IAuthorizationObjectAce Implementation

		public String							ObjectDisplayName
		{
			get { throw new NotSupportedException(); }
		}

		public SCIAX.IIdentityReference			Identity
		{
			get { throw new NotSupportedException(); }
		}

		public SCIAX.IAuthorizationEntity		Entity
		{
			get { throw new NotSupportedException(); }
		}

		public SCIAX.IAuthorizationEntity		ClassEntity
		{
			get { throw new NotSupportedException(); }
		}

		public SCIAX.IAuthorizationEntity		AuthoritativeEntity
		{
			get { throw new NotSupportedException(); }
		}

		public SCIAX.IIdentityReference			OwnerIdentity
		{
			get { throw new NotSupportedException(); }
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Reads fields in exactly the order Save writes them; moving or adding a field on only one
		/// side shifts every later field and every later entry in the stream.
		/// </summary>
		internal void							Load(ArchiveX ax)
		{
			#region Parameter Validation

			if(ax == null)
				throw new ArgumentNullException("ax");

			#endregion

			// _identityID has no public property; it travels only through the archive and the
			// IdentityID column.
			_identityID = ax.GetInt32();
			_identityName = (String)ax.GetString();
			// IdentityType is stored as a single byte, matching the (Byte) cast in Save, so only
			// values that fit in a byte survive the round trip unchanged.
			_identityType = (IdentityType)ax.GetByte();
			_identityDisplayName = (String)ax.GetString();
			_identityEnabled = ax.GetBool();
			_classID = ax.GetGuid();
			_className = (String)ax.GetString();
			_objectID = ax.GetGuid();
			_objectName = (String)ax.GetString();
			_granted = ax.GetInt64();
			_denied = ax.GetInt64();
			_inheritedGranted = ax.GetInt64();
			_inheritedDenied = ax.GetInt64();
		}

		/// <summary>
		/// Mirror of Load; a new field must be written here at the same position it is read there.
		/// </summary>
		internal void							Save(ArchiveX ax)
		{
			#region Parameter Validation

			if(ax == null)
				throw new ArgumentNullException("ax");

			#endregion

			ax.AddInt32(_identityID);
			ax.AddString(_identityName);
			ax.AddByte((Byte)_identityType);
			ax.AddString(_identityDisplayName);
			ax.AddBool(_identityEnabled);
			ax.AddGuid(_classID);
			ax.AddString(_className);
			ax.AddGuid(_objectID);
			ax.AddString(_objectName);
			ax.AddInt64(_granted);
			ax.AddInt64(_denied);
			ax.AddInt64(_inheritedGranted);
			ax.AddInt64(_inheritedDenied);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Builds at most one entry from the reader's next row and returns null when no row
		/// remains; any later rows are left unread. Ordinals are looked up only after a row is
		/// found, so an empty result does not need the columns to exist.
		/// </summary>
		internal static SCIAX.IAuthorizationObjectAce	ReadObjectAce(IDataReader reader)
		{
			#region Parameter Validation

			if(reader == null)
				throw new ArgumentNullException("reader");
			
			#endregion
			
			AuthorizationObjectAce ace = null;

			if(reader.Read())
			{
				ace = new AuthorizationObjectAce();

				#region Ordinals
				
				// The identity name comes from the IdentityFQN column; each named column must be
				// in the result set or GetOrdinal fails.
				Int32
					ordIdentityID					= reader.GetOrdinal("IdentityID"),
					ordIdentityName					= reader.GetOrdinal("IdentityFQN"),
					ordIdentityType					= reader.GetOrdinal("IdentityType"),
					ordIdentityDisplayName			= reader.GetOrdinal("IdentityDisplayName"),
					ordIdentityEnabled				= reader.GetOrdinal("IdentityEnabled"),
					ordClassID						= reader.GetOrdinal("ClassID"),
					ordClassName					= reader.GetOrdinal("ClassName"),
					ordObjectID						= reader.GetOrdinal("ObjectID"),
					ordObjectName					= reader.GetOrdinal("ObjectName"),
					ordGranted						= reader.GetOrdinal("Granted"),
					ordDenied						= reader.GetOrdinal("Denied"),
					ordInheritedGranted				= reader.GetOrdinal("InheritedGranted"),
					ordInheritedDenied				= reader.GetOrdinal("InheritedDenied");
							
				#endregion

				#region Data
				
				// A DBNull column leaves the field at its default, so a null ClassID stays
				// Guid.Empty and a null Granted stays 0, indistinguishable from a stored 0.
				if(!reader.IsDBNull(ordIdentityID)) ace._identityID = reader.GetInt32(ordIdentityID);
				if(!reader.IsDBNull(ordIdentityName)) ace._identityName = reader.GetString(ordIdentityName);
				if(!reader.IsDBNull(ordIdentityType)) ace._identityType = (IdentityType)reader.GetByte(ordIdentityType);
				if(!reader.IsDBNull(ordIdentityDisplayName)) ace._identityDisplayName = reader.GetString(ordIdentityDisplayName);
				if(!reader.IsDBNull(ordIdentityEnabled)) ace._identityEnabled = reader.GetBoolean(ordIdentityEnabled);
				if(!reader.IsDBNull(ordClassID)) ace._classID = reader.GetGuid(ordClassID);
				if(!reader.IsDBNull(ordClassName)) ace._className = reader.GetString(ordClassName);
				if(!reader.IsDBNull(ordObjectID)) ace._objectID = reader.GetGuid(ordObjectID);
				if(!reader.IsDBNull(ordObjectName)) ace._objectName = reader.GetString(ordObjectName);
				if(!reader.IsDBNull(ordGranted)) ace._granted = reader.GetInt64(ordGranted);
				if(!reader.IsDBNull(ordDenied)) ace._denied = reader.GetInt64(ordDenied);
				if(!reader.IsDBNull(ordInheritedGranted)) ace._inheritedGranted = reader.GetInt64(ordInheritedGranted);
				if(!reader.IsDBNull(ordInheritedDenied)) ace._inheritedDenied = reader.GetInt64(ordInheritedDenied);

				#endregion
			}

			return ace;
		}

		/// <summary>
		/// Turns every remaining row into an entry and returns them in a new
		/// AuthorizationObjectAceCollection, which is empty when the reader has no rows. Unlike
		/// ReadObjectAce, ordinals are resolved before reading, so every column must be present
		/// even for an empty result.
		/// </summary>
		internal static IEnumerable<SCIAX.IAuthorizationObjectAce>	ReadObjectAcl(IDataReader reader, Criteria criteria)
		{
			#region Parameter Validation

			if(reader == null)
				throw new ArgumentNullException("reader");
			
			#endregion
			
			#region Ordinals
				
			Int32
				ordIdentityID						= reader.GetOrdinal("IdentityID"),
				ordIdentityName						= reader.GetOrdinal("IdentityFQN"),
				ordIdentityType						= reader.GetOrdinal("IdentityType"),
				ordIdentityDisplayName				= reader.GetOrdinal("IdentityDisplayName"),
				ordIdentityEnabled					= reader.GetOrdinal("IdentityEnabled"),
				ordClassID							= reader.GetOrdinal("ClassID"),
				ordClassName						= reader.GetOrdinal("ClassName"),
				ordObjectID							= reader.GetOrdinal("ObjectID"),
				ordObjectName						= reader.GetOrdinal("ObjectName"),
				ordGranted							= reader.GetOrdinal("Granted"),
				ordDenied							= reader.GetOrdinal("Denied"),
				ordInheritedGranted					= reader.GetOrdinal("InheritedGranted"),
				ordInheritedDenied					= reader.GetOrdinal("InheritedDenied");

			#endregion

			// TotalResults is looked at only when criteria is supplied, and only on the first row,
			// because the flag is cleared after that row.
			Boolean								parseTotalResults = (criteria != null);
			AuthorizationObjectAceCollection	aceCollection = new AuthorizationObjectAceCollection();

			while(reader.Read())
			{
				#region Data
				
				if(parseTotalResults)
				{
					// Only a TotalResults of -1 is replaced; any other value set beforehand is
					// kept. With no rows it stays -1.
					if(criteria != null && criteria.TotalResults == -1)
					{
						// Any failure here, such as a missing TotalResults column or a value like
						// 3000000000 that overflows Convert.ToInt32, sets TotalResults to -2
						// instead of ending the read; a DBNull value leaves it at -1.
						try
						{
							Int32 ordTotalResults = reader.GetOrdinal("TotalResults");

							if(!reader.IsDBNull(ordTotalResults))
								criteria.TotalResults = Convert.ToInt32(reader.GetInt64(ordTotalResults));
						}
						catch { criteria.TotalResults = -2; }
					}

					parseTotalResults = false;
				}

				AuthorizationObjectAce ace = new AuthorizationObjectAce();
			
				// Same null-tolerant mapping as in ReadObjectAce; a change to the column list must
				// be made in both methods.
				if(!reader.IsDBNull(ordIdentityID)) ace._identityID = reader.GetInt32(ordIdentityID);
				if(!reader.IsDBNull(ordIdentityName)) ace._identityName = reader.GetString(ordIdentityName);
				if(!reader.IsDBNull(ordIdentityType)) ace._identityType = (IdentityType)reader.GetByte(ordIdentityType);
				if(!reader.IsDBNull(ordIdentityDisplayName)) ace._identityDisplayName = reader.GetString(ordIdentityDisplayName);
				if(!reader.IsDBNull(ordIdentityEnabled)) ace._identityEnabled = reader.GetBoolean(ordIdentityEnabled);
				if(!reader.IsDBNull(ordClassID)) ace._classID = reader.GetGuid(ordClassID);
				if(!reader.IsDBNull(ordClassName)) ace._className = reader.GetString(ordClassName);
				if(!reader.IsDBNull(ordObjectID)) ace._objectID = reader.GetGuid(ordObjectID);
				if(!reader.IsDBNull(ordObjectName)) ace._objectName = reader.GetString(ordObjectName);
				if(!reader.IsDBNull(ordGranted)) ace._granted = reader.GetInt64(ordGranted);
				if(!reader.IsDBNull(ordDenied)) ace._denied = reader.GetInt64(ordDenied);
				if(!reader.IsDBNull(ordInheritedGranted)) ace._inheritedGranted = reader.GetInt64(ordInheritedGranted);
				if(!reader.IsDBNull(ordInheritedDenied)) ace._inheritedDenied = reader.GetInt64(ordInheritedDenied);

				aceCollection.Add(ace);

				#endregion		
			}
			
			// The collection is fully built before returning, so the caller may close the reader
			// as soon as this method returns.
			return aceCollection;
		}

		#endregion
	}

	/// <summary>
	/// List-backed collection with no removal; only Load empties it. The debugger shows its
	/// elements through EnumerableDebuggerProxy.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("Count = {Count}")]
	[DebuggerTypeProxy(typeof(SourceCode.Authorization.EnumerableDebuggerProxy))]
	public class AuthorizationObjectAceCollection :
		IEnumerable<SCIAX.IAuthorizationObjectAce>
	{
		#region Fields

		private List<SCIAX.IAuthorizationObjectAce> _items = new List<SCIAX.IAuthorizationObjectAce>();

		#endregion

		#region Constructors

		internal AuthorizationObjectAceCollection()
		{
		}

		#endregion

		#region Public Properties

		public Int32									Count
		{
			get { return _items.Count; }
		}
		
		/// <summary>
		/// Passes straight to the list, so an index outside 0 to Count - 1 throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public SCIAX.IAuthorizationObjectAce			this[Int32 index]
		{
			get { return _items[index]; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Accepts any IAuthorizationObjectAce, but Save later requires each item to be an
		/// AuthorizationObjectAce.
		/// </summary>
		public void										Add(SCIAX.IAuthorizationObjectAce item)
		{
			_items.Add(item);
		}

		#endregion

		#region IEnumerable Implementation

		public IEnumerator<SCIAX.IAuthorizationObjectAce>	GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator					System.Collections.IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	
		#endregion

		#region Internal Methods

		/// <summary>
		/// Writes the item count and then each entry, the layout Load reads back; three entries
		/// become an Int32 3 followed by three entry records.
		/// </summary>
		internal void									Save(ArchiveX ax)
		{
			#region Parameter Validation

			if(ax == null)
				throw new ArgumentNullException("ax");

			#endregion

			ax.AddInt32(_items.Count);
			
			// The foreach casts every item to AuthorizationObjectAce, so an item of another
			// IAuthorizationObjectAce type makes Save throw InvalidCastException.
			foreach(AuthorizationObjectAce item in _items)
				item.Save(ax);
		}

		internal void									Load(ArchiveX ax)
		{
			#region Parameter Validation

			if(ax == null)
				throw new ArgumentNullException("ax");

			#endregion

			// Clearing first makes Load replace the current contents rather than append to them.
			_items.Clear();

			// A count of zero or less yields an empty collection, since the loop body never runs.
			Int32 total = ax.GetInt32();

			for(Int32 i = 0; i < total; i++)
			{
				AuthorizationObjectAce item = new AuthorizationObjectAce();
				item.Load(ax);
				_items.Add(item);
			}
		}

		#endregion
	}
}
