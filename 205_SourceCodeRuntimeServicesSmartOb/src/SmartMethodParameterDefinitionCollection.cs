/*
 * Keeps a smart method's parameters and converts them to and from XML. The XML form is a
 * "parameters" element with "parameter" children. Each child is read as a
 * SmartMethodParameterDefinition and written by the item itself.
 */
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

using SourceCode.SmartObjects.ServiceBrokerStore;

public class SmartMethodParameterDefinitionCollection : CollectionBaseXmlTextSerializable<SmartMethodParameterDefinition, SmartMethodDefinition>
{
    internal SmartMethodParameterDefinitionCollection(SmartMethodDefinition smartMethod) : base(smartMethod)
    {
    }

    public override void ReadXml(XmlTextReader reader)
    {
        XMLHelper.ReadCollectionXml("parameters", "parameter", reader, this, GetItemType());
    }

    public override void WriteXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("parameters");

        foreach (SmartMethodParameterDefinition pGC in this)
        {
            pGC.WriteXml(writer);
        }

        writer.WriteEndElement();
    }
}
