/*
 * Holds one style profile variable (GUID, name, display name and value), filled either from a
 * binary archive through Load or from a Parameter XML element through ReadXml. Save writes back
 * the same four fields in the order Load reads them. The public properties are read-only, so these
 * two loaders are the only way the fields get set.
 */
namespace SourceCode.Forms.Management
{
    using System;
    using System.Diagnostics;
    using System.Xml;
    using SourceCode.Serialization;

    /// <summary>
    /// Represents a style profile variable.
    /// </summary>
    [DebuggerDisplay("{Name}, DataType={DataType}, DefaultValue={DefaultValue}")]
    public sealed class StyleProfileVariable
    {
        private Guid _guid;

        private string _name;

        private string _displayName;

        private string _value;

        internal StyleProfileVariable()
        {
        }

        public Guid Guid
        {
            get { return _guid; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public string Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Fields are read in the fixed order Guid, Name, DisplayName, Value, which must match Save
        /// exactly or every field after the first mismatch is misread.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            _guid = ax.GetGuid();
            _name = ax.GetString();
            _displayName = ax.GetString();
            _value = ax.GetString();
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddGuid(_guid);
            ax.AddString(_name);
            ax.AddString(_displayName);
            ax.AddString(_value);
        }

        internal void ReadXml(XmlReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);

            // Only the ID and DisplayName attributes are taken and others are ignored. ID goes
            // through the Guid string constructor, which throws FormatException on text that is
            // not a GUID.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            _guid = new Guid(reader.Value);
                            break;
                        case "DisplayName":
                            _displayName = reader.Value;
                            break;
                    }
                } while (reader.MoveToNextAttribute());

                // This returns the reader from the last attribute to the element itself, so the
                // Name and IsEmptyElement checks below describe the element.
                reader.MoveToElement();
            }

            // The element's own name is kept so the loop stops at its matching end tag, not at a
            // child's.
            string parameters = reader.Name;
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();
            // A self-closing element has no children or end tag and was fully consumed by
            // ReadStartElement, so Name and Value stay unset.
            if (isEmpty)
            {
                return;
            }

            // Each pass either reads a known child with ReadElementString or skips the node, so
            // the reader always advances toward the end tag.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != parameters)
            {
                switch (reader.Name)
                {
                    case "Name":
                        _name = reader.ReadElementString();
                        break;
                    case "Value":
                        _value = reader.ReadElementString();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            // This consumes the end tag and leaves the reader on the next node, which the caller's
            // sibling loop depends on.
            reader.ReadEndElement();
        }
    }
}
