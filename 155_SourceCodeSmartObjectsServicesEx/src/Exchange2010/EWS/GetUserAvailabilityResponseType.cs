/*
 * The availability reply: one free/busy response per entry in the array, plus a suggestions
 * response.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Messages)]
    public class GetUserAvailabilityResponseType
    {
        /// <summary>
        /// Read from the FreeBusyResponse children of the FreeBusyResponseArray wrapper.
        /// </summary>
        [XmlArrayItem("FreeBusyResponse", IsNullable = false)]
        public FreeBusyResponseType[] FreeBusyResponseArray;

        public SuggestionsResponseType SuggestionsResponse;
    }
}
