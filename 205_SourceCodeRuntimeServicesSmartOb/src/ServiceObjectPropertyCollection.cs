/*
 * Keeps a ServiceObject's properties and converts them to and from XML inside a "properties"
 * element. Each "property" element's "sotype" attribute chooses the item class. "XML", matched in
 * any case, produces an XmlServiceObjectProperty, and any other value or a missing attribute
 * produces a ServiceObjectProperty.
 */
using System;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

using SourceCode.SmartObjects.ServiceBrokerStore;

public class ServiceObjectPropertyCollection : CollectionBaseXmlTextSerializable<ServiceObjectProperty, ServiceObject>
{
    internal ServiceObjectPropertyCollection(ServiceObject serviceObject) : base(serviceObject)
    {
    }

    public override void ReadXml(XmlTextReader reader)
    {
        // If the reader is not on "properties", the method returns without moving the reader.
        if (reader.IsStartElement("properties"))
        {
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement("properties");

                // Each property's ReadXml must move the reader past its element, or this loop
                // would not end.
                while (reader.IsStartElement("property"))
                {
                    // When no "sotype" attribute is present the type stays Text. For example, a
                    // property element with sotype="Number" is read as a plain
                    // ServiceObjectProperty.
                    PropertyDefinitionType v = PropertyDefinitionType.Text;
                    if (reader.GetAttribute("sotype") != null)
                    {
                        v = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("sotype"), true);
                    }

                    if (v == PropertyDefinitionType.XML)
                    {
                        XmlServiceObjectProperty propertyDefinition = new();
                        // Add runs before ReadXml, so the item's Container is already set to this
                        // collection's parent while it reads.
                        Add(propertyDefinition);
                        propertyDefinition.ReadXml(reader);
                    }
                    else
                    {
                        ServiceObjectProperty propertyDefinition = new();
                        Add(propertyDefinition);
                        propertyDefinition.ReadXml(reader);
                    }
                }

                // Consumes the "</properties>" end tag. The reader must be on that tag after the
                // last property, or ReadEndElement throws.
                reader.ReadEndElement();
            }
            else
            {
                // An empty "<properties/>" element is passed over and nothing is added.
                reader.Skip();
            }
        }
    }

    public override void WriteXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("properties");

        foreach (ServiceObjectProperty property in this)
        {
            property.WriteXml(writer);
        }

        writer.WriteEndElement();
    }
}
