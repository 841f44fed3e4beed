using System;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections
{
    /// <summary>
    /// Represents a data object used by the workflow services.
    /// </summary>
    public class DataObject : DataAdapter
    {
        #region Fields (7)

        /// <summary>
        /// These are the schema arguments kept until the data object gets a parent. The package
        /// files they go into are only reachable through the solution.
        /// </summary>
        private bool _initOnLoad;
        private DataObjectSchemaFiles _schemaFiles;
        private DataAdapter _adapter;
        private string _rootElementLocalName;
        private System.Xml.Schema.XmlSchema _mainSchema;
        private System.Xml.Schema.XmlSchema _importSchema;
        private System.Xml.Schema.XmlSchema _inputOutputParams;

        #endregion Fields

        #region Constructors (4)

        /// <summary>
        /// Intializes a new instance of <see cref="DataObject"/> class.
        /// </summary>
        /// <remarks>This constructor is used internally.</remarks>
        /// <param name="name">The name of the data object.</param>
        /// <param name="initOnLoad">Defines whether the data object is enabled on load.</param>
        /// <param name="schemaFiles">The schema files.</param>
        /// <param name="adapter">The data adapter.</param>
        internal DataObject(string name, bool initOnLoad, DataObjectSchemaFiles schemaFiles, DataAdapter adapter)
            : base(name, AdapterOptions.ReceiveData)
        {
            // This internal constructor skips the adapter-option check and the renaming of the
            // adapter. It takes ready-made schema files instead of building them on the parent-set
            // event.
            AttachParentSet();

            _initOnLoad = initOnLoad;

            _schemaFiles = schemaFiles;
            // The schema files and the adapter are both reparented to this object. Their lifetime
            // is owned here and they are disposed with it.
            _schemaFiles.SetParent(this);

            _adapter = adapter;
            _adapter.SetParent(this);
        }
        /// <summary>
        /// Intializes a new instance of <see cref="DataObject"/> class.
        /// </summary>
        /// <param name="name">The name of the data object.</param>
        /// <param name="initOnLoad">Defines whether the data object is enabled on load.</param>
        /// <param name="rootElementLocalName">The local name of the root element.</param>
        /// <param name="mainSchema">The main schema.</param>
        /// <param name="adapter">The data adapter.</param>
        public DataObject(string name, bool initOnLoad, string rootElementLocalName, System.Xml.Schema.XmlSchema mainSchema,
            DataAdapter adapter)
            : this(name, initOnLoad, adapter)
        {
            // Null values are rejected. The schemas are only stored here and written to the
            // package when a parent is set.
            ValidateArgument(ValidateThat.IsNotNull, "rootElementLocalName", rootElementLocalName);
            ValidateArgument(ValidateThat.IsNotNull, "mainSchema", mainSchema);

            _rootElementLocalName = rootElementLocalName;
            _mainSchema = mainSchema;
        }
        /// <summary>
        /// Intializes a new instance of <see cref="DataObject"/> class.
        /// </summary>
        /// <param name="name">The name of the data object.</param>
        /// <param name="initOnLoad">Defines whether the data object is enabled on load.</param>
        /// <param name="rootElementLocalName">The local name of the root element.</param>
        /// <param name="mainSchema">The main schema.</param>
        /// <param name="importSchema">The import schema.</param>
        /// <param name="adapter">The data adapter.</param>
        public DataObject(string name, bool initOnLoad, string rootElementLocalName, System.Xml.Schema.XmlSchema mainSchema,
            System.Xml.Schema.XmlSchema importSchema, DataAdapter adapter)
            : this(name, initOnLoad, adapter)
        {
            ValidateArgument(ValidateThat.IsNotNull, "rootElementLocalName", rootElementLocalName);
            ValidateArgument(ValidateThat.IsNotNull, "mainSchema", mainSchema);
            ValidateArgument(ValidateThat.IsNotNull, "importSchema", importSchema);

            _rootElementLocalName = rootElementLocalName;
            _mainSchema = mainSchema;
            _importSchema = importSchema;
        }
        /// <summary>
        /// Intializes a new instance of <see cref="DataObject"/> class.
        /// </summary>
        /// <param name="name">The name of the data object.</param>
        /// <param name="initOnLoad">Defines whether the data object is enabled on load.</param>
        /// <param name="rootElementLocalName">The local name of the root element.</param>
        /// <param name="mainSchema">The main schema.</param>
        /// <param name="importSchema">The import schema.</param>
        /// <param name="inputOutputParams">The input/output params schema.</param>
        /// <param name="adapter">The data adapter.</param>
        public DataObject(string name, bool initOnLoad, string rootElementLocalName, System.Xml.Schema.XmlSchema mainSchema,
            System.Xml.Schema.XmlSchema importSchema, System.Xml.Schema.XmlSchema inputOutputParams, DataAdapter adapter)
            : this(name, initOnLoad, adapter)
        {
            ValidateArgument(ValidateThat.IsNotNull, "rootElementLocalName", rootElementLocalName);
            ValidateArgument(ValidateThat.IsNotNull, "mainSchema", mainSchema);
            ValidateArgument(ValidateThat.IsNotNull, "importSchema", importSchema);
            ValidateArgument(ValidateThat.IsNotNull, "inputOutputParams", inputOutputParams);

            _rootElementLocalName = rootElementLocalName;
            _mainSchema = mainSchema;
            _importSchema = importSchema;
            _inputOutputParams = inputOutputParams;
        }

        /// <summary>
        /// This is the shared constructor. The adapter must be non-null and must not be a submit
        /// adapter.
        /// </summary>
        private DataObject(string name, bool initOnLoad, DataAdapter adapter)
            : base(name, AdapterOptions.ReceiveData)
        {
            ValidateArgument(ValidateThat.IsNotNull, "adapter", adapter);
            // The option is validated, not the adapter, because the overridden ValidateArgument
            // casts the value to AdapterOptions.
            ValidateArgument("IsCorrectAdapter", "adapter", adapter.Option);

            AttachParentSet();

            _initOnLoad = initOnLoad;
            _schemaFiles = new DataObjectSchemaFiles();
            _schemaFiles.SetParent(this);

            // The adapter is renamed before it is parented. Once parented, the adapter's Name
            // setter would copy this object's name anyway.
            adapter.Name = name;
            _adapter = adapter;
            _adapter.SetParent(this);
        }

        private void AttachParentSet()
        {
            ParentSet += new EventHandler<EventArgs>(this_ParentSet);
        }

        #endregion Constructors

        #region Properties (5)

        /// <summary>
        /// Gets/Sets the name of the data object.
        /// </summary>
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // Both names are set together so the object and its adapter never diverge.
                base.Name = value;
                _adapter.Name = value;
            }
        }
        /// <summary>
        /// Gets or sets whether the data will be retrieved on load.
        /// </summary>
        public bool InitOnLoad
        {
            get
            {
                return _initOnLoad;
            }
            set
            {
                // Setting the same value raises no change event.
                if (_initOnLoad == value)
                    return;

                PropertyEventArgs c = new PropertyEventArgs("InitOnLoad", _initOnLoad, value);
                OnPropertyChanging(c);
                _initOnLoad = value;
            }
        }
        /// <summary>
        /// Gets the root element's local name.
        /// </summary>
        internal string RootElementLocalName
        {
            get
            {
                return _rootElementLocalName;
            }
        }
        internal DataObjectSchemaFiles SchemaFiles
        {
            get
            {
                return _schemaFiles;
            }
        }
        /// <summary>
        /// Gets the data adapter used by the data object.
        /// </summary>
        public DataAdapter Adapter
        {
            get
            {
                return _adapter;
            }
        }
        /// <summary>
        /// Gets the parent. If there is no parent, null is returned.
        /// The parent can only be of type <see cref="ISolution"/>.
        /// </summary>
        public new Solution Parent
        {
            get
            {
                return base.Parent as Solution;
            }
        }

        /// <summary>
        /// Handles the event that is raised after the parent is set.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The event arguments.</param>
        private void this_ParentSet(object sender, EventArgs e)
        {
            // The schema files are only written the first time a parent is set, so setting the
            // parent again does not write duplicate package files. This requires the parent to be
            // a Solution, or Parent is null here.
            if (_schemaFiles.MainSchema == null)
                _schemaFiles.SetSchemaFiles(_rootElementLocalName, Parent.PackageFiles, _mainSchema, _importSchema, _inputOutputParams);

            // The data object's adapter is not parented to the solution. It gets its input source
            // through this object once this object has a solution.
            if (_adapter is WebServiceAdapter)
                (_adapter as WebServiceAdapter).SetOperationInputSource();

        }

        #endregion Properties

        #region Methods (5)

        // Protected Methods (2) 

        /// <summary>
        /// Validates an argument.
        /// </summary>
        /// <param name="key">The key identifier of the method to invoke to validate the argument.</param>
        /// <param name="name">The name of the argument.</param>
        /// <param name="value">The value of the argument.</param>
        protected override void ValidateArgument(string key, string name, object value)
        {
            // This is the reverse of the adapter collection rule: a data object accepts only
            // non-submit adapters. The value must be an AdapterOptions for this key.
            if (key.CompareTo("IsCorrectAdapter") == 0)
                if ((AdapterOptions)value == AdapterOptions.SubmitData)
                    throw new ArgumentException("Only a receive adapter is allowed.", name);

            base.ValidateArgument(key, name, value);
        }

        // Public Methods (4) 

        /// <summary>
        /// Sets the schema files.
        /// </summary>
        /// <param name="rootElementLocalName">The local name of the root element.</param>
        /// <param name="mainSchema">The main schema.</param>
        public void SetSchemaFiles(string rootElementLocalName, System.Xml.Schema.XmlSchema mainSchema)
        {
            // Unlike the constructors, these overloads write to the package straight away, so the
            // data object must already belong to a solution.
            ValidateArgument(ValidateThat.IsNotNull, "rootElementLocalName", rootElementLocalName);
            ValidateArgument(ValidateThat.IsNotNull, "mainSchema", mainSchema);

            _rootElementLocalName = rootElementLocalName;
            _mainSchema = mainSchema;

            // This overload clears any import and input/output schema by passing null for both.
            _schemaFiles.SetSchemaFiles(_rootElementLocalName, Parent.PackageFiles, _mainSchema, null, null);
        }
        /// <summary>
        /// Sets the schema files.
        /// </summary>
        /// <param name="rootElementLocalName">The local name of the root element.</param>
        /// <param name="mainSchema">The main schema.</param>
        /// <param name="importSchema">The import schema.</param>
        public void SetSchemaFiles(string rootElementLocalName, System.Xml.Schema.XmlSchema mainSchema, System.Xml.Schema.XmlSchema importSchema)
        {
            ValidateArgument(ValidateThat.IsNotNull, "rootElementLocalName", rootElementLocalName);
            ValidateArgument(ValidateThat.IsNotNull, "mainSchema", mainSchema);
            ValidateArgument(ValidateThat.IsNotNull, "importSchema", importSchema);

            _rootElementLocalName = rootElementLocalName;
            _mainSchema = mainSchema;
            _importSchema = importSchema;

            // This overload clears any input/output params schema by passing null.
            _schemaFiles.SetSchemaFiles(_rootElementLocalName, Parent.PackageFiles, _mainSchema, _importSchema, null);
        }
        /// <summary>
        /// Sets the schema files.
        /// </summary>
        /// <param name="rootElementLocalName">The local name of the root element.</param>
        /// <param name="mainSchema">The main schema.</param>
        /// <param name="importSchema">The import schema.</param>
        /// <param name="inputOutputParams">The input/output params schema.</param>
        public void SetSchemaFiles(string rootElementLocalName, System.Xml.Schema.XmlSchema mainSchema,
            System.Xml.Schema.XmlSchema importSchema, System.Xml.Schema.XmlSchema inputOutputParams)
        {
            ValidateArgument(ValidateThat.IsNotNull, "rootElementLocalName", rootElementLocalName);
            ValidateArgument(ValidateThat.IsNotNull, "mainSchema", mainSchema);
            ValidateArgument(ValidateThat.IsNotNull, "importSchema", importSchema);
            ValidateArgument(ValidateThat.IsNotNull, "inputOutputParams", inputOutputParams);

            _rootElementLocalName = rootElementLocalName;
            _mainSchema = mainSchema;
            _importSchema = importSchema;
            _inputOutputParams = inputOutputParams;

            _schemaFiles.SetSchemaFiles(_rootElementLocalName, Parent.PackageFiles, _mainSchema, _importSchema, _inputOutputParams);
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is detached first, so a parent change during teardown cannot write
            // schema files.
            ParentSet -= new EventHandler<EventArgs>(this_ParentSet);

            if (disposing)
            {
                if (_schemaFiles != null)
                    _schemaFiles.Dispose();

                if (_adapter != null)
                    _adapter.Dispose();
            }
            // The references are cleared even on finalizer paths, where owned objects are not
            // disposed.
            _adapter = null;
            _importSchema = null;
            _mainSchema = null;
            _schemaFiles = null;
            _inputOutputParams = null;

            base.Dispose(disposing);
        }

        #endregion Methods
    }
}
