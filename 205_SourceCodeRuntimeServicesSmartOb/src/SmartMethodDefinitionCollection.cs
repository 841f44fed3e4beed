/*
 * Keeps a SmartObjectDefinition's methods and converts them to and from XML. The XML form is a
 * "methods" element with "method" children, read through XMLHelper.ReadCollectionXml and written
 * by each method.
 */
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

public class SmartMethodDefinitionCollection : CollectionBaseXmlTextSerializable<SmartMethodDefinition, SmartObjectDefinition>
{
    public SmartMethodDefinitionCollection(SmartObjectDefinition smartObject) : base(smartObject)
    {
    }

    public override void ReadXml(XmlTextReader reader)
    {
        XMLHelper.ReadCollectionXml("methods", "method", reader, this, GetItemType());
    }

    public override void WriteXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("methods");

        foreach (SmartMethodDefinition pGC in this)
        {
            pGC.WriteXml(writer);
        }

        writer.WriteEndElement();
    }
}
