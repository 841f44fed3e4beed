/*
 * Keeps the joins of a ServiceJoinDetails and converts them to and from XML. Reading accepts
 * "join" elements either inside a "joins" wrapper or directly at the reader's position. Writing
 * always emits the wrapper.
 */
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

public class ServiceJoinCollection : CollectionBaseXmlTextSerializable<ServiceJoin, ServiceJoinDetails>
{
    public ServiceJoinCollection(ServiceJoinDetails serviceJoinDetails) : base(serviceJoinDetails)
    {
    }

    public override void ReadXml(XmlTextReader reader)
    {
        XMLHelper.ReadCollectionXml("joins", "join", reader, this, GetItemType());

        // Reached when there is no "joins" wrapper. The loop reads consecutive "join" siblings
        // until a different node appears.
        if (reader.Name == "join")
        {
            while (reader.IsStartElement("join"))
            {
                ServiceJoin joinDefinition = new();
                // Adding before reading means InsertItem sets the join's Container before its
                // ReadXml runs.
                Add(joinDefinition);
                joinDefinition.ReadXml(reader);
            }
        }
    }

    public override void WriteXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("joins");

        foreach (ServiceJoin joinObj in this)
        {
            joinObj.WriteXml(writer);
        }

        writer.WriteEndElement();
    }
}
