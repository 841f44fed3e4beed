/*
 * Holds one form parameter's identity, names, data type and default value, filled either from a
 * binary archive by Load or from an XML parameter element by ReadXml. Load and Save read and write
 * the same five values in the same order, so a parameter saved by one is read back by the other;
 * changing one without the other shifts every later read in the archive. FormParameterCollection
 * builds these objects both ways and keys them by Name.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    /// <summary>
    /// Represents a parameter in the parameter defintion of a form.
    /// </summary>
    [DebuggerDisplayAttribute("{Name}, DataType={DataType}, DefaultValue={DefaultValue}")]
    public sealed class FormParameter
    {
        #region Fields

        private Guid _guid;
        private string _name;
        private string _displayName;
        private ParameterDataType _dataType;
        private string _defaultValue;

        #endregion

        #region Construction

        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        internal FormParameter() { }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the unique identifier assigned to the form parameter.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the display name of the parameter.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>
        /// Gets the data type of the parameter.
        /// </summary>
        public ParameterDataType DataType
        {
            get { return _dataType; }
        }

        /// <summary>
        /// Gets the default value of the parameter.
        /// </summary>
        public string DefaultValue
        {
            get { return _defaultValue; }
        }

        #endregion

        #region Internal Methods

        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            _guid = ax.GetGuid();
            _name = ax.GetString();
            _displayName = ax.GetString();
            // The enum is stored as its Int32 value, so renumbering ParameterDataType members
            // changes what existing archives decode to.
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

        internal void ReadXml(XmlReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    // Only the ID, DisplayName and DataType attributes are read and any others are
                    // passed over; a malformed ID throws from the Guid constructor, and a DataType
                    // naming no ParameterDataType member throws from Enum.Parse, which matches
                    // names ignoring case.
                    switch (reader.Name)
                    {
                        case "ID":
                            _guid = new Guid(reader.Value);
                            break;
                        case "DisplayName":
                            _displayName = reader.Value;
                            break;
                        case "DataType":
                            _dataType = (ParameterDataType)Enum.Parse(typeof(ParameterDataType), reader.Value, true);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            // The element name is captured before the start tag is consumed, because the loop
            // below stops only at an end tag with this same name.
            string name = reader.Name;
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            // A self-closing element has no end tag, so the reader already stands on the next node
            // and ReadEndElement must not run.
            if (isEmpty) { return; }
            // ReadElementString and Skip each move past the current node, so every pass advances;
            // the loop ends on this parameter's end tag, which ReadEndElement consumes, leaving
            // the reader on the next sibling for FromXml.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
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
            reader.ReadEndElement();
        }

        #endregion
    }
}
