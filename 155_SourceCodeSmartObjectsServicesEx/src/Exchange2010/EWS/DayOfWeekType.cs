/*
 * Day names followed by the group values Day, Weekday and WeekendDay, written to XML by member
 * name.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public enum DayOfWeekType
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Day,
        Weekday,
        WeekendDay
    }
}
