/*
 * Keeps a Service's instances and converts them to and from XML as a "serviceinstances" element
 * with one "serviceinstance" child per item. XMLHelper.ReadCollectionXml does the reading, and
 * each instance writes its own element.
 */
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

using SourceCode.SmartObjects.ServiceBrokerStore;

public class ServiceInstanceCollection : CollectionBaseXmlTextSerializable<ServiceInstance, Service>
{
    internal ServiceInstanceCollection(Service service) : base(service)
    {
    }

    public override void ReadXml(XmlTextReader reader)
    {
        XMLHelper.ReadCollectionXml("serviceinstances", "serviceinstance", reader, this, GetItemType());
    }

    public override void WriteXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("serviceinstances");

        foreach (ServiceInstance pGC in this)
        {
            pGC.WriteXml(writer);
        }

        writer.WriteEndElement();
    }
}
