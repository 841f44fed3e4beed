/*
 * Describes how one item is mapped: a mapping type, a name taken from a property, parameter, value
 * or system child, and an optional XPath with its mapping direction. ReadXml reads the name child
 * first and then the optional xpath element.
 */
namespace SourceCode.SmartObjects.Runtime
{
    using ServiceBroker = SourceCode.SmartObjects.ServiceBrokerStore;

    public class Mapping : ContainerXmlTextSerializable 
    {
        private ServiceBroker.MappingType _mappingType;
        private ServiceBroker.XmlMappingType _xmlMappingType;
        /// <summary>
        /// Remains empty unless a non-empty xpath element is read.
        /// </summary>
        private string _xPath = string.Empty;

        internal Mapping() { }

        /// <summary>
        /// Gets mapping type.
        /// </summary>
        public ServiceBroker.MappingType MappingType
        {
            get { return this._mappingType; }
            internal set { this._mappingType = value; }
        }

        /// <summary>
        /// Specify a valid XPath expression to map the item to.
        /// </summary>
        public string XPath
        {
            get { return this._xPath; }
            set { this._xPath = value; }
        }

        /// <summary>
        /// Specify the mapping direction.
        /// </summary>
        public ServiceBroker.XmlMappingType XmlMappingType
        {
            get { return this._xmlMappingType; }
            set { this._xmlMappingType = value; }
        }

        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement("mapping"))
            {
                // A self-closing mapping is skipped, so not even its type is read.
                if (!reader.IsEmptyElement)
                {
                    // new 2010 design.
                    this.MappingType = (ServiceBroker.MappingType)System.Enum.Parse(typeof(ServiceBroker.MappingType), reader.GetAttribute("type"), true);
                    reader.ReadStartElement("mapping");
                    if (reader.IsStartElement("property"))
                    {
                        // Property and parameter children carry the name in an attribute, while
                        // value and system children carry it as text.
                        Name = reader.GetAttribute("name");
                        reader.Skip();
                    }
                    else if (reader.IsStartElement("parameter"))
                    {
                        Name = reader.GetAttribute("name");
                        reader.Skip();
                    }
                    else if (reader.IsStartElement("value"))
                    {
                        // ReadElementString returns the text and moves past the end tag. If the
                        // reader is then neither on the mapping end tag nor on an xpath element,
                        // one more node is skipped.
                        this.Name = reader.ReadElementString();
                        // handle old design.
                        if (reader.Name != "mapping" && reader.Name != "xpath")
                        {
                            reader.Skip();
                        }
                    }
                    else if (reader.IsStartElement("system"))
                    {
                        // The same rule applies as for value: the text becomes Name and one
                        // following node is skipped when it is neither mapping nor xpath.
                        this.Name = reader.ReadElementString();
                        // handle old design.
                        if (reader.Name != "mapping" && reader.Name != "xpath")
                        {
                            reader.Skip();
                        }
                    }

                    // Optional; a self-closing xpath is skipped and leaves XPath empty.
                    if (reader.IsStartElement("xpath"))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            string attribute = reader.GetAttribute("xmlmappingtype");
                            if (!string.IsNullOrEmpty(attribute))
                            {
                                // Set only when the attribute is non-empty, so XmlMappingType
                                // otherwise keeps its default enum value.
                                this.XmlMappingType = (ServiceBroker.XmlMappingType)System.Enum.Parse(typeof(ServiceBroker.XmlMappingType), attribute, true);
                            }
                            reader.ReadStartElement("xpath");
                            this.XPath = reader.ReadContentAsString();
                            reader.ReadEndElement();
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                    // Consumes the mapping end tag.
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }
    }
}
