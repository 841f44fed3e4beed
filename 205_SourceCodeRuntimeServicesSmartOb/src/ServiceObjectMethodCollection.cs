/*
 * Keeps a ServiceObject's methods and converts them to and from XML. The XML form is a "methods"
 * element with "method" children, read through XMLHelper.ReadCollectionXml and written item by
 * item.
 */
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

using SourceCode.SmartObjects.ServiceBrokerStore;

public class ServiceObjectMethodCollection : CollectionBaseXmlTextSerializable<ServiceObjectMethod, ServiceObject>
{
    internal ServiceObjectMethodCollection(ServiceObject serviceObject) : base(serviceObject)
    {
    }

    public override void ReadXml(XmlTextReader reader)
    {
        XMLHelper.ReadCollectionXml("methods", "method", reader, this, GetItemType());
    }

    public override void WriteXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("methods");

        foreach (ServiceObjectMethod method in this)
        {
            method.WriteXml(writer);
        }

        writer.WriteEndElement();
    }
}
