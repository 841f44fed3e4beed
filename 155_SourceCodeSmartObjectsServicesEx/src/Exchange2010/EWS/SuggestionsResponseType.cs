/*
 * The suggestions part of an availability reply: a status plus a per-day result array.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Messages)]
    public class SuggestionsResponseType
    {
        public ResponseMessageType ResponseMessage;

        /// <summary>
        /// The day results are SuggestionDayResult elements in the types namespace, inside the
        /// array wrapper.
        /// </summary>
        [XmlArrayItem(Namespace = Namespaces.Types, IsNullable = false)]
        public SuggestionDayResult[] SuggestionDayResultArray;
    }
}
