/*
 * Refers to a folder by a well-known name, optionally in another mailbox; Id is always written as
 * an attribute and can only be calendar.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        public EmailAddressType Mailbox;

        [XmlAttribute]
        public DistinguishedFolderIdNameType Id;
    }
}
