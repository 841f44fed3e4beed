/*
 * Describes a lookup: the method to call, its type, the key property names and the display
 * property names. ReadXml fills these from a "lookup" element with an optional method child and an
 * optional key child. A display element is read only when a key element is present.
 */
using System.Collections.Generic;
using ServiceBroker = SourceCode.SmartObjects.ServiceBrokerStore;

namespace SourceCode.SmartObjects.Runtime
{
    public class LookupDefinition : ContainerXmlTextSerializable
    {
        /// <summary>
        /// Key property names in document order; a missing "name" attribute adds null.
        /// </summary>
        public List<string> LookupKeyProperties { get; } = new List<string>();

        public List<string> LookupDisplayProperties { get; } = new List<string>();

        internal LookupDefinition() { }


        /// <summary>
        /// Set only by ReadXml and null until a method element has been read.
        /// </summary>
        public string Method { get; private set; }

        public ServiceBroker.MethodType MethodType { get; private set; }

        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement("lookup"))
            {
                reader.ReadStartElement("lookup");
                if (reader.IsStartElement("method"))
                {
                    this.Method = reader.GetAttribute("name");
                    this.MethodType = SourceCode.SmartObjects.ServiceBrokerStore.Tools.EnumLookupCache<ServiceBroker.MethodType>.Parse(reader.GetAttribute("type"));
                    // Moves past the method element and anything inside it after its two
                    // attributes are read.
                    reader.Skip();
                }
                if (reader.IsStartElement("key"))
                {
                    reader.ReadStartElement("key");
                    // After ReadStartElement, IsEmptyElement tests the node that follows key, not
                    // the key element itself.
                    if (!reader.IsEmptyElement)
                    {
                        if (reader.IsStartElement("properties"))
                        {
                            reader.ReadStartElement("properties");
                            // Collects names until the first element that is not a property
                            // element.
                            while (reader.IsStartElement("property"))
                            {
                                this.LookupKeyProperties.Add(reader.GetAttribute("name"));
                                reader.Skip();
                            }
                            reader.ReadEndElement();
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }
                    reader.ReadEndElement();
                    // The display element is looked for only inside the key branch.
                    if (reader.IsStartElement("display"))
                    {
                        reader.ReadStartElement("display");
                        if (reader.IsStartElement("properties"))
                        {
                            // Recorded first because ReadStartElement moves straight past a
                            // self-closing element, which has no end tag to consume.
                            bool emptyDisplayProperties = reader.IsEmptyElement;
                            reader.ReadStartElement("properties");
                            while (reader.IsStartElement("property"))
                            {
                                this.LookupDisplayProperties.Add(reader.GetAttribute("name"));
                                reader.Skip();
                            }
                            if (!emptyDisplayProperties)
                            {
                                reader.ReadEndElement();
                            }
                        }
                        reader.ReadEndElement();
                    }
                }


                // Consumes the lookup end tag.
                reader.ReadEndElement();
            }
        }
    }
}
