/*
 * One property of an extend object: its smart object data type, the service-side type string, its
 * extend binding and metadata. ReadXml fills these from a "propertydata" element and passes over
 * any schema and xpaths children. WriteXml writes back the same four attributes and the metadata.
 */
using SourceCode.SmartObjects.ServiceBrokerStore;

namespace SourceCode.SmartObjects.Runtime
{
    using ServiceBroker = SourceCode.SmartObjects.ServiceBrokerStore;

    public class ExtendObjectProperty : ContainerXmlTextSerializable, IMetadata
    {
        /// <summary>
        /// Read from the "sotype" attribute, while ServicePropertyType comes from the "type"
        /// attribute.
        /// </summary>
        private ServiceBroker.SmartObjectDataType _type;
        private ExtendPropertyType _extendType;
        private string _servicePropertyType = string.Empty;
        private MetaDataDefinition _metadata = new MetaDataDefinition();

        public ExtendObjectProperty() { }

        /// <summary>
        /// Gets or sets the type of the property.
        /// </summary>
        public ServiceBroker.SmartObjectDataType Type
        {
            get { return this._type; }
            set { this._type = value; }
        }

        /// <summary>
        /// Gets the actual reference to the underlying service instance property.
        /// </summary>
        public string ServicePropertyType
        {
            get { return this._servicePropertyType; }
            internal set { this._servicePropertyType = value; }
        }

        /// <summary>
        /// Gets the Metadata for the Extend Object Property.
        /// </summary>
        public MetaDataDefinition Metadata
        {
            get { return this._metadata; }
            internal set { this._metadata = value; }
        }

        /// <summary>
        /// Gets or sets the extend binding for the property, if this binds to a specific Id, Display, Related or nothing.
        /// </summary>
        public ExtendPropertyType ExtendType
        {
            get { return this._extendType; }
            set { this._extendType = value; }
        }

        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement("propertydata"))
            {
                // A self-closing propertydata is skipped without reading its attributes.
                if (!reader.IsEmptyElement)
                {
                    this.Name = reader.GetAttribute("name");
                    // Enum.Parse ignores case and throws when "sotype" is missing or is not a
                    // member name.
                    this.Type = (ServiceBroker.SmartObjectDataType)System.Enum.Parse(typeof(ServiceBroker.SmartObjectDataType), reader.GetAttribute("sotype"), true);
                    this.ServicePropertyType = reader.GetAttribute("type");
                    // Same rule for "extendtype": it is required and must name an
                    // ExtendPropertyType member.
                    this.ExtendType = (ExtendPropertyType)System.Enum.Parse(typeof(ExtendPropertyType), reader.GetAttribute("extendtype"), true);

                    reader.ReadStartElement("propertydata");
                    this.Metadata.ReadXml(reader);
                    
                    // The schema and xpaths children are consumed but not stored, so WriteXml does
                    // not reproduce them.
                    if (reader.IsStartElement("schema"))
                    {
                        reader.Skip();
                    }
                    if (reader.IsStartElement("xpaths"))
                    {
                        reader.Skip();
                    }

                    // Consumes the propertydata end tag; any other child left after metadata makes
                    // this throw.
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// Attribute names match those ReadXml expects, and the enum values are lower-cased, so the
        /// output can be read back.
        /// </summary>
        public void WriteXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("propertydata");
            writer.WriteAttributeString("name", this.Name);
            writer.WriteAttributeString("sotype", this.Type.ToString().ToLowerInvariant());
            writer.WriteAttributeString("type", this.ServicePropertyType);
            writer.WriteAttributeString("extendtype", this.ExtendType.ToString().ToLowerInvariant());
            this.Metadata.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
