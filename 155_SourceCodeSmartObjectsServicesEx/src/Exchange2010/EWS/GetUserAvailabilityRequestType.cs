/*
 * The availability request body, a messages-namespace element whose children are placed in the
 * types namespace by their XmlElement attributes.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Messages)]
    public class GetUserAvailabilityRequestType : BaseRequestType
    {
        [XmlElement(Namespace = Namespaces.Types)]
        public SerializableTimeZone TimeZone;

        /// <summary>
        /// Serialized as a MailboxDataArray wrapper with one MailboxData child per entry; a null
        /// array leaves it out.
        /// </summary>
        [XmlArrayItem(Namespace = Namespaces.Types, IsNullable = false)]
        public MailboxData[] MailboxDataArray;

        [XmlElement(Namespace = Namespaces.Types)]
        public FreeBusyViewOptionsType FreeBusyViewOptions;

        /// <summary>
        /// Either view-options object may be null, which leaves that element out.
        /// </summary>
        [XmlElement(Namespace = Namespaces.Types)]
        public SuggestionsViewOptionsType SuggestionsViewOptions;
    }
}
