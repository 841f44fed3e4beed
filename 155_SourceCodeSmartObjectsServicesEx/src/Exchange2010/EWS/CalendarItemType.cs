/*
 * Describes a calendar item sent in a create request or read back from one: its times, free/busy
 * status, location, attendee lists and time zones. Value-type fields go out only when their paired
 * Specified flag is true.
 */
using System;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    /// <summary>
    /// A calendar item; its elements follow those of the item, in the schema's order.
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class CalendarItemType : ItemType
    {
        /// <summary>
        /// Start and End are written only when StartSpecified and EndSpecified are true; with a
        /// flag left false, the zero DateTime is not sent.
        /// </summary>
        public DateTime Start;

        [XmlIgnore]
        public bool StartSpecified;

        public DateTime End;

        [XmlIgnore]
        public bool EndSpecified;

        /// <summary>
        /// With IsAllDayEventSpecified left false, the element is omitted entirely rather than sent
        /// as false.
        /// </summary>
        public bool IsAllDayEvent;

        [XmlIgnore]
        public bool IsAllDayEventSpecified;

        public LegacyFreeBusyType LegacyFreeBusyStatus;

        [XmlIgnore]
        public bool LegacyFreeBusyStatusSpecified;

        public string Location;

        /// <summary>
        /// Each list serializes as a wrapper element with Attendee children; a null array leaves
        /// the wrapper out.
        /// </summary>
        [XmlArrayItem("Attendee", IsNullable = false)]
        public AttendeeType[] RequiredAttendees;

        [XmlArrayItem("Attendee", IsNullable = false)]
        public AttendeeType[] OptionalAttendees;

        [XmlArrayItem("Attendee", IsNullable = false)]
        public AttendeeType[] Resources;

        /// <summary>
        /// The time zones are references, so null leaves them out; each one carries only an Id
        /// attribute.
        /// </summary>
        public TimeZoneDefinitionType StartTimeZone;

        public TimeZoneDefinitionType EndTimeZone;
    }
}
