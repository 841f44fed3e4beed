/*
 * Keeps a ServiceInstance's service objects and converts them to and from XML as an "objects"
 * element with "object" children. It also enumerates the items as IServiceObject.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

public class ServiceObjectCollection : CollectionBaseXmlTextSerializable<ServiceObject, ServiceInstance>, IEnumerable<IServiceObject>
{
    internal ServiceObjectCollection(ServiceInstance parentObject) : base(parentObject)
    {
    }

    public override void ReadXml(XmlTextReader reader)
    {
        XMLHelper.ReadCollectionXml("objects", "object", reader, this, GetItemType());
    }

    public override void WriteXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("objects");

        foreach (ServiceObject soc in this)
        {
            soc.WriteXml(writer);
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// This public method hides Collection&lt;T&gt;.GetEnumerator. A foreach over a
    /// ServiceObjectCollection variable therefore yields IServiceObject, which is why WriteXml
    /// casts each item back to ServiceObject.
    /// </summary>
    public IEnumerator<IServiceObject> GetEnumerator()
    {
        foreach (ServiceObject item in Items)
        {
            yield return item;
        }
    }
}
