/*
 * Keeps the smart object definitions of a publish set. It reads them from any of three XML
 * wrappers but always writes the "smartobjectdefinitions" form. A separate publish writer emits
 * each object's publish XML and then all associations, with those of composite objects placed
 * last.
 */
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

internal class SmartObjectDefinitionCollection : CollectionBaseXmlTextSerializable<SmartObjectDefinition, SmartObjectDefinitionsPublish>
{
    public SmartObjectDefinitionCollection(SmartObjectDefinitionsPublish smartObjectPublish) : base(smartObjectPublish)
    {
    }

    public override void ReadXml(XmlTextReader reader)
    {
        // Each of the three reads acts only when the reader is on its wrapper element. Together
        // they accept whichever wrapper the input uses, and consecutive wrappers add to the same
        // collection. The first two expect "smartobjectroot" children, and the third expects
        // "smartobject".
        XMLHelper.ReadCollectionXml("smartobjectdefinitions", "smartobjectroot", reader, this, GetItemType());
        XMLHelper.ReadCollectionXml("smartobjectspublish", "smartobjectroot", reader, this, GetItemType());
        XMLHelper.ReadCollectionXml("smartobjects", "smartobject", reader, this, GetItemType());
    }

    public override void WriteXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("smartobjectdefinitions");

        foreach (SmartObjectDefinition pGC in this)
        {
            pGC.WriteXml(writer);
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes two sibling elements, "smartobjectspublish" and then "associationspublish", so the
    /// caller must already have an enclosing element open. For objects A (composite), B and C in
    /// that order, the association order is B, C, A.
    /// </summary>
    internal void WritePublishXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("smartobjectspublish");

        foreach (SmartObjectDefinition pGC in this)
        {
            // Uses the item's publish form here, not the WriteXml form used by WriteXml above.
            pGC.WritePublishXml(writer);
        }

        writer.WriteEndElement();

        // Composite definitions are collected so their associations are written after all others.
        List<SmartObjectDefinition> publishDependents = new();

        //Write association list
        writer.WriteStartElement("associationspublish");

        foreach (SmartObjectDefinition smartObject in this)
        {
            // Composite objects write their associations in the second pass below.
            if (smartObject.Types.Contains(SmartObjectDefinitionType.Composite))
                publishDependents.Add(smartObject);
            else
                smartObject.WriteAssociationsPublishXml(writer);
        }

        // Composite objects write their associations after the rest, inside the same
        // "associationspublish" element.
        foreach (SmartObjectDefinition smartObject in publishDependents)
        {
            smartObject.WriteAssociationsPublishXml(writer);
        }

        writer.WriteEndElement();
    }
}
