/*
 * One suggested meeting time together with per-attendee conflict data.
 */
using System;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public class Suggestion
    {
        public DateTime MeetingTime;

        /// <summary>
        /// Entries are read from IndividualAttendeeConflictData elements into an array of the
        /// abstract base type.
        /// </summary>
        [XmlArrayItem("IndividualAttendeeConflictData", typeof(IndividualAttendeeConflictData), IsNullable = false)]
        public AttendeeConflictData[] AttendeeConflictDataArray;
    }
}
