/*
 * Represents one named key within metadata, whose value is either plain text or a fragment of XML.
 * ReadXml takes the name from the key element's attribute and the value from its first content
 * node. WriteXml writes a key element back and re-emits the value as markup only when it holds a
 * closing object tag.
 */
using System.IO;
using System.Text;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class ServiceElementDefinition : ContainerXmlTextSerializable, IMetadata, IServiceElementDefinition
    {
        #region Fields

        private string _value = string.Empty;

        #endregion Fields

        #region Constructors

        internal ServiceElementDefinition()
        {
            Name = string.Empty;
            Value = string.Empty;
        }

        #endregion

        #region Properties

        public MetaDataDefinition Metadata
        {
            // Null unless the container is a MetaDataDefinition.
            get { return Container as MetaDataDefinition; }
        }

        public string Value
        {
            get { return _value; }

            set { _value = value; }
        }

        #endregion

        #region Methods

        public override void ReadXml(XmlTextReader reader)
        {
            // The name is read before ReadStartElement, since attributes are only reachable while
            // the reader sits on the start tag.
            this.Name = reader.GetAttribute("name");

            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement("key");

                if (reader.NodeType == XmlNodeType.Text)
                {
                    this.Value = reader.ReadString();
                }
                else if (reader.IsStartElement())
                {
                    // A child element is captured together with its tags by ReadOuterXml. If the
                    // content is neither text nor an element, Value keeps its previous value.
                    this.Value = reader.ReadOuterXml();
                }

                reader.ReadEndElement();
            }
            else
            {
                reader.Skip();
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("key");

            writer.WriteAttributeString("name", Name);

            // A value holding "</object>" is parsed and copied as XML nodes. Any other value,
            // including self-closing markup, goes through WriteValue and is escaped as text.
            if (Value.Contains("</object>"))
            {
                byte[] byteArray = Encoding.UTF8.GetBytes(Value);
                MemoryStream stream = new MemoryStream(byteArray);

                XmlReader xtr = XmlReader.Create(stream);
                writer.WriteNode(xtr, false);
            }
            else
                writer.WriteValue(Value);

            writer.WriteEndElement();
        }

        #endregion
    }
}
