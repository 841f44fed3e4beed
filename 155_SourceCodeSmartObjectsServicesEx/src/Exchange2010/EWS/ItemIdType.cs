/*
 * Identifies an existing item by Id and ChangeKey; both are attributes and are left out when null.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public class ItemIdType
    {
        [XmlAttribute]
        public string Id;

        [XmlAttribute]
        public string ChangeKey;
    }
}
