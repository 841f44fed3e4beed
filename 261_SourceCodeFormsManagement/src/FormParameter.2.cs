/*
 * Holds one form parameter: its guid, name, display name, data type and default value. Callers can
 * only read these, since the fields are set only by Load or ReadXml. Load and Save move the fields
 * through an ArchiveX in one fixed order, so the two must change together. ReadXml fills the
 * object from an XML element: ID, DisplayName and DataType come from attributes, and Name and
 * DefaultValue come from child elements.
 */
namespace SourceCode.Forms.Management
{
    using System;
    using System.Xml;

    using SourceCode.Serialization;

    /// <summary>
    /// Defines a form parameter object.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}, DataType={DataType}, DefaultValue={DefaultValue}")]
    public sealed class FormParameter
    {
        #region Fields

        private Guid _guid;
        private string _name;
        private string _displayName;
        private ParameterDataType _dataType;
        private string _defaultValue;

        #endregion Fields

        #region Construction

        internal FormParameter()
        {
        }

        #endregion Construction

        #region Properties (Public)

        public Guid Guid
        {
            get
            {
                return _guid;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        public ParameterDataType DataType
        {
            get
            {
                return _dataType;
            }
        }

        public string DefaultValue
        {
            get
            {
                return _defaultValue;
            }
        }

        #endregion Properties (Public)

        #region Methods
        
        /// <summary>
        /// Reads the guid, name, display name, data type (as an Int32) and default value. This is
        /// the same order Save writes them in, so any field added to one method must go at the same
        /// position in the other.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            _guid = ax.GetGuid();
            _name = ax.GetString();
            _displayName = ax.GetString();
            _dataType = (ParameterDataType)ax.GetInt32();
            _defaultValue = ax.GetString();
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddGuid(_guid);
            ax.AddString(_name);
            ax.AddString(_displayName);
            ax.AddInt32((int)_dataType);
            ax.AddString(_defaultValue);
        }

        /// <summary>
        /// Expects the reader on the parameter's start element. On return the reader is past that
        /// element's end, which lets FormParameterCollection.FromXml go straight on to the next
        /// sibling.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);

            #region Attributes

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    // Attributes other than these three are ignored; Name and DefaultValue are
                    // never read from attributes.
                    switch (reader.Name)
                    {
                        // The Guid constructor throws a FormatException if the attribute is not in
                        // a guid format.
                        case "ID": _guid = new Guid(reader.Value); break;
                        case "DisplayName": _displayName = reader.Value; break;
                        // Parsing ignores case, so "string" and "String" give the same value; an
                        // unknown name throws an ArgumentException.
                        case "DataType": _dataType = (ParameterDataType)Enum.Parse(typeof(ParameterDataType), reader.Value, true); break;
                    }
                }
                while (reader.MoveToNextAttribute());
                // Returns the reader from the last attribute to the element, so the Name and
                // IsEmptyElement read below belong to the element.
                reader.MoveToElement();
            }
            #endregion Attributes

            string elementName = reader.Name;
            // Taken before ReadStartElement, because after that call the reader has moved on and
            // the element's own state is gone.
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();
            
            // For an empty element such as <Parameter ID="..."/>, ReadStartElement has already
            // consumed it and there is no end tag to read.
            if (isEmpty)
            {
                return;
            }

            // Each pass moves the reader forward, either by ReadElementString or by Skip, until it
            // reaches the closing tag whose name matches this element.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                switch (reader.Name)
                {
                    case "Name":
                        _name = reader.ReadElementString();
                        break;

                    case "DefaultValue":
                        _defaultValue = reader.ReadElementString();
                        break;

                    default:
                        reader.Skip();
                        break;
                }
            }

            // Consumes the closing tag, so the reader is left on whatever follows this parameter.
            reader.ReadEndElement();
        }

        #endregion Methods
    }
}
