/*
 * One transition rule: a bias, a time string, a day order, a month and a weekday name; the numeric
 * fields are always written.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public class SerializableTimeZoneTime
    {
        public int Bias;

        public string Time;

        public short DayOrder;

        public short Month;

        public string DayOfWeek;
    }
}
