/*
 * Represents one named field value with its type and a cleared flag, read from XML or JSON and
 * written back as JSON. XML input is an element with optional name and type attributes that holds
 * a value element with an optional cleared attribute. JSON input is a member name followed by an
 * object with value and cleared members. Both readers pass the inner value part to an overload of
 * ReadValue, which fills Value and Cleared. Only Name and Value reach WriteJson, so Type and
 * Cleared are not carried into JSON output.
 */
using System;
using System.Diagnostics;
using System.Xml;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
    [DebuggerDisplay("Name={Name}, Value={Value}, Cleared={Cleared}")]
    internal class BrokerField
    {
        internal string Name
        {
            get;
            set;
        }

        internal string Value
        {
            get;
            set;
        }

        internal string Type
        {
            get;
            set;
        }

        /// <summary>
        /// Set from the cleared attribute or member; see the ReadValue overloads for how each
        /// format decides it.
        /// </summary>
        internal bool Cleared
        {
            get;
            set;
        }

        internal BrokerField()
        {
        }

        internal BrokerField(XmlReader reader)
        {
            ReadXml(reader);
        }

        internal BrokerField(JsonReader reader)
        {
            ReadJson(reader);
        }

        /// <summary>
        /// Writes the Name as a member name when present, then {"value":...}, with a null or empty
        /// Value written as ""; for example, Name "Age" with Value null gives "Age":{"value":""}.
        /// </summary>
        internal void WriteJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (!string.IsNullOrEmpty(Name))
                writer.WriteName(Name);

            writer.WriteStartObject();
            {
                writer.WriteName("value");
                if (!string.IsNullOrEmpty(Value))
                    writer.WriteValue(Value);
                else
                    writer.WriteValue(string.Empty);
            }
            writer.WriteEndObject();
        }

        private void ReadJson(JsonReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // The member name comes first, so the reader must be positioned on a field member
            // inside the parent object.
            Name = reader.ReadName();
            ReadValue(reader);
        }

        private void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Only name and type attributes are accepted and any other attribute throws
            // NotSupportedException; MoveToElement then returns to the element so its name and
            // emptiness can be read.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "name":
                            Name = reader.Value;
                            break;
                        case "type":
                            Type = reader.Value;
                            break;
                        default:
                            throw new NotSupportedException(SR.GetString("ErrorAttributeNotSupported", GetType().FullName, reader.Name));
                    }
                } while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            // The element name is kept so the loop stops at this element's own end tag.
            // IsEmptyElement is captured before ReadStartElement moves past the element, because
            // afterwards it no longer describes this element.
            string element = reader.Name;
            bool isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (isEmptyElement) return;

            // Loops until this field's end tag; a value child is parsed by ReadValue, which
            // consumes it fully, so the loop advances.
            while (!((reader.NodeType == XmlNodeType.EndElement) & (reader.Name == element)))
            {
                switch (reader.Name)
                {
                    // Value is an XmlText with a value, CDATA with a value.
                    case "value":
                        ReadValue(reader);
                        break;
                    default:
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                throw new NotSupportedException(SR.GetString("ErrorElementNotSupported", GetType().FullName, reader.Name));
                            // Default skip whitespace, entity, comment and end element nodes
                            default:
                                reader.Skip();
                                break;
                        }
                        break;
                }
            }

            reader.ReadEndElement();
        }

        private void ReadValue(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Handle the XmlText value element.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "cleared":
                            // Cleared is true whenever the attribute has any non-empty text; the
                            // text itself is not parsed, and an empty attribute leaves it false.
                            Cleared = !string.IsNullOrEmpty(reader.Value);
                            break;
                        default:
                            throw new NotSupportedException(SR.GetString("ErrorAttributeNotSupported", GetType().FullName, reader.Name));
                    }
                } while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            string element = reader.Name;
            bool isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();
            // An empty value element such as <value/> leaves Value unchanged.
            if (isEmptyElement) return;

            while (!((reader.NodeType == XmlNodeType.EndElement) & (reader.Name == element)))
            {
                switch (reader.Name)
                {
                    // Value is an XmlText with a value, CDATA with a value.
                    case "value":
                        Value = reader.Value;
                        break;

                    default:
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                throw new NotSupportedException(SR.GetString("ErrorElementNotSupported", GetType().FullName, reader.Name));

                            // Text and CDATA both supply the value, and Skip moves past the node;
                            // if several appear, the last one read wins.
                            case XmlNodeType.CDATA:
                            case XmlNodeType.Text:
                                Value = reader.Value;
                                reader.Skip();
                                break;
                            // Default skip whitespace, entity, comment and end element nodes
                            default:
                                reader.Skip();
                                break;
                        }
                        break;
                }
            }

            // Consume element end tag if it exists.
            reader.ReadEndElement();
        }

        private void ReadValue(JsonReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            reader.ReadStartObject();

            // Reads members in any order: cleared as a boolean, value as a string, and any other
            // member name also as a string into Value, so a later member overwrites an earlier
            // one.
            while (reader.JsonType != JsonReaderTypes.EndObject)
            {
                switch (reader.ReadName())
                {
                    case "cleared":
                        Cleared = reader.ReadBoolean();
                        break;
                    case "value":
                        Value = reader.ReadString();
                        break;
                    default:
                        Value = reader.ReadString();
                        break;
                }
            }

            reader.ReadEndObject();
        }

        /// <summary>
        /// Copies all four properties into a new field; the strings are immutable, so the copy
        /// shares nothing that can change.
        /// </summary>
        internal BrokerField Clone()
        {
            return new BrokerField
            {
                Name = Name,
                Value = Value,
                Cleared = Cleared,
                Type = Type
            };
        }
    }
}
