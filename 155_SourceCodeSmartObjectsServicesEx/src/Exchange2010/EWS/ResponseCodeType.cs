/*
 * The response codes this client knows; a reply with any other code makes deserialization throw.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Messages)]
    public enum ResponseCodeType
    {
        NoError,
        ErrorMailboxLogonFailed,
        ErrorMailboxStoreUnavailable
    }
}
