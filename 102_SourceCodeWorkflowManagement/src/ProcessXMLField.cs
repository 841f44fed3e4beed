namespace SourceCode.Workflow.Management
{
    using System;

    /// <summary>
    /// Represents a single field in a ProcessXMLFields collection.
    /// </summary>
    [Serializable]
    public class ProcessXMLField
    {
        /// <summary>
        /// Plain field description with no validation; every property stores the value as given.
        /// </summary>
        private bool _audit;
        private bool _hidden;
        /// <summary>
        /// Typed as object so any value, including null, can be held; no check ties it to Type.
        /// </summary>
        private object _initialValue;
        private string _metaData;
        private string _name;
        private bool _onDemand;
        private int _procID;
        private string _schema;
        /// <summary>
        /// Kept as a raw int; this class attaches no meaning to particular values.
        /// </summary>
        private int _type;
        private string _xsl;

        private string _category;

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        /// <summary>
        /// Gets or sets the XSL.
        /// </summary>
        /// <value>The XSL.</value>
        public string XSL
        {
            get { return _xsl; }
            set { _xsl = value; }
        }


        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public int Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Gets or sets the schema.
        /// </summary>
        /// <value>The schema.</value>
        public string Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        /// <summary>
        /// Gets or sets the proc ID.
        /// </summary>
        /// <value>The proc ID.</value>
        public int ProcID
        {
            get { return _procID; }
            set { _procID = value; }
        }

        /// <summary>
        /// Gets or sets the on demand.
        /// </summary>
        /// <value>The on demand.</value>
        public bool OnDemand
        {
            get { return _onDemand; }
            set { _onDemand = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the meta data.
        /// </summary>
        /// <value>The meta data.</value>
        public string MetaData
        {
            get { return _metaData; }
            set { _metaData = value; }
        }

        /// <summary>
        /// Gets or sets the initial value.
        /// </summary>
        /// <value>The initial value.</value>
        public object InitialValue
        {
            get { return _initialValue; }
            set { _initialValue = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ProcessXMLField"/> is hidden.
        /// </summary>
        /// <value><c>true</c> if hidden; otherwise, <c>false</c>.</value>
        public bool Hidden
        {
            get { return _hidden; }
            set { _hidden = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ProcessXMLField"/> is audit.
        /// </summary>
        /// <value><c>true</c> if audit; otherwise, <c>false</c>.</value>
        public bool Audit
        {
            get { return _audit; }
            set { _audit = value; }
        }
    }
}
