using SourceCode.Security.UserRoleManager.Client;

namespace SourceCode.EnvironmentSettings.Client
{
    /// <summary>
    /// An object representing an EnvironmentFieldType.
    /// </summary>
    [System.Serializable]
    public sealed class EnvironmentFieldType : EnvironmentObject, System.IComparable
    {
        #region Instance variables
        /// <summary>
        /// Cached object built lazily by FieldInstance; it is not serialized, so a deserialized
        /// copy rebuilds it on first access.
        /// </summary>
        private object _instance;
        private string _fieldTypeId;
        private string _pluginTypeId;
        private string _fieldName;
        private string _fieldType;
        private string _fieldAssembly;
        private string _fieldTypeDescription;
        private bool _addedByDefault;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an instance of an EnvironmentFieldType object.
        /// </summary>
        public EnvironmentFieldType()
        { }

        /// <summary>
        /// Creates an instance of an EnvironmentFieldType object with the specified properties.
        /// </summary>
        /// <param name="fieldTypeId">A string containing the unique Identifier for the field type.</param>
        /// <param name="pluginTypeId">A string containing the unique Identifier for the plugin type of which the field type is a member.</param>
        /// <param name="fieldName">A string containing the friendly name of the field type.</param>
        /// <param name="fieldType">A string containing the full name of the type to create.</param>
        /// <param name="fieldAssembly">A string containing the full path to the assembly to load to find the field type.</param>
        /// <param name="fieldTypeDescription">A string containing a description of the field type.</param>
        /// <param name="addedByDefault">A Boolean indicating whether the field type will be automatically added to any new environment objects created.</param>
        public EnvironmentFieldType(string fieldTypeId, string pluginTypeId, string fieldName, string fieldType, string fieldAssembly, string fieldTypeDescription, bool addedByDefault)
        {
            this._fieldTypeId = fieldTypeId;
            this._pluginTypeId = pluginTypeId;
            this._fieldName = fieldName;
            this._fieldType = fieldType;
            this._fieldAssembly = fieldAssembly;
            this._fieldTypeDescription = fieldTypeDescription;
            this._addedByDefault = addedByDefault;
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        private EnvironmentFieldType(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext context)
            : base(si, context)
        {
            this._fieldTypeId = si.GetString("FieldTypeId");
            this._pluginTypeId = si.GetString("PluginTypeId");
            this._fieldName = si.GetString("FieldName");
            this._fieldType = si.GetString("FieldType");
            this._fieldAssembly = si.GetString("FieldAssembly");
            this._fieldTypeDescription = si.GetString("FieldTypeDescription");
            this._addedByDefault = si.GetBoolean("AddedByDefault");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the field type id.
        /// </summary>
        /// <value>The field type id.</value>
        public string FieldTypeId
        {
            get { return this._fieldTypeId; }
            set { this._fieldTypeId = value; }
        }

        /// <summary>
        /// Gets or sets the plugin type id.
        /// </summary>
        /// <value>The plugin type id.</value>
        public string PluginTypeId
        {
            get { return this._pluginTypeId; }
            set { this._pluginTypeId = value; }
        }

        /// <summary>
        /// Gets or sets the name of the field.
        /// </summary>
        /// <value>The name of the field.</value>
        public string FieldName
        {
            get { return this._fieldName; }
            set { this._fieldName = value; }
        }

        /// <summary>
        /// Gets or sets the type of the field.
        /// </summary>
        /// <value>The type of the field.</value>
        public string FieldType
        {
            get { return this._fieldType; }
            set { this._fieldType = value; }
        }

        /// <summary>
        /// Gets or sets the field assembly.
        /// </summary>
        /// <value>The field assembly.</value>
        public string FieldAssembly
        {
            get { return this._fieldAssembly; }
            set { this._fieldAssembly = value; }
        }

        /// <summary>
        /// Gets or sets the field type description.
        /// </summary>
        /// <value>The field type description.</value>
        public string FieldTypeDescription
        {
            get { return this._fieldTypeDescription; }
            set { this._fieldTypeDescription = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [added by default].
        /// </summary>
        /// <value><c>true</c> if [added by default]; otherwise, <c>false</c>.</value>
        public bool AddedByDefault
        {
            get { return this._addedByDefault; }
            set { this._addedByDefault = value; }
        }

        /// <summary>
        /// Gets the field instance.
        /// </summary>
        /// <value>The field instance.</value>
        public object FieldInstance
        {
            get
            {
                // The instance is created once and reused; if creation returns null, it is tried
                // again on the next access.
                if (_instance == null)
                    _instance = this.CreateFieldInstance();

                return _instance;
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Gets the Inherited Contained List, there are no containing Contained Lists
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            // A field type holds no child objects, so there is nothing to enumerate.
            get { return null; }
        }


        /// <summary>
        /// Get EnvironmentSettingsManager in object graph 
        /// </summary>
        internal EnvironmentSettingsManager EnvironmentSettingsManager
        {
            get
            {
                // A manager is found only when it is the direct container; any other container
                // yields null.
                if (this.Container is EnvironmentSettingsManager)
                    return this.Container as EnvironmentSettingsManager;

                return null;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sends changes made to a EnvironmentFieldType object back to the DB.
        /// </summary>
        /// <returns>A Boolean indicating whether or not the changes were successfully persisted to the DB.</returns>
        /// <exception cref="System.Exception">Thrown when the parent is not an EnvironmentFieldTypeCollection.</exception>
        public bool SaveUpdate()
        {
            try
            {
                EnvironmentSettingsManager mgr = this.EnvironmentSettingsManager;
                if (mgr != null)
                {
                    // A name may be reused only by the same type: another field type whose name
                    // matches under a different id blocks the update.
                    EnvironmentFieldType eFieldType = mgr.EnvironmentFieldTypes.GetItemByName(this._fieldName);
                    if (eFieldType != null)
                    {
                        if (!eFieldType.FieldTypeId.Equals(this._fieldTypeId, System.StringComparison.InvariantCultureIgnoreCase))
                            throw new System.Exception(SourceCode.EnvironmentSettings.Client.Properties.Resources.errorDuplicateFieldType);
                    }

                    // Offline the duplicate check still runs, but nothing is sent and true is
                    // still returned.
                    if (mgr.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                        mgr.EnvironmentSettingsServer.UpdateFieldType(this);
                }
                else
                {
                    throw new System.Exception(SourceCode.EnvironmentSettings.Client.Properties.Resources.assertFieldTypeCollection);
                }
                return true;
            }
            catch (System.Exception exp)
            {
                throw exp;
            }
        }


        /// <summary>
        /// Determines whether [is duplicate environment field type] [the specified field name].
        /// </summary>
        /// <param name="FieldName">Name of the field.</param>
        /// <param name="FieldTypeId">The field type id.</param>
        /// <returns>
        /// 	<c>true</c> if [is duplicate environment field type] [the specified field name]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDuplicateEnvironmentFieldType(string FieldName, string FieldTypeId)
        {
            if (this.EnvironmentSettingsManager == null)
                throw new System.Exception(string.Format(SourceCode.EnvironmentSettings.Client.Properties.Resources.errorNull, "environment settings manager"));

            // This lookup goes by friendly name, unlike SaveUpdate, which goes by GetItemByName.
            EnvironmentFieldType eFieldType = this.EnvironmentSettingsManager.EnvironmentFieldTypes.GetItemByFriendlyName(FieldName);
            if (eFieldType != null)
            {
                if (!eFieldType.FieldTypeId.Equals(FieldTypeId, System.StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Creates an instance of the EnvironmentField associated with a Field Type
        /// </summary>
        /// <returns>An object that is an instance of the EnvironmentField associated with the Field Type</returns>
        public object CreateFieldInstance()
        {
            try
            {
                System.Reflection.Assembly asm = null;
                object oField = null;

                try
                {
                    // A rooted path is loaded from that file; anything else is treated as an
                    // assembly name and resolved through the normal probing rules.
                    if (System.IO.Path.IsPathRooted(this._fieldAssembly))
                        asm = System.Reflection.Assembly.LoadFrom(this._fieldAssembly);
                    else
                        asm = System.Reflection.Assembly.Load(this._fieldAssembly);
                }
                catch (System.IO.FileNotFoundException exp)
                {
                    // A missing assembly is only traced and makes the method return null; other
                    // load errors propagate.
                    System.Diagnostics.Trace.TraceError("SourceCode.EnvironmentSettings.Client.EnvironmentFieldType.CreateFieldInstance() Exception: {0}" +
                                                        "\n FieldName: {1}" +
                                                        "\n FieldTypeId: {2}" +
                                                        "\n FieldType: {3}" +
                                                        "\n FieldTypeDescription: {4}" +
                                                        "\n FieldAssembly: {5}" +
                                                        "\n PluginTypeId: {6}",
                                                        exp.Message, this.FieldName, this.FieldTypeId, this.FieldType, this.FieldTypeDescription, this.FieldAssembly, this.PluginTypeId);
                }

                //Creates a runtime instance of the field type identified by its assembly and type name...
                if (asm != null)
                {
                    // CreateInstance returns null when the type name is not found in the assembly;
                    // the stamp below applies only when the created object is an EnvironmentField.
                    oField = asm.CreateInstance(this._fieldType);
                    if (oField is EnvironmentField)
                        (oField as EnvironmentField).FieldTypeId = this._fieldTypeId;
                }
                return oField;
            }
            catch (System.Exception exp)
            {
                throw exp;
            }
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Returns a clone of a collection
        /// </summary>
        /// <returns>The cloned collection.</returns>
        public override T Clone<T>()
        {
            // The base clone is taken first, then the fields of this class are copied onto it; the
            // cached field instance is not copied, so the clone builds its own.
            EnvironmentFieldType result = base.Clone<EnvironmentFieldType>();
            result._fieldTypeId = this.FieldTypeId;
            result._pluginTypeId = this.PluginTypeId;
            result._fieldName = this.FieldName;
            result._fieldType = this.FieldType;
            result._fieldAssembly = this.FieldAssembly;
            result._fieldTypeDescription = this.FieldTypeDescription;
            result._addedByDefault = this._addedByDefault;
            return result as T;
        }


        /// <summary>
        /// Disposes of the EnvironmentFieldType instance.
        /// </summary>
        /// <param name="disposing">A Boolean indicating whether or not the dispose is explicit</param>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            // Get rid of any managed or unmanaged resources used.
            if (disposing)
            {
                // The cached instance is disposed only on explicit disposal, but it and the
                // strings are cleared on both paths.
                if (_instance != null)
                {
                    if (_instance is System.IDisposable)
                        (_instance as System.IDisposable).Dispose();
                }
            }
            _instance = null;
            this._fieldTypeId = string.Empty;
            this._pluginTypeId = string.Empty;
            this._fieldName = string.Empty;
            this._fieldType = string.Empty;
            this._fieldAssembly = string.Empty;
            this._fieldTypeDescription = string.Empty;
            base.Dispose(disposing);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("FieldTypeId", this._fieldTypeId);
            info.AddValue("PluginTypeId", this._pluginTypeId);
            info.AddValue("FieldName", this._fieldName);
            info.AddValue("FieldType", this._fieldType);
            info.AddValue("FieldAssembly", this._fieldAssembly);
            info.AddValue("FieldTypeDescription", this._fieldTypeDescription);
            info.AddValue("AddedByDefault", this._addedByDefault);
        }
        #endregion
        # region IComparable Members

        /// <summary>
        /// Compare the field name of EnvironmentFieldType.
        /// Used by the sort method of ArrayList.
        /// </summary>
        /// <param name="obj">Obj.</param>
        /// <returns>Sorted object.</returns>
        /// <exception cref="System.InvalidCastException">Thrown when the argument is not an EnvironmentFieldType.</exception>
        public int CompareTo(object obj)
        {
            // Sorting is by field name, case-insensitive and culture-invariant; any other element
            // type throws during the sort.
            if (obj is EnvironmentFieldType)
                return System.Collections.CaseInsensitiveComparer.DefaultInvariant.Compare(this._fieldName, ((EnvironmentFieldType)obj)._fieldName);
            throw new System.InvalidCastException();
        }

        #endregion
    }
}
