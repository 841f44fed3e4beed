namespace SourceCode.Forms.Management
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using SourceCode.Forms.Management.Filters;
    using SourceCode.Serialization;

    /// <summary>
    /// Represents information about a style profile.
    /// </summary>
    [DebuggerDisplay("{Name}, Guid={Guid}")]
    public sealed class StyleProfileInfo : IBaseNamedObject, IVersioningObject
    {
        /// <summary>
        /// May be null: Read creates profiles without a manager.
        /// </summary>
        private FormsManager _manager;

        internal StyleProfileInfo(FormsManager manager)
        {
            // Each new profile gets its own key. Load and Read replace it.
            this.Guid = Guid.NewGuid();
            _manager = manager;
        }

        #region IBaseNamedObject

        /// <summary>
        /// Gets or sets the Guid.
        /// </summary>
        public Guid Guid { get; internal set; }

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the user formatted name of the object.
        /// </summary>
        public string DisplayName { get; internal set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// Gets the category path.
        /// </summary>
        public string CategoryPath { get; internal set; }

        /// <summary>
        /// Gets the name of the user who created this object.
        /// </summary>
        public string CreatedBy { get; internal set; }

        /// <summary>
        /// Gets the creation date for this object.
        /// </summary>
        public DateTime CreatedDate { get; internal set; }

        /// <summary>
        /// Gets the name of the user who last modified this object.
        /// </summary>
        public string ModifiedBy { get; internal set; }

        /// <summary>
        /// Gets the last modified date of this object.
        /// </summary>
        public DateTime ModifiedDate { get; internal set; }

        #endregion

        #region IVersioningObjct

        /// <summary>
        /// Gets the object version.
        /// </summary>
        /// <remarks>
        /// If you cannot find an object with a specified version number you can try it without
        /// specifying the version number which will bring you the latest version of the object.
        /// </remarks>
        public int Version { get; internal set; }

        /// <summary>
        /// Gets whether the object is checked out.
        /// </summary>
        public bool IsCheckedOut { get; internal set; }

        /// <summary>
        /// Gets the name of the user who checked out the object.
        /// </summary>
        /// <remarks>
        /// This value is valid when <see cref="IsCheckedOut"/> is True.
        /// </remarks>
        public string CheckedOutBy { get; internal set; }

        #endregion

        /// <summary>
        /// Gets flags for the object.
        /// </summary>
        internal StyleProfileFlags Flags { get; set; }

        /// <summary>
        /// Gets whether the object is a system object, not to be modified by the user.
        /// </summary>
        public bool IsSystem
        {
            get { return (this.Flags & StyleProfileFlags.IsSystem) == StyleProfileFlags.IsSystem; }
        }

        /// <summary>
        /// Gets whether the object is an internal object, overridable.
        /// </summary>
        public bool IsInternal
        {
            get { return (this.Flags & StyleProfileFlags.IsInternal) == StyleProfileFlags.IsInternal; }
        }

        /// <summary>
        /// Gets the permssions.
        /// </summary>
        [Obsolete]
        public FormPermissions Permissions { get; internal set; }

        /// <summary>
        /// Gets the creation method.
        /// </summary>
        public CreationMethod CreationMethod
        {
            // The result is fixed and does not depend on this profile's state.
            get { return Global.GetCreationMethod(false, true); }
        }

        /// <summary>
        /// Reads from the archive's current position and attaches the given manager, which may be
        /// null.
        /// </summary>
        internal static StyleProfileInfo Create(ArchiveX ax, FormsManager manager)
        {
            ThrowHelper.CheckNull("ax", ax);

            var result = new StyleProfileInfo(manager);
            result.Load(ax);
            return result;
        }

        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            // Must match the field order of Save. CheckedOutBy is present only when the flag
            // before it is true.
            this.Guid = ax.GetGuid();

            this.Name = ax.GetString();
            this.DisplayName = ax.GetString();
            this.Description = ax.GetString();
            this.CategoryPath = ax.GetString();

            this.CreatedBy = ax.GetString();
            // Dates are kept as UTC in the archive. Load converts them to local time and Save
            // converts them back, so a round trip keeps the same instant.
            this.CreatedDate = ax.GetDateTime().ToLocalTime();
            this.ModifiedBy = ax.GetString();
            this.ModifiedDate = ax.GetDateTime().ToLocalTime();

            this.Version = ax.GetInt32();
            this.IsCheckedOut = ax.GetBool();
            // The flag decides whether a string follows it. Reading CheckedOutBy unconditionally
            // would consume the next field, the flags, as a string.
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
            // When the profile is not checked out, CheckedOutBy is dropped and Load restores it as
            // null.
            if (this.IsCheckedOut)
            {
                ax.AddString(this.CheckedOutBy);
            }

            ax.AddInt32((int)this.Flags);
        }

        /// <summary>
        /// Reads every row into a new explorer's collection. When criteria has groupers, each row
        /// is also placed in the group named by its __Group column. When readTotalResults is true,
        /// the total is taken from the first row only.
        /// </summary>
        internal static StyleProfileInfoCollection Read(IDataReader reader, bool readTotalResults, Criteria criteria)
        {
            ThrowHelper.CheckNull("reader", reader);

            int idOrdinal = reader.GetOrdinal("ID");
            int nameOrdinal = reader.GetOrdinal("Name");
            int displayNameOrdinal = reader.GetOrdinal("DisplayName");
            int descriptionOrdinal = reader.GetOrdinal("Description");
            int categoryPathOrdinal = reader.GetOrdinal("CategoryPath");
            int createdByOrdinal = reader.GetOrdinal("CreatedBy");
            int createdDateOrdinal = reader.GetOrdinal("CreatedDate");
            int modifiedByOrdinal = reader.GetOrdinal("ModifiedBy");
            int modifiedDateOrdinal = reader.GetOrdinal("ModifiedDate");
            int versionOrdinal = reader.GetOrdinal("Version");
            int isCheckedOutOrdinal = reader.GetOrdinal("IsCheckedOut");
            int checkedOutByOrdinal = reader.GetOrdinal("CheckedOutBy");
            int flagsOrdinal = reader.GetOrdinal("Flags");

            var explorer = new StyleProfileExplorer((FormsManager)null, criteria);
            StyleProfileInfoCollection dictionary = explorer.StyleProfiles;
            var groupBy = criteria != null && criteria.Groupers.Count > 0;
            // When not grouping, the ordinal is never used, so 0 is only a placeholder. When
            // grouping, a missing __Group column throws here.
            int groupByOrdinal = groupBy ? reader.GetOrdinal("__Group") : 0;
            string lastGroup = null;
            StyleProfileExplorer.GroupCollection groups = explorer == null ? null : explorer.Groups;
            StyleProfileExplorer.Group group = null;

            // Set old Total Results
            if (criteria != null)
            {
                // Reset to 0 because the total is filled in below only while it is 0.
                criteria.TotalResults = 0; // Reset
            }

            while (reader.Read())
            {
                // Read Criteria Total Results.
                if (readTotalResults)
                {
                    // If it is already set, let's not attempt to overwrite since App Maintenance
                    // and Server will be out of sync.
                    if (criteria != null && criteria.TotalResults == 0)
                    {
                        try
                        {
                            // A missing column or an unreadable value lands in the catch block and
                            // sets the total to -2. A null value leaves it at 0.
                            int totalResultsOrdinal = reader.GetOrdinal("__TotalResults");
                            if (!reader.IsDBNull(totalResultsOrdinal))
                            {
                                long totalResults = reader.GetInt64(totalResultsOrdinal);
                                // A total larger than Int32.MaxValue, for example 3,000,000,000,
                                // makes Convert throw OverflowException, which also gives -2.
                                criteria.TotalResults = Convert.ToInt32(totalResults);
                            }
                        }
                        catch
                        {
                            criteria.TotalResults = -2;
                        }
                    }

                    // Cleared after the first row whether or not a total was found, so later rows
                    // are never checked.
                    readTotalResults = false;
                }

                var item = new StyleProfileInfo(null);

                if (reader.IsDBNull(idOrdinal) == false)
                {
                    item.Guid = reader.GetGuid(idOrdinal);
                }

                if (reader.IsDBNull(nameOrdinal) == false)
                {
                    item.Name = reader.GetString(nameOrdinal);
                }

                if (reader.IsDBNull(displayNameOrdinal) == false)
                {
                    item.DisplayName = reader.GetString(displayNameOrdinal);
                }

                if (reader.IsDBNull(descriptionOrdinal) == false)
                {
                    item.Description = reader.GetString(descriptionOrdinal);
                }

                if (reader.IsDBNull(categoryPathOrdinal) == false)
                {
                    item.CategoryPath = reader.GetString(categoryPathOrdinal);
                }

                if (reader.IsDBNull(createdByOrdinal) == false)
                {
                    item.CreatedBy = reader.GetString(createdByOrdinal);
                }

                if (reader.IsDBNull(createdDateOrdinal) == false)
                {
                    item.CreatedDate = reader.GetDateTime(createdDateOrdinal).ToLocalTime();
                }

                if (reader.IsDBNull(modifiedByOrdinal) == false)
                {
                    item.ModifiedBy = reader.GetString(modifiedByOrdinal);
                }

                if (reader.IsDBNull(modifiedDateOrdinal) == false)
                {
                    item.ModifiedDate = reader.GetDateTime(modifiedDateOrdinal).ToLocalTime();
                }

                if (reader.IsDBNull(versionOrdinal) == false)
                {
                    item.Version = reader.GetInt32(versionOrdinal);
                }

                if (reader.IsDBNull(isCheckedOutOrdinal) == false)
                {
                    item.IsCheckedOut = reader.GetBoolean(isCheckedOutOrdinal);
                }

                if (reader.IsDBNull(checkedOutByOrdinal) == false)
                {
                    item.CheckedOutBy = reader.GetString(checkedOutByOrdinal);
                }

                if (reader.IsDBNull(flagsOrdinal) == false)
                {
                    item.Flags = (StyleProfileFlags)reader.GetInt32(flagsOrdinal);
                }

                if (groupBy)
                {
                    // The group value is read only when ID is not null. A null ID, or a DBNull
                    // group (ToString gives an empty string), puts the row in no group.
                    string currentGroup = reader.IsDBNull(idOrdinal) == false ? reader.GetValue(groupByOrdinal).ToString() : null;
                    if (!string.IsNullOrEmpty(currentGroup))
                    {
                        // The group object is looked up only when the value changes, so
                        // consecutive rows in the same group reuse it. A null from the group
                        // indexer is treated as a group not yet created.
                        if (currentGroup != lastGroup)
                        {
                            group = groups[currentGroup];
                            if (group == null)
                            {
                                group = new StyleProfileExplorer.Group(explorer, currentGroup);
                                groups.Add(group);
                            }

                            lastGroup = currentGroup;
                        }

                        // Stops the same profile from being added to one group twice.
                        if (!group.Members.Contains(item.Guid))
                        {
                            group.Members.Add(item);
                        }
                    }
                }

                // A profile that appears in several groups is added here only once, using the
                // values from its first row.
                if (!dictionary.Contains(item.Guid))
                {
                    dictionary.Add(item);
                } // if (not found)
            } // while (reader.read)

            return dictionary;
        }
    } // class: StyleProfileInfo
} // namespace: SourceCode.Forms.Management
