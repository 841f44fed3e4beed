/*
 * Keeps an ordered list of broker fields, reads it from XML or JSON and writes it back as a JSON
 * "fields" object. Each field parses and writes itself; this class only walks the container
 * element or object around them, and Clone copies each field through its own Clone.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
    internal class BrokerFieldCollection : System.Collections.ObjectModel.Collection<BrokerField>
    {
        internal BrokerFieldCollection()
        {
        }

        internal BrokerFieldCollection(IList<BrokerField> list)
            : base(list)
        {
        }

        internal BrokerFieldCollection(XmlReader reader)
        {
            ReadXml(reader);
        }

        internal BrokerFieldCollection(JsonReader reader)
        {
            ReadJson(reader);
        }

        internal void WriteJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Writes "fields":{"a":{"value":...},...}, one member per field keyed by its name.
            writer.WriteName("fields");
            writer.WriteStartObject();
            {
                foreach (var field in this)
                {
                    field.WriteJson(writer);
                }
            }
            writer.WriteEndObject();
        }

        private void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            bool isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmptyElement) return;

            // The loop ends at the first end tag at this level, which is the container's own,
            // since each field consumes its own end tag; children not named field are skipped
            // whole.
            while (!(reader.NodeType == XmlNodeType.EndElement))
            {
                if (reader.Name.Equals("field"))
                {
                    var item = new BrokerField(reader);
                    Add(item);
                }
                else
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }

        private void ReadJson(JsonReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            reader.ReadStartObject();
            // Every member of the object becomes a field; for example, {"a":{...},"b":{...}}
            // yields two fields in that order.
            while (reader.JsonType != JsonReaderTypes.EndObject)
            {
                var field = new BrokerField(reader);
                Add(field);
            }
            reader.ReadEndObject();
        }

        internal BrokerFieldCollection Clone()
        {
            var list = new List<BrokerField>(Count);
            foreach (var item in this)
            {
                list.Add(item.Clone());
            }
            return new BrokerFieldCollection(list);
        }
    }
}
