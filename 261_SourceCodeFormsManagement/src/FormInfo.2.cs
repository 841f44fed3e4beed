namespace SourceCode.Forms.Management
{
    using System;
    using System.Data;
    using System.Diagnostics;

    using SourceCode.Forms.Management.Filters;
    using SourceCode.Serialization;

    /// <summary>
    /// Defines a form object.
    /// </summary>
    [DebuggerDisplay("{Name}, Guid={Guid}")]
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

        #endregion Fields

        #region Construction

        /// <summary>
        /// The manager may be null, as forms built from query results are; members that need it
        /// then fall back to empty or uncached values.
        /// </summary>
        internal FormInfo(FormsManager manager)
        {
            // A fresh guid is assigned so an unsaved form never shares the empty guid key used by
            // the collections; Load and Read overwrite it.
            Guid = System.Guid.NewGuid();
            _manager = manager;
        }

        #endregion Construction

        #region Properties (Public)

        /// <summary>
        /// Gets the guid that uniquely identifies the form.
        /// </summary>
        /// <value>A <see cref="System.Guid"/> that represents the guid of the form.</value>
        public Guid Guid
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the type of the form. This indicates whether the form is a modal or non-modal form.
        /// </summary>
        /// <value>A <see cref="FormType"/> enumeration value that identifies the form type.</value>
        public FormType Type
        {
            get;
            internal set;
        }

        internal Guid ThemeGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Gets theme used by the form to render. 
        /// </summary>
        public Theme Theme
        {
            get
            {
                // An empty ThemeGuid means no theme, so the property returns null without a
                // lookup; a found theme is cached for later calls.
                if (_theme == null && ThemeGuid != Guid.Empty)
                {
                    _theme = Theme.Get(_manager, ThemeGuid);
                }

                return _theme;
            }
        }

        /// <summary>
        /// Gets the name that identifies the form.
        /// </summary>
        /// <value>A string value that represents the name of the form.</value>
        public string Name
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the display name of the form.
        /// </summary>
        /// <value>A string value that represents the display name of the form.</value>
        public string DisplayName
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the description of the form.
        /// </summary>
        /// <value>A string value that represents the description of the form.</value>
        public string Description
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the path of the form.
        /// </summary>
        /// <value>A string value that represents the path of the form.</value>
        public string CategoryPath
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the name of the user that created the form.
        /// </summary>
        /// <value>A string value that represents the name of the user that created the form.</value>
        public string CreatedBy
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the date and time that the form was created.
        /// </summary>
        /// <value>A <see cref="DateTime"/> that represents the date and time that the form was created.</value>
        public DateTime CreatedDate
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the name of the user that last modified the form.
        /// </summary>
        /// <value>A string value that represents the name of the user that last modified the form.</value>
        public string ModifiedBy
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the date and time that the form was last modified.
        /// </summary>
        /// <value>A <see cref="DateTime"/> that represents the date and time that the form was last modified.</value>
        public DateTime ModifiedDate
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the version of the form. Each time a form is saved the version will be increased.
        /// </summary>
        /// <value>A 32-bit <see cref="int"/> whose value represents the version of the form.</value>
        public int Version
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the version number used when rendering a form.
        /// </summary>
        /// <value>A 32-bit <see cref="int"/> whose value represents the version used when rendering a form.</value>
        public int RenderVersion
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets a value that indicates whether the form is checked out.
        /// </summary>
        /// <value><b>true</b> if the version is checked out; otherwise <b>false</b>.</value>
        public bool IsCheckedOut
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the name of the user that checked out the form.
        /// </summary>
        /// <value>A string value that represents the name of the user that checked out the form.</value>
        public string CheckedOutBy
        {
            get;
            internal set;
        }

        #endregion Properties (Public)

        #region Properties (Internal)

        internal FormFlags Flags
        {
            get;
            set;
        }

        #endregion Properties (Internal)

        #region Properties (Public, Obsolete)

        /// <summary>Returns true if the form is a system form; otherwise, false.</summary>
        public bool IsSystem
        {
            get
            {
                return ((Flags & FormFlags.IsSystem) == FormFlags.IsSystem);
            }
        }

        /// <summary>Returns true if the form is an internal form; otherwise, false.</summary>
        public bool IsInternal
        {
            get
            {
                return ((Flags & FormFlags.IsInternal) == FormFlags.IsInternal);
            }
        }

        /// <summary>Returns true if the form is an anonymous form; otherwise, false.</summary>
        public bool IsAnonymous
        {
            get
            {
                return ((Flags & FormFlags.IsAnonymous) == FormFlags.IsAnonymous);
            }
        }

        /// <summary>Returns true if the form is an application form; otherwise, false.</summary>
        public bool IsApplication
        {
            get
            {
                return ((Flags & FormFlags.IsApplication) == FormFlags.IsApplication);
            }
        }

        /// <summary>Returns true if the form is an offline form; otherwise, false.</summary>
        public bool IsOffline
        {
            get
            {
                return ((Flags & FormFlags.IsOffline) == FormFlags.IsOffline);
            }
        }

        internal bool IsGenerated
        {
            get
            {
                return ((Flags & FormFlags.IsGenerated) == FormFlags.IsGenerated);
            }
        }

        internal bool IsUserModified
        {
            get
            {
                return ((Flags & FormFlags.IsUserModified) == FormFlags.IsUserModified);
            }
        }

        [Obsolete("This property will be removed.")]
        public FormPermissions Permissions
        {
            get;
            internal set;
        }

        #endregion Properties (Public, Obsolete)

        public FormParameterCollection Parameters
        {
            get
            {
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
        /// <value>The base <see cref="State"/> of the form</value>
        /// <remarks>
        /// <para>This state is never evaluated by the runtime. It acts as an inheritance chain for all states in the form.</para>
        /// </remarks>
        public State BaseState
        {
            get
            {
                // The first state flagged IsBase wins; any later states with the flag are ignored.
                if (_baseState == null)
                {
                    foreach (var state in States)
                    {
                        if (state.IsBase)
                        {
                            _baseState = state;
                            break;
                        }
                    }

                    // With no base state in the collection, an empty State is cached so callers
                    // never see null.
                    if (_baseState == null)
                    {
                        // This will mostly reproduce older functionality. It is
                        //  more correct semantically to use null, since the
                        //  underlying model supports it.
                        _baseState = new State();
                    }
                }

                return _baseState;
            }
        }

        /// <summary>
        /// Gets the default state of the form.
        /// </summary>
        /// <value>The default state of the form.</value>
        /// <remarks>
        ///   <para>The default state is used when no state has been set on the form at runtime. This will be the state that the runtime will first evaluate.</para>
        /// </remarks>
        public State DefaultState
        {
            get
            {
                // Falls back to the base state when no state is flagged IsDefault, so the result
                // is never null.
                if (_defaultState == null)
                {
                    foreach (var state in States)
                    {
                        if (state.IsDefault)
                        {
                            _defaultState = state;
                            break;
                        }
                    }

                    if (_defaultState == null)
                    {
                        _defaultState = BaseState;
                    }
                }

                return _defaultState;
            }
        }

        internal bool StatesLoaded
        {
            get
            {
                return _statesLoaded;
            }
            set
            {
                _statesLoaded = value;
            }
        }

        /// <summary>
        /// Gets all states associated with the form.
        /// </summary>
        /// <value>A <see cref="StateCollection"/> object that contains all states associated with the form.</value>
        public StateCollection States
        {
            get
            {
                // States are fetched from the manager only once per instance; without a manager
                // the stored or empty collection is used.
                if (!_statesLoaded && _manager != null)
                {
                    // This is created directly from the database, so we always
                    //  want updated access and dependant info for states.
                    _states = _manager.GetFormStates(this);
                    _statesLoaded = true;
                }

                // The manager may return null when the form has no states, so an empty collection
                // is substituted.
                if (_states == null)
                {
                    // This occurs when we have no states to be returned,
                    //  so always ensure that we return at least a valid object.
                    _states = new StateCollection();
                }

                return _states;
            }
        }

        public CreationMethod CreationMethod
        {
            get
            {
                return Global.GetCreationMethod(IsGenerated, IsUserModified);
            }
        }

        #region Methods

        internal static FormInfo Create(ArchiveX ax, FormsManager manager)
        {
            ThrowHelper.CheckNull("ax", ax);
            FormInfo result = new FormInfo(manager);
            result.Load(ax);
            return result;
        }

        /// <summary>
        /// The read order must match Save field for field; any change to one needs the same change
        /// to the other or every later field is misread.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            Guid = ax.GetGuid();
            Type = (FormType)ax.GetInt32();

            ThemeGuid = ax.GetGuid();

            Name = ax.GetString();
            DisplayName = ax.GetString();
            Description = ax.GetString();
            CategoryPath = ax.GetString();
            CreatedBy = ax.GetString();

            // Dates are stored in UTC in the archive and converted back to local time on load.
            CreatedDate = ax.GetDateTime().ToLocalTime();

            ModifiedBy = ax.GetString();
            ModifiedDate = ax.GetDateTime().ToLocalTime();

            Flags = (FormFlags)ax.GetInt32();
            Version = ax.GetInt32();

            IsCheckedOut = ax.GetBool();

            // CheckedOutBy is only present in the archive when the form is checked out, so it is
            // read conditionally to stay aligned with Save.
            if (IsCheckedOut)
            {
                CheckedOutBy = ax.GetString();
            }
            else
            {
                CheckedOutBy = null;
            }

            RenderVersion = ax.GetInt32();

            Parameters.Load(ax);

            // The loaded flag is restored as saved, so a form archived before its states were
            // fetched will still query the manager on first access.
            _statesLoaded = ax.GetBool();
            _states = new StateCollection();
            _states.Load(ax);
        }

        /// <summary>
        /// Writes fields in the same order that Load reads them.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddGuid(Guid);
            ax.AddInt32((int)Type);

            ax.AddGuid(ThemeGuid);

            ax.AddString(Name);
            ax.AddString(DisplayName);
            ax.AddString(Description);
            ax.AddString(CategoryPath);
            ax.AddString(CreatedBy);
            ax.AddDateTime(CreatedDate.ToUniversalTime());
            ax.AddString(ModifiedBy);
            ax.AddDateTime(ModifiedDate.ToUniversalTime());

            ax.AddInt32((int)Flags);
            ax.AddInt32(Version);
            ax.AddBool(IsCheckedOut);

            // The name is written only when checked out; writing it otherwise would shift every
            // following field for Load.
            if (IsCheckedOut)
            {
                ax.AddString(CheckedOutBy);
            }

            ax.AddInt32(RenderVersion);

            Parameters.Save(ax);

            ax.AddBool(_statesLoaded);
            // Reading States here may trigger a database fetch if states were not yet loaded.
            States.Save(ax);
        }

        /// <summary>
        /// Builds forms from a query result. Every listed column must exist or GetOrdinal throws;
        /// null values leave the property at its default.
        /// </summary>
        internal static FormInfoCollection Read(IDataReader reader, bool readTotalResults, Criteria criteria)
        {
            ThrowHelper.CheckNull("reader", reader);

            int guidIndex = reader.GetOrdinal("ID");
            int typeIndex = reader.GetOrdinal("TypeID");
            int themeIndex = reader.GetOrdinal("ThemeID");
            int nameIndex = reader.GetOrdinal("Name");
            int displayNameIndex = reader.GetOrdinal("DisplayName");
            int descriptionIndex = reader.GetOrdinal("Description");
            int pathIndex = reader.GetOrdinal("CategoryPath");
            int parametersIndex = reader.GetOrdinal("Parameters");
            int createdByIndex = reader.GetOrdinal("CreatedBy");
            int createdDateIndex = reader.GetOrdinal("CreatedDate");
            int modifiedByIndex = reader.GetOrdinal("ModifiedBy");
            int modifiedDateIndex = reader.GetOrdinal("ModifiedDate");
            int flagsIndex = reader.GetOrdinal("Flags");
            int versionIndex = reader.GetOrdinal("Version");
            int isCheckedOutIndex = reader.GetOrdinal("IsCheckedOut");
            int checkedOutByIndex = reader.GetOrdinal("CheckedOutBy");
            int renderVersionIndex = reader.GetOrdinal("RenderVersion");

            FormExplorer explorer = new FormExplorer(null, criteria);
            FormInfoCollection results = explorer.Forms;

            bool canGroup = (criteria != null && criteria.Groupers.Count > 0);
            // The __Group column is required only when the criteria define groupers.
            int groupIndex = canGroup ? reader.GetOrdinal("__Group") : 0;
            string currentGroup = null;

            FormExplorer.GroupCollection groups = (explorer == null) ? null : explorer.Groups;
            FormExplorer.Group group = null;

            if (criteria != null)
            {
                // Reset so the total is read at most once, from the first row.
                criteria.TotalResults = 0;
            }

            while (reader.Read())
            {
                // Only the first row is checked; readTotalResults is cleared so later rows skip
                // this block.
                if (readTotalResults)
                {
                    if (criteria != null && criteria.TotalResults == 0)
                    {
                        try
                        {
                            int index = reader.GetOrdinal("__TotalResults");
                            if (!reader.IsDBNull(index))
                            {
                                // The column is read as a 64-bit value and narrowed; Convert
                                // throws if it exceeds int range.
                                criteria.TotalResults = Convert.ToInt32(reader.GetInt64(index));
                            }
                        }
                        catch
                        {
                            // Failure to read the total results is most
                            // likely be because the user does not have
                            // sufficient privilege.
                            criteria.TotalResults = -2;
                        }
                    }

                    readTotalResults = false;
                }

                // Forms built here have no manager, so their states are not fetched on demand.
                FormInfo form = new FormInfo(null);

                if (!reader.IsDBNull(guidIndex))
                {
                    form.Guid = reader.GetGuid(guidIndex);
                }

                if (!reader.IsDBNull(typeIndex))
                {
                    form.Type = (FormType)reader.GetInt32(typeIndex);
                }

                if (!reader.IsDBNull(themeIndex))
                {
                    form.ThemeGuid = reader.GetGuid(themeIndex);
                }

                if (!reader.IsDBNull(nameIndex))
                {
                    form.Name = reader.GetString(nameIndex);
                }

                if (!reader.IsDBNull(displayNameIndex))
                {
                    form.DisplayName = reader.GetString(displayNameIndex);
                }

                if (!reader.IsDBNull(descriptionIndex))
                {
                    form.Description = reader.GetString(descriptionIndex);
                }

                if (!reader.IsDBNull(pathIndex))
                {
                    form.CategoryPath = reader.GetString(pathIndex);
                }

                if (!reader.IsDBNull(parametersIndex))
                {
                    // A null XML definition yields a null collection, which the Parameters getter
                    // replaces with an empty one.
                    form._parameters = FormParameterCollection.FromXml(reader.GetString(parametersIndex));
                }
                
                if (!reader.IsDBNull(createdByIndex))
                {
                    form.CreatedBy = reader.GetString(createdByIndex);
                }

                if (!reader.IsDBNull(createdDateIndex))
                {
                    form.CreatedDate = reader.GetDateTime(createdDateIndex).ToLocalTime();
                }

                if (!reader.IsDBNull(modifiedByIndex))
                {
                    form.ModifiedBy = reader.GetString(modifiedByIndex);
                }

                if (!reader.IsDBNull(modifiedDateIndex))
                {
                    form.ModifiedDate = reader.GetDateTime(modifiedDateIndex).ToLocalTime();
                }

                if (!reader.IsDBNull(flagsIndex))
                {
                    form.Flags = (FormFlags)reader.GetInt32(flagsIndex);
                }

                if (!reader.IsDBNull(versionIndex))
                {
                    form.Version = reader.GetInt32(versionIndex);
                }

                if (!reader.IsDBNull(isCheckedOutIndex))
                {
                    form.IsCheckedOut = reader.GetBoolean(isCheckedOutIndex);
                }

                if (!reader.IsDBNull(checkedOutByIndex))
                {
                    form.CheckedOutBy = reader.GetString(checkedOutByIndex);
                }

                if (!reader.IsDBNull(renderVersionIndex))
                {
                    form.RenderVersion = reader.GetInt32(renderVersionIndex);
                }

                if (canGroup)
                {
                    // Rows without an ID, and rows with an empty group value, are left out of
                    // every group.
                    string fieldValue = !(reader.IsDBNull(guidIndex)) ? reader.GetValue(groupIndex).ToString() : null;

                    if (!String.IsNullOrEmpty(fieldValue))
                    {
                        // Rows usually arrive sorted by group, so the group lookup is skipped
                        // while the value stays the same; a later reappearance reuses the existing
                        // group.
                        if (fieldValue != currentGroup)
                        {
                            group = groups[fieldValue];

                            if (group == null)
                            {
                                group = new FormExplorer.Group(explorer, fieldValue);
                                groups.Add(group);
                            }

                            currentGroup = fieldValue;
                        }

                        if (!group.Members.Contains(form.Guid))
                        {
                            group.Members.Add(form);
                        }
                    }
                }

                // Duplicate guids, for example one form listed under several groups, are added to
                // the results only once.
                if (!results.Contains(form.Guid))
                {
                    results.Add(form);
                }
            }

            return results;
        }

        #endregion Methods
    }
}
