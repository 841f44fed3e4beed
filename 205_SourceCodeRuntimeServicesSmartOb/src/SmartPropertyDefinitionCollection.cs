/*
 * Keeps smart property definitions under any container and converts them to and from XML as a
 * "properties" element with "property" children. It also offers an explicit
 * IEnumerable<ISmartPropertyDefinition> view.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

public class SmartPropertyDefinitionCollection : CollectionBaseXmlTextSerializable<SmartPropertyDefinition, ContainerXmlTextSerializable>, IEnumerable<ISmartPropertyDefinition>
{
    public SmartPropertyDefinitionCollection(ContainerXmlTextSerializable container) : base(container)
    {
    }

    public override void ReadXml(XmlTextReader reader)
    {
        XMLHelper.ReadCollectionXml("properties", "property", reader, this, GetItemType());
    }

    public override void WriteXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("properties");

        foreach (SmartPropertyDefinition pGC in this)
        {
            pGC.WriteXml(writer);
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Explicit, so a plain foreach over the collection still yields SmartPropertyDefinition items.
    /// </summary>
    IEnumerator<ISmartPropertyDefinition> IEnumerable<ISmartPropertyDefinition>.GetEnumerator()
    {
        foreach (SmartPropertyDefinition item in Items)
        {
            yield return item;
        }
    }
}
