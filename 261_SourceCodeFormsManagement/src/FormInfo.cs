using System;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using SourceCode.Forms.Management.Filters;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    /// <summary>
    /// Contains information about a form.
    /// </summary>
    [DebuggerDisplayAttribute("{Name}, Guid={Guid}")]
    public sealed class FormInfo : IStateContainer, IBaseNamedObject, IVersioningObject
    {
        #region Fields

        private FormsManager _manager;
        private FormParameterCollection _parameters;
        private bool _statesLoaded;
        private StateCollection _states;
        private State _baseState;
        private State _defaultState;
        private Theme _theme;

        #endregion

        #region Construction

        /// <summary>
        /// Each new instance gets a fresh Guid, which Load and Read overwrite. The manager may be
        /// null, as it is for forms built by Read. Without a manager, States is never queried and
        /// stays empty.
        /// </summary>
        internal FormInfo(FormsManager manager)
        {
            this.Guid = Guid.NewGuid();
            _manager = manager;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the unique identifier assigned to the form.
        /// </summary>
        public Guid Guid { get; internal set; }

        /// <summary>
        /// Gets the type of form.
        /// </summary>
        public FormType Type { get; internal set; }

        internal Guid ThemeGuid { get; set; }

        /// <summary>
        /// Gets the theme applied to the form.
        /// </summary>
        public Theme Theme
        {
            get
            {
                // Guid.Empty means no theme, and the property then returns null. Once fetched, the
                // theme is cached, so a later change to ThemeGuid is not reflected.
                if (_theme == null && this.ThemeGuid != Guid.Empty)
                {
                    _theme = Theme.Get(_manager, this.ThemeGuid);
                }
                return _theme;
            }
        }

        /// <summary>
        /// Gets the name of the form.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the display name of the form.
        /// </summary>
        public string DisplayName { get; internal set; }

        /// <summary>
        /// Gets the description of the form.
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// Gets the category path for the form.
        /// </summary>
        public string CategoryPath { get; internal set; }

        /// <summary>
        /// Gets the user that created the form.
        /// </summary>
        public string CreatedBy { get; internal set; }

        /// <summary>
        /// Gets the date the form was created.
        /// </summary>
        public DateTime CreatedDate { get; internal set; }

        /// <summary>
        /// Gets the user that last modified the form.
        /// </summary>
        public string ModifiedBy { get; internal set; }

        /// <summary>
        /// Gets the date the form was last modified.
        /// </summary>
        public DateTime ModifiedDate { get; internal set; }

        /// <summary>
        /// Gets the version number of the form.
        /// </summary>
        public int Version { get; internal set; }

        /// <summary>
        /// Gets the render version number of the form.
        /// </summary>
        public int RenderVersion { get; internal set; }

        /// <summary>
        /// Gets a value that indicates whether the form is checked out.
        /// </summary>
        public bool IsCheckedOut { get; internal set; }

        /// <summary>
        /// Gets the user that checked out the form.
        /// </summary>
        public string CheckedOutBy { get; internal set; }

        internal FormFlags Flags { get; set; }

        /// <summary>
        /// Gets a value that indicates whether the form is a system form.
        /// </summary>
        public bool IsSystem
        {
            get { return (this.Flags & FormFlags.IsSystem) == FormFlags.IsSystem; }
        }

        /// <summary>
        /// Gets a value that indicates whether the form is an internal form.
        /// </summary>
        public bool IsInternal
        {
            get { return (this.Flags & FormFlags.IsInternal) == FormFlags.IsInternal; }
        }

        /// <summary>
        /// Gets a value that indicated whether the form is used for Single Sign On.
        /// </summary>
        public bool IsAnonymous
        {
            get { return (this.Flags & FormFlags.IsAnonymous) == FormFlags.IsAnonymous; }
        }

        /// <summary>
        /// Gets a value that indicates whether the form is an application form.
        /// </summary>
        public bool IsApplication
        {
            get { return (this.Flags & FormFlags.IsApplication) == FormFlags.IsApplication; }
        }

        /// <summary>
        /// Gets a value that indicates whether the form is for offline use.
        /// </summary>
        public bool IsOffline
        {
            get { return (this.Flags & FormFlags.IsOffline) == FormFlags.IsOffline; }
        }

        /// <summary>
        /// Gets a value that indicates whether the form was auto-generated by the system.
        /// </summary>
        internal bool IsGenerated
        {
            get { return (this.Flags & FormFlags.IsGenerated) == FormFlags.IsGenerated; }
        }

        /// <summary>
        /// Gets a value that indicates whether the form was created or user modified by a user.
        /// </summary>
        internal bool IsUserModified
        {
            get { return (this.Flags & FormFlags.IsUserModified) == FormFlags.IsUserModified; }
        }

        /// <summary>
        /// Gets the permission set for the form.
        /// </summary>
        /// <remarks>
        /// Permissions are no longer supported. They will be removed in a future release.
        /// </remarks>
        [Obsolete]
        public FormPermissions Permissions { get; internal set; }

        /// <summary>
        /// Gets the parameter definition for the form.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public FormParameterCollection Parameters
        {
            get
            {
                // Read may assign this field directly. FromXml returns null for an empty
                // definition, so the getter then substitutes an empty collection.
                if (_parameters == null)
                {
                    _parameters = new FormParameterCollection();
                }
                return _parameters;
            }
        }

        /// <summary>
        /// Gets the base state of the form.
        /// </summary>
        /// <exception cref="FormsManagementException">Thrown if a manager is not associated with the <see cref="FormInfo"/>
        /// and the <see cref="States"/> property has not been loaded.</exception>
        public State BaseState
        {
            get
            {
                // Reading BaseState forces States to load. The first state marked IsBase wins. If
                // none is marked, a blank State is created and cached, so repeated reads return
                // the same instance.
                if (_baseState == null)
                {
                    foreach (State state in this.States)
                    {
                        if (state.IsBase)
                        {
                            _baseState = state;
                            break;
                        }
                    }
                    if (_baseState == null)
                    {
                        _baseState = new State();
                    }
                }
                return _baseState;
            }
        }

        /// <summary>
        /// Gets the default state of the form.
        /// </summary>
        /// <remarks>
        /// If the form does not have a default state defined, the <see cref="BaseState"/>
        /// will be used.
        /// </remarks>
        /// <exception cref="FormsManagementException">Thrown if a manager is not associated with the <see cref="FormInfo"/>
        /// and the <see cref="States"/> property has not been loaded.</exception>
        public State DefaultState
        {
            get
            {
                // Falls back to BaseState when no state is marked IsDefault, so both properties
                // can return the same instance. The result is cached after the first read.
                if (_defaultState == null)
                {
                    foreach (State state in this.States)
                    {
                        if (state.IsDefault)
                        {
                            _defaultState = state;
                            break;
                        }
                    }
                    if (_defaultState == null)
                    {
                        _defaultState = this.BaseState;
                    }
                }
                return _defaultState;
            }
        }

        internal bool StatesLoaded
        {
            get { return _statesLoaded; }
            set { _statesLoaded = value; }
        }

        /// <summary>
        /// Gets the state collection of the form.
        /// </summary>
        /// <exception cref="FormsManagementException">Thrown when a <see cref="FormsManager"/> is not associated with the <see cref="FormInfo"/>.</exception>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public StateCollection States
        {
            get
            {
                // States are fetched from the manager at most once. The loaded flag is set even if
                // the manager returns null, and the null check below then yields an empty
                // collection. Without a manager the flag stays as it is.
                if (!_statesLoaded && _manager != null)
                {
                    _states = _manager.GetFormStates(this);
                    _statesLoaded = true;
                }
                if (_states == null)
                {
                    _states = new StateCollection();
                }
                return _states;
            }
        }

		public CreationMethod CreationMethod
        {
			get { return Global.GetCreationMethod(this.IsGenerated, this.IsUserModified); }
		}

        #endregion

        #region Internal Methods

        internal static FormInfo Create(ArchiveX ax, FormsManager manager)
        {
            ThrowHelper.CheckNull("ax", ax);
            FormInfo formInfo = new FormInfo(manager);
            formInfo.Load(ax);
            return formInfo;
        }

        /// <summary>
        /// The field order must match Save exactly, because the archive carries no field names.
        /// Dates are stored in UTC and converted to local time on load.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            this.Guid = ax.GetGuid();
            this.Type = (FormType)ax.GetInt32();
            this.ThemeGuid = ax.GetGuid();
            this.Name = ax.GetString();
            this.DisplayName = ax.GetString();
            this.Description = ax.GetString();
            this.CategoryPath = ax.GetString();
            this.CreatedBy = ax.GetString();
            this.CreatedDate = ax.GetDateTime().ToLocalTime();
            this.ModifiedBy = ax.GetString();
            this.ModifiedDate = ax.GetDateTime().ToLocalTime();
            this.Flags = (FormFlags)ax.GetInt32();
            this.Version = ax.GetInt32();
            this.IsCheckedOut = ax.GetBool();
            // CheckedOutBy is only present in the archive when the form is checked out. Otherwise
            // it is cleared so no stale value from an earlier load survives.
            if (this.IsCheckedOut)
            {
                this.CheckedOutBy = ax.GetString();
            }
            else
            {
                this.CheckedOutBy = null;
            }
            this.RenderVersion = ax.GetInt32();
            this.Parameters.Load(ax);
            // The states collection is always read, whatever the flag. With the flag false and a
            // manager attached, the States getter will later replace these states with a fresh
            // query.
            _statesLoaded = ax.GetBool();
            _states = new StateCollection();
            _states.Load(ax);
        }

        /// <summary>
        /// Every write here has a matching read in Load, in the same order. Dates are converted to
        /// UTC before writing.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            ax.AddGuid(this.Guid);
            ax.AddInt32((int)this.Type);
            ax.AddGuid(this.ThemeGuid);
            ax.AddString(this.Name);
            ax.AddString(this.DisplayName);
            ax.AddString(this.Description);
            ax.AddString(this.CategoryPath);
            ax.AddString(this.CreatedBy);
            ax.AddDateTime(this.CreatedDate.ToUniversalTime());
            ax.AddString(this.ModifiedBy);
            ax.AddDateTime(this.ModifiedDate.ToUniversalTime());
            ax.AddInt32((int)this.Flags);
            ax.AddInt32(this.Version);
            ax.AddBool(this.IsCheckedOut);
            if (this.IsCheckedOut)
            {
                ax.AddString(this.CheckedOutBy);
            }
            ax.AddInt32(this.RenderVersion);
            this.Parameters.Save(ax);
            ax.AddBool(_statesLoaded);
            // This goes through the States getter after the flag has been written. If a manager is
            // attached and states were not loaded yet, they are fetched at this point before being
            // saved.
            this.States.Save(ax);
        }

        /// <summary>
        /// Every column named below must exist in the result set. The forms are built without a
        /// manager, and groups are reachable through the returned collection's Explorer. criteria
        /// may be null, which turns off grouping and the total count.
        /// </summary>
        internal static FormInfoCollection Read(IDataReader reader, bool readTotalResults, Criteria criteria)
        {
            ThrowHelper.CheckNull("reader", reader);

            int ID = reader.GetOrdinal("ID");
            int TypeID = reader.GetOrdinal("TypeID");
            int ThemeID = reader.GetOrdinal("ThemeID");
            int Name = reader.GetOrdinal("Name");
            int DisplayName = reader.GetOrdinal("DisplayName");
            int Description = reader.GetOrdinal("Description");
            int CategoryPath = reader.GetOrdinal("CategoryPath");
            int Parameters = reader.GetOrdinal("Parameters");
            int CreatedBy = reader.GetOrdinal("CreatedBy");
            int CreatedDate = reader.GetOrdinal("CreatedDate");
            int ModifiedBy = reader.GetOrdinal("ModifiedBy");
            int ModifiedDate = reader.GetOrdinal("ModifiedDate");
            int Flags = reader.GetOrdinal("Flags");
            int Version = reader.GetOrdinal("Version");
            int IsCheckedOut = reader.GetOrdinal("IsCheckedOut");
            int CheckedOutBy = reader.GetOrdinal("CheckedOutBy");
            int RenderVersion = reader.GetOrdinal("RenderVersion");

            FormExplorer explorer = new FormExplorer(null, criteria);
            FormInfoCollection forms = explorer.Forms;

            // The "__Group" column is only required when the criteria has groupers.
            bool hasGroupers = criteria != null && criteria.Groupers.Count > 0;
            int groupByPathIndex = hasGroupers ? reader.GetOrdinal("__Group") : 0;
            string currentGroupPath = null;
            FormExplorer.GroupCollection currentGroupCollection = (explorer == null) ? null : explorer.Groups;
            FormExplorer.Group currentGroup = null;

            // TotalResults is reset first, so an empty result set leaves it at 0.
            if (criteria != null)
            {
                criteria.TotalResults = 0;
            }
            while (reader.Read())
            {
                // The total is taken from the first row only, and the flag is then cleared for the
                // remaining rows. DBNull leaves the total at 0. A missing column, or a value above
                // int.MaxValue (for example 3000000000, which makes Convert.ToInt32 overflow),
                // sets it to -2.
                if (readTotalResults)
                {
                    if (criteria != null && criteria.TotalResults == 0)
                    {
                        try
                        {
                            int totalResults = reader.GetOrdinal("__TotalResults");
                            if (!reader.IsDBNull(totalResults))
                            {
                                criteria.TotalResults = Convert.ToInt32(reader.GetInt64(totalResults));
                            }
                        }
                        catch
                        {
                            criteria.TotalResults = -2;
                        }
                    }
                    readTotalResults = false;
                }
                FormInfo form = new FormInfo(null);
                if (!reader.IsDBNull(ID)) { form.Guid = reader.GetGuid(ID); }
                if (!reader.IsDBNull(TypeID)) { form.Type = (FormType)reader.GetInt32(TypeID); }
                if (!reader.IsDBNull(ThemeID)) { form.ThemeGuid = reader.GetGuid(ThemeID); }
                if (!reader.IsDBNull(Name)) { form.Name = reader.GetString(Name); }
                if (!reader.IsDBNull(DisplayName)) { form.DisplayName = reader.GetString(DisplayName); }
                if (!reader.IsDBNull(Description)) { form.Description = reader.GetString(Description); }
                if (!reader.IsDBNull(CategoryPath)) { form.CategoryPath = reader.GetString(CategoryPath); }
                // The field is set directly, bypassing the lazy getter. A null or empty definition
                // makes FromXml return null, and the getter later replaces that with an empty
                // collection.
                if (!reader.IsDBNull(Parameters))  { form._parameters = FormParameterCollection.FromXml(reader.GetString(Parameters)); }
                if (!reader.IsDBNull(CreatedBy)) { form.CreatedBy = reader.GetString(CreatedBy); }
                // Converted to local time to match what Load produces from the archive.
                if (!reader.IsDBNull(CreatedDate)) { form.CreatedDate = reader.GetDateTime(CreatedDate).ToLocalTime(); }
                if (!reader.IsDBNull(ModifiedBy)) { form.ModifiedBy = reader.GetString(ModifiedBy); }
                if (!reader.IsDBNull(ModifiedDate)) { form.ModifiedDate = reader.GetDateTime(ModifiedDate).ToLocalTime(); }
                if (!reader.IsDBNull(Flags)) { form.Flags = (FormFlags)reader.GetInt32(Flags); }
                if (!reader.IsDBNull(Version)) { form.Version = reader.GetInt32(Version); }
                if (!reader.IsDBNull(IsCheckedOut)) { form.IsCheckedOut = reader.GetBoolean(IsCheckedOut); }
                if (!reader.IsDBNull(CheckedOutBy)) { form.CheckedOutBy = reader.GetString(CheckedOutBy); }
				if (!reader.IsDBNull(RenderVersion)) { form.RenderVersion = reader.GetInt32(RenderVersion); }

                // Rows sharing a path one after another reuse the current group. When the path
                // changes, the group is looked up by key ignoring case, so rows for the same path
                // that are not next to each other still land in one group. Groups are only added
                // at the top level of explorer.Groups; no sub groups are built here.
                if (hasGroupers)
                {
                    // A row with a null ID, or with a null or empty path, joins no group but is
                    // still added to forms.
                    string groupPath = reader.IsDBNull(ID) ? null : reader.GetValue(groupByPathIndex).ToString();
                    if (!string.IsNullOrEmpty(groupPath))
                    {
                        if (groupPath != currentGroupPath)
                        {
                            currentGroup = currentGroupCollection[groupPath];
                            if (currentGroup == null)
                            {
                                currentGroup = new FormExplorer.Group(explorer, groupPath);
                                currentGroupCollection.Add(currentGroup);
                            }
                            currentGroupPath = groupPath;
                        }
                        // The same form can arrive on several rows. Checking by Guid keeps each
                        // group and forms free of duplicates. Each row creates its own FormInfo,
                        // so a later row for a Guid can place a separate instance into another
                        // group while forms keeps the first one.
                        if (!currentGroup.Members.Contains(form.Guid))
                        {
                            currentGroup.Members.Add(form);
                        }
                    }
                }

                if (!forms.Contains(form.Guid))
                {
                    forms.Add(form);
                }

            }

            return forms;
        }

        #endregion
    }
}
