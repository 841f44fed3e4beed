/*
 * Abstract base for an attendee's conflict data; XmlInclude registers
 * IndividualAttendeeConflictData as its known subtype.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlInclude(typeof(IndividualAttendeeConflictData))]
    [XmlType(Namespace = Namespaces.Types)]
    public abstract class AttendeeConflictData
    {
    }
}
