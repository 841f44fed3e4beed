/*
 * Holds one named key from a metadata service section. Its value is either plain text or a nested
 * XML fragment kept as a raw string, and it is written back in the same two forms.
 */
using System;
using System.Xml;

namespace SourceCode.SmartObjects.Runtime
{
    public class ServiceElementDefinition : ContainerXmlTextSerializable
    {
        private string _value = string.Empty;

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        internal ServiceElementDefinition()
        {
            this.Name = string.Empty;
            this.Value = string.Empty;
        }

        /// <summary>
        /// Expects the reader to sit on a key element; ReadStartElement throws for any other
        /// element name.
        /// </summary>
        public override void ReadXml(XmlTextReader reader)
        {
            this.Name = reader.GetAttribute("name");
            if (reader.IsEmptyElement == false)
            {
                reader.ReadStartElement("key");
                if (reader.NodeType == XmlNodeType.Text)
                {
                    // Text content is stored as it is.
                    this.Value = reader.ReadString();
                }
                else if (reader.IsStartElement())
                {
                    // Element content is kept as its raw outer XML. For example, a child object
                    // element becomes a string that starts with its own opening tag.
                    this.Value = reader.ReadOuterXml();
                }
                reader.ReadEndElement();
            }
            else
            {
                reader.Skip();
            }
        }

        public void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("key");
                writer.WriteAttributeString("name",Name);
            // A value containing an object end tag is treated as an XML fragment and copied as
            // nodes through WriteNode. Any other value, even one that looks like markup, is
            // written as escaped text.
            if (this.Value.Contains("</object>"))
            {
                System.IO.MemoryStream memory = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(Value));
                XmlReader reader = XmlReader.Create(memory);
                writer.WriteNode(reader, false);
            }
            else
                writer.WriteValue(Value);
            writer.WriteEndElement();
        }
    }
}
