/*
 * Options for the free/busy part of an availability request: the time window, the merge interval
 * and the view type.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public class FreeBusyViewOptionsType
    {
        public Duration TimeWindow;

        /// <summary>
        /// The interval and the view go out only when their Specified flags are true, so an
        /// unflagged interval is not sent as 0.
        /// </summary>
        public int MergedFreeBusyIntervalInMinutes;

        [XmlIgnore]
        public bool MergedFreeBusyIntervalInMinutesSpecified;

        public FreeBusyViewType RequestedView;

        [XmlIgnore]
        public bool RequestedViewSpecified;
    }
}
