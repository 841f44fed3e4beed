/*
 * Represents one named property with a raw value plus optional name and display values, and
 * converts it to archive and XML form. ReadXml accepts each of the four values either as an
 * attribute or as a child element, but WriteXml always writes child elements. In both directions
 * the caller opens and closes the enclosing element.
 */
using System;
using System.Diagnostics;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <exclude />
    [DebuggerDisplay("{Name} = {Value}")]
    internal sealed class Property
    {
        internal const string COLLECTION_NODE_NAME_DESIGN = "DesignProperties";
        internal const string COLLECTION_NODE_NAME = "Properties";
        internal const string ITEM_NODE_NAME = "Property";
        internal const string NAME_NODE_NAME = "Name";
        internal const string VALUE_NODE_NAME = "Value";

        #region Constructors

        internal Property()
        { }

        internal Property(String name, String value)
        {
            Name = name;
            Value = value;
        }

        internal Property(String name, String value, String nameValue, String displayValue) : this(name, value)
        {
            DisplayValue = displayValue;
            NameValue = nameValue;
        }

        #endregion

        #region Properties (Internal)

        internal String Name
        {
            get;
            set;
        }
        internal String NameValue
        {
            get;
            set;
        }
        internal String DisplayValue
        {
            get;
            set;
        }
        internal String Value
        {
            get;
            set;
        }

        #endregion
        #region Methods (Internal)

        /// <summary>
        /// Writes the name, a fixed Int32 of 1, and the value. Only Value is archived, so NameValue
        /// and DisplayValue are not kept in this form.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ax.AddString(Name);
            ax.AddInt32(1);
            ax.AddString(Value);
        }

        /// <summary>
        /// Attributes are read first and child elements afterwards, so when both carry the same
        /// value the child element wins. The loop stops at the end tag whose name matches the start
        /// element, and unknown children are skipped.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case NAME_NODE_NAME:
                            Name = reader.Value;
                            break;

                        case "DisplayValue":
                            DisplayValue = reader.Value;
                            break;

                        case "NameValue":
                            NameValue = reader.Value;
                            break;

                        case VALUE_NODE_NAME:
                            Value = reader.Value;
                            break;
                    }
                } while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            string name = reader.Name;
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            // A self-closing element has no end tag to consume, so its values can only come from
            // its attributes.
            if (isEmpty)
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
            {
                switch (reader.Name)
                {
                    case NAME_NODE_NAME:
                        Name = reader.ReadElementString();
                        break;
                    case "DisplayValue":
                        DisplayValue = reader.ReadElementString();
                        break;
                    case "NameValue":
                        NameValue = reader.ReadElementString();
                        break;
                    case VALUE_NODE_NAME:
                        Value = reader.ReadElementString();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Null or empty values are omitted and therefore read back as null rather than as an empty
        /// string.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (!string.IsNullOrEmpty(Name))
            {
                writer.WriteElementString(NAME_NODE_NAME, Name);
            }
            if (!string.IsNullOrEmpty(DisplayValue))
            {
                writer.WriteElementString("DisplayValue", DisplayValue);
            }
            if (!string.IsNullOrEmpty(NameValue))
            {
                writer.WriteElementString("NameValue", NameValue);
            }
            if (!string.IsNullOrEmpty(Value))
            {
                // A value made only of white space, such as three spaces, trims to empty and takes
                // the else branch. There xml:space="preserve" marks the content so that a reader
                // honouring it keeps the spaces instead of treating them as ignorable white space.
                if (!string.IsNullOrEmpty(Value.Trim()))
                {
                    writer.WriteElementString(VALUE_NODE_NAME, Value);
                }
                else
                {
                    writer.WriteStartElement(VALUE_NODE_NAME);
                    writer.WriteAttributeString("xml", "space", null, "preserve");
                    writer.WriteString(Value);
                    writer.WriteEndElement();
                }
            }
        }

        #endregion
    }
}
