using System;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a field inside a workflow/form source.
    /// </summary>
    public sealed class Field : IClientObject, IClientObjectWithGuid, IClientObjectWithName
    {
        #region Declarations

        /// <summary>
        /// Every field is set only from the stream in Load; a field that was never loaded keeps
        /// default values.
        /// </summary>
        private Guid _guid;
        private FieldType _type;
        private DataType _dataType;
        private string _name;
        private string _fieldName;
        private string _fieldDisplayName;
        private Source _source;
        private PropertyCollection _properties;
        
        #endregion
   		#region Constructors

        /// <summary>
        /// Initializes a new instance of the Field class.
        /// </summary>
        private Field()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Field class.
        /// </summary>
        internal Field(Source source)
        {
            // A field is always tied to the source it was created for.
            if (source == null)
                throw new ArgumentNullException( SR.GetString(SR.ErrorArgumentNull, "source") );
            _source = source;
        }
        
        #endregion
        #region IClientObject Properties

        /// <summary>
        /// Gets the global unique identifier of the field.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the type of field this object represents.
        /// </summary>
        public FieldType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Gets the field data type.
        /// </summary>
        public DataType DataType
        {
            get { return _dataType; }
        }

        /// <summary>
        /// Gets the name of the field.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the internal name of the field.<para>&lt;ExternalName&gt;::&lt;InternalName&gt;</para>
        /// </summary>
        public string FieldName
        {
            get { return _fieldName; }
        }

        /// <summary>
        /// Gets the internal display name of the field.<para>&lt;ExternalDisplayName&gt;::&lt;InternalDisplayName&gt;</para>
        /// </summary>
        public string FieldDisplayName
        {
            get { return _fieldDisplayName; }
        }

        /// <summary>
        /// Gets the source of which the field belongs to.
        /// </summary>
        public Source Source
        {
            get { return this._source; }
        }

        /// <summary>
        /// Gets the properties of the field.
        /// </summary>
        public PropertyCollection Properties
        {
            get
            {
                // The property collection is created on first access, so callers never get null
                // even when the stream carried none.
                if (_properties == null)
                    _properties = new PropertyCollection();
                return _properties;
            }
        }

        /// <summary>
        /// Gets the application permissions.
        /// </summary>
        [Obsolete]
        public FieldPermissions Permissions
        {
            // Always None, whatever the field's data.
            get { return FieldPermissions.None; }
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Load the object using the specifed stream, should not be used or overridden unless you know what you're doing ;)
        /// </summary>
        /// <param name="ax">ArchiveX</param>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // The read order must match the writer exactly; one extra or missing read shifts every
            // later value in the archive.
            _guid = ax.GetGuid();
            _type = (FieldType)ax.GetInt32();
            _dataType = (DataType)ax.GetInt32();
            _name = ax.GetString();
            _fieldName = ax.GetString();
            _fieldDisplayName = ax.GetString();
            // A flag comes before the optional property block; when it is false no block follows,
            // and properties are cleared.
            if (ax.GetBool())
            {
                _properties = new PropertyCollection();
                _properties.Load(ax);
            }
            else _properties = null;
        }

        #endregion
    }
}
