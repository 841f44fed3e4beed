/*
 * Describes one property of an extend object and reads and writes it as a propertydata element.
 * The sotype attribute holds the property definition type, type holds the service's own type name
 * as plain text, and extendtype holds the extend kind.
 */
using System;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class ExtendObjectProperty : ContainerXmlTextSerializable, IMetadata
    {
        private ExtendPropertyType _extendType;
        private PropertyDefinitionType _type;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private string _servicePropertyType = string.Empty;

        public ExtendObjectProperty()
        {
        }

        public ExtendObject ExtendObject
        {
            get { return Container as ExtendObject; }
        }

        /// <summary>
        /// ExtendObject.AddPropertyReference matches this value, as a lowercased string, against a
        /// method indicator's extend types.
        /// </summary>
        public ExtendPropertyType ExtendType
        {
            get { return _extendType; }
            set { _extendType = value; }
        }

        public MetaDataDefinition Metadata
        {
            get { return _metadata; }
            internal set { _metadata = value; }
        }

        public string ServicePropertyType
        {
            get { return _servicePropertyType; }
            internal set { _servicePropertyType = value; }
        }

        public PropertyDefinitionType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("propertydata"))
            {
                if (!reader.IsEmptyElement)
                {
                    Name = reader.GetAttribute("name");
                    // sotype and extendtype are parsed ignoring case and throw when missing or
                    // unknown; type is stored as given and may be null.
                    Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("sotype"), true);
                    ServicePropertyType = reader.GetAttribute("type");
                    ExtendType = (ExtendPropertyType)Enum.Parse(typeof(ExtendPropertyType), reader.GetAttribute("extendtype"), true);
                    reader.ReadStartElement("propertydata");
                    Metadata.ReadXml(reader);
                    // Schema and xpaths children, when present after metadata, are skipped without
                    // being stored. WriteXml does not emit them, so a read-write cycle drops them.
                    if (reader.IsStartElement("schema"))
                    {
                        reader.Skip();
                    }
                    if (reader.IsStartElement("xpaths"))
                    {
                        reader.Skip();
                    }
                    reader.ReadEndElement();
                }
                else
                {
                    // An empty propertydata element is skipped, and the property keeps its
                    // defaults.
                    reader.Skip();
                }
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("propertydata");
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("sotype", Type.ToString().ToLower());
            writer.WriteAttributeString("type", ServicePropertyType);
            writer.WriteAttributeString("extendtype", ExtendType.ToString().ToLower());
            Metadata.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
