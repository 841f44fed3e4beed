/*
 * Keeps a MetaDataDefinition's service element definitions and converts them to and from XML. The
 * XML form is a "service" element with one child per item. Reading hands the wrapper and item
 * names to XMLHelper.ReadCollectionXml, and writing asks each item to write itself inside the
 * wrapper.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

using SourceCode.SmartObjects.ServiceBrokerStore;

public class ServiceElementDefinitionCollection : CollectionBaseXmlTextSerializable<ServiceElementDefinition, MetaDataDefinition>, IEnumerable<IServiceElementDefinition>
{
    internal ServiceElementDefinitionCollection(MetaDataDefinition metadDataDefinition) : base(metadDataDefinition)
    {
    }

    public override void ReadXml(XmlTextReader reader)
    {
        XMLHelper.ReadCollectionXml("service", "key", reader, this, GetItemType());
    }

    public override void WriteXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("service");

        foreach (ServiceElementDefinition pGC in this)
        {
            pGC.WriteXml(writer);
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Implemented explicitly, so a foreach over this collection still uses Collection&lt;T&gt;'s
    /// enumerator. Only callers that hold the IEnumerable&lt;IServiceElementDefinition&gt; view get
    /// the items as interfaces.
    /// </summary>
    IEnumerator<IServiceElementDefinition> IEnumerable<IServiceElementDefinition>.GetEnumerator()
    {
        foreach (ServiceElementDefinition item in Items)
        {
            yield return item;
        }
    }
}
