/*
 * Holds ServiceObjectProperty items under any container. Reading does nothing, and writing emits
 * each property with no enclosing element, so the caller supplies the surrounding XML.
 */
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

public class ServiceObjectPropertyReferenceCollection : CollectionBaseXmlTextSerializable<ServiceObjectProperty, ContainerXmlTextSerializable>
{
    internal ServiceObjectPropertyReferenceCollection(ContainerXmlTextSerializable containerObject) : base(containerObject)
    {
    }

    public override void ReadXml(XmlTextReader reader)
    {
    }

    public override void WriteXml(XmlTextWriter writer)
    {
        // Adding a property here reassigns its Container to this collection's parent through
        // InsertItem.
        foreach (ServiceObjectProperty property in this)
        {
            property.WriteXml(writer);
        }
    }
}
