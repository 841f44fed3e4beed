/*
 * Holds the metadata of one style profile and moves it between three forms. Load and Save read and
 * write an ArchiveX stream in one fixed field order. Read turns the rows of an IDataReader into a
 * StyleProfileInfoCollection. That collection is owned by a new StyleProfileExplorer built from
 * the given criteria. When the criteria has groupers, Read also files each profile into the
 * explorer's groups, using a "__Group" column. IsSystem and IsInternal are derived from bits in
 * Flags and are not stored on their own.
 */
using System;
using System.Data;

using SourceCode.Forms.Management.Filters;
using SourceCode.Serialization;
using System.Diagnostics;

namespace SourceCode.Forms.Management
{
	[DebuggerDisplay("{Name}, Guid={Guid}")]
	public sealed class StyleProfileInfo : IBaseNamedObject, IVersioningObject
	{
		private FormsManager _manager;

		/// <summary>
		/// A new Guid is assigned so that an instance not yet loaded still has its own primary key
		/// in the keyed collections; Load and Read overwrite it when the source has an ID.
		/// </summary>
		internal StyleProfileInfo(FormsManager manager)
		{
			this.Guid = Guid.NewGuid();

			_manager = manager;
		}

		public Guid Guid
		{
			get;
			internal set;
		}

		public string Name
		{
			get;
			internal set;
		}

		public string DisplayName
		{
			get;
			internal set;
		}

		public string Description
		{
			get;
			internal set;
		}

		public string CategoryPath
		{
			get;
			internal set;
		}

		public string CreatedBy
		{
			get;
			internal set;
		}

		public DateTime CreatedDate
		{
			get;
			internal set;
		}

		public string ModifiedBy
		{
			get;
			internal set;
		}

		public DateTime ModifiedDate
		{
			get;
			internal set;
		}

		public int Version
		{
			get;
			internal set;
		}

		public bool IsCheckedOut
		{
			get;
			internal set;
		}

		public string CheckedOutBy
		{
			get;
			internal set;
		}

		internal StyleProfileFlags Flags
		{
			get;
			set;
		}

		public bool IsSystem
		{
			get
			{
				// True only when the IsSystem bit is set; any other bits in Flags do not change
				// the result.
				return ((this.Flags & StyleProfileFlags.IsSystem) == StyleProfileFlags.IsSystem);
			}
		}

		public bool IsInternal
		{
			get
			{
				return ((this.Flags & StyleProfileFlags.IsInternal) == StyleProfileFlags.IsInternal);
			}
		}

		[Obsolete()]
		public FormPermissions Permissions
		{
			get;
			internal set;
		}

		public CreationMethod CreationMethod
		{
			get
			{
				// Does not depend on this instance; every profile returns the result of the same
				// call with the same constant arguments.
				return Global.GetCreationMethod(false, true);
			}
		}

		/// <summary>
		/// Builds a profile tied to the given manager and fills it from the current position of the
		/// archive.
		/// </summary>
		internal static StyleProfileInfo Create(ArchiveX ax, FormsManager manager)
		{
			ThrowHelper.CheckNull("ax", ax);

			StyleProfileInfo si = new StyleProfileInfo(manager);
			si.Load(ax);

			return si;
		}

		/// <summary>
		/// The read order must match Save field for field, because the archive holds no field
		/// names. Dates are stored in UTC and converted to local time here.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			this.Guid = ax.GetGuid();
			this.Name = ax.GetString();
			this.DisplayName = ax.GetString();
			this.Description = ax.GetString();
			this.CategoryPath = ax.GetString();
			this.CreatedBy = ax.GetString();
			this.CreatedDate = ax.GetDateTime().ToLocalTime();
			this.ModifiedBy = ax.GetString();
			this.ModifiedDate = ax.GetDateTime().ToLocalTime();
			this.Version = ax.GetInt32();
			this.IsCheckedOut = ax.GetBool();
			// CheckedOutBy is present in the stream only when the flag is true. For a profile not
			// checked out, the next value read is Flags, and CheckedOutBy is reset to null.
			if (this.IsCheckedOut)
			{
				this.CheckedOutBy = ax.GetString();
			}
			else
			{
				this.CheckedOutBy = null;
			}
			this.Flags = (StyleProfileFlags)ax.GetInt32();
		}

		/// <summary>
		/// Mirrors Load. Dates are written as UTC, and CheckedOutBy is written only when
		/// IsCheckedOut is true, so a name left over on a profile that is not checked out is
		/// dropped.
		/// </summary>
		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			ax.AddGuid(this.Guid);
			ax.AddString(this.Name);
			ax.AddString(this.DisplayName);
			ax.AddString(this.Description);
			ax.AddString(this.CategoryPath);
			ax.AddString(this.CreatedBy);
			ax.AddDateTime(this.CreatedDate.ToUniversalTime());
			ax.AddString(this.ModifiedBy);
			ax.AddDateTime(this.ModifiedDate.ToUniversalTime());
			ax.AddInt32(this.Version);
			ax.AddBool(this.IsCheckedOut);
			if (this.IsCheckedOut)
			{
				ax.AddString(this.CheckedOutBy);
			}
			ax.AddInt32((int)this.Flags);
		}

		/// <summary>
		/// Every column ordinal is looked up once before the loop, so a missing column fails at
		/// once rather than on the first row. Columns holding DBNull leave the property at its
		/// default value.
		/// </summary>
		internal static StyleProfileInfoCollection Read(IDataReader reader, bool readTotalResults, Criteria criteria)
		{
			ThrowHelper.CheckNull("reader", reader);

			int ord_StyleProfileID = reader.GetOrdinal("ID");
			int ord_StyleProfileName = reader.GetOrdinal("Name");
			int ord_StyleProfileDisplayName = reader.GetOrdinal("DisplayName");
			int ord_StyleProfileDescription = reader.GetOrdinal("Description");
			int ord_StyleProfileCategoryPath = reader.GetOrdinal("CategoryPath");
			int ord_StyleProfileCreatedBy = reader.GetOrdinal("CreatedBy");
			int ord_StyleProfileCreatedDate = reader.GetOrdinal("CreatedDate");
			int ord_StyleProfileModifiedBy = reader.GetOrdinal("ModifiedBy");
			int ord_StyleProfileModifiedDate = reader.GetOrdinal("ModifiedDate");
			int ord_StyleProfileVersion = reader.GetOrdinal("Version");
			int ord_StyleProfileIsCheckedOut = reader.GetOrdinal("IsCheckedOut");
			int ord_StyleProfileCheckedOutBy = reader.GetOrdinal("CheckedOutBy");
			int ord_StyleProfileFlags = reader.GetOrdinal("Flags");

			// The explorer has no manager, so the profiles created below also carry a null
			// manager.
			StyleProfileExplorer styleProfileExplorer = new StyleProfileExplorer(null, criteria);
			StyleProfileInfoCollection styleProfiles = styleProfileExplorer.StyleProfiles;

			// When there are no groupers, ord_Group is 0 only as a placeholder and is never read.
			bool hasGroups = (criteria != null && criteria.Groupers.Count > 0);
			int ord_Group = (hasGroups) ? reader.GetOrdinal("__Group") : 0;
			string prevGroup = null;
			StyleProfileExplorer.GroupCollection groups = (styleProfileExplorer == null) ? null : styleProfileExplorer.Groups;
			StyleProfileExplorer.Group group = null;

			// Cleared first, so a value left from an earlier query cannot make the check below
			// skip reading the total.
			if (criteria != null)
			{
				criteria.TotalResults = 0;
			}

			while (reader.Read())
			{
				// The total is taken only from the first row, since readTotalResults is set to
				// false after it. A DBNull total leaves 0. Any failure sets -2, including a
				// missing "__TotalResults" column or a count above Int32.MaxValue, which overflows
				// Convert.ToInt32.
				if (readTotalResults)
				{
					if (criteria != null && criteria.TotalResults == 0)
					{
						try
						{
							int ord = reader.GetOrdinal("__TotalResults");
							if (!reader.IsDBNull(ord))
							{
								criteria.TotalResults = Convert.ToInt32(reader.GetInt64(ord));
							}
						}
						catch
						{
							criteria.TotalResults = -2;
						}
					}
					readTotalResults = false;
				}

				// When the ID column is DBNull, the random Guid from the constructor stays as this
				// profile's key.
				StyleProfileInfo styleProfile = new StyleProfileInfo(null);
				if (!reader.IsDBNull(ord_StyleProfileID))
				{
					styleProfile.Guid = reader.GetGuid(ord_StyleProfileID);
				}
				if (!reader.IsDBNull(ord_StyleProfileName))
				{
					styleProfile.Name = reader.GetString(ord_StyleProfileName);
				}
				if (!reader.IsDBNull(ord_StyleProfileDisplayName))
				{
					styleProfile.DisplayName = reader.GetString(ord_StyleProfileDisplayName);
				}
				if (!reader.IsDBNull(ord_StyleProfileDescription))
				{
					styleProfile.Description = reader.GetString(ord_StyleProfileDescription);
				}
				if (!reader.IsDBNull(ord_StyleProfileCategoryPath))
				{
					styleProfile.CategoryPath = reader.GetString(ord_StyleProfileCategoryPath);
				}
				if (!reader.IsDBNull(ord_StyleProfileCreatedBy))
				{
					styleProfile.CreatedBy = reader.GetString(ord_StyleProfileCreatedBy);
				}
				if (!reader.IsDBNull(ord_StyleProfileCreatedDate))
				{
					styleProfile.CreatedDate = reader.GetDateTime(ord_StyleProfileCreatedDate).ToLocalTime();
				}
				if (!reader.IsDBNull(ord_StyleProfileModifiedBy))
				{
					styleProfile.ModifiedBy = reader.GetString(ord_StyleProfileModifiedBy);
				}
				if (!reader.IsDBNull(ord_StyleProfileModifiedDate))
				{
					styleProfile.ModifiedDate = reader.GetDateTime(ord_StyleProfileModifiedDate).ToLocalTime();
				}
				if (!reader.IsDBNull(ord_StyleProfileVersion))
				{
					styleProfile.Version = reader.GetInt32(ord_StyleProfileVersion);
				}
				if (!reader.IsDBNull(ord_StyleProfileIsCheckedOut))
				{
					styleProfile.IsCheckedOut = reader.GetBoolean(ord_StyleProfileIsCheckedOut);
				}
				if (!reader.IsDBNull(ord_StyleProfileCheckedOutBy))
				{
					styleProfile.CheckedOutBy = reader.GetString(ord_StyleProfileCheckedOutBy);
				}
				if (!reader.IsDBNull(ord_StyleProfileFlags))
				{
					styleProfile.Flags = (StyleProfileFlags)reader.GetInt32(ord_StyleProfileFlags);
				}
				if (hasGroups)
				{
					string groupID = (!reader.IsDBNull(ord_StyleProfileID)) ? reader.GetValue(ord_Group).ToString() : null;
					if (!String.IsNullOrEmpty(groupID))
					{
						// Rows of the same group usually arrive together. While the group id is
						// unchanged, the current group is reused without a lookup, and a group id
						// seen earlier is found in groups rather than created twice.
						if (groupID != prevGroup)
						{
							group = groups[groupID];
							if (group == null)
							{
								group = new StyleProfileExplorer.Group(styleProfileExplorer, groupID);
								groups.Add(group);
							}
							prevGroup = groupID;
						}

						// A profile that appears in several rows of the same group is added to
						// that group only once.
						if (!group.Members.Contains(styleProfile.Guid))
						{
							group.Members.Add(styleProfile);
						}
					}
				}

				// Duplicate rows for the same Guid keep only the first profile read.
				if (!styleProfiles.Contains(styleProfile.Guid))
				{
					styleProfiles.Add(styleProfile);
				}
			}

			return styleProfiles;
		}
	}
}
