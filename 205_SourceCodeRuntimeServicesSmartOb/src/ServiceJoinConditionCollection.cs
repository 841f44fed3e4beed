/*
 * Keeps a ServiceJoin's conditions and converts them to and from XML. The XML form is a
 * "conditions" element with "condition" children. XMLHelper.ReadCollectionXml does the reading,
 * and each condition writes its own element.
 */
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

using SourceCode.SmartObjects.ServiceBrokerStore;

public class ServiceJoinConditionCollection : CollectionBaseXmlTextSerializable<ServiceJoinCondition, ServiceJoin>
{
    internal ServiceJoinConditionCollection(ServiceJoin serviceJoin) : base(serviceJoin)
    {
    }

    public override void ReadXml(XmlTextReader reader)
    {
        XMLHelper.ReadCollectionXml("conditions", "condition", reader, this, GetItemType());
    }

    public override void WriteXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("conditions");

        foreach (ServiceJoinCondition condition in this)
        {
            condition.WriteXml(writer);
        }

        writer.WriteEndElement();
    }
}
