/*
 * A time zone given as a base bias plus standard and daylight transition rules; Bias is always
 * written.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public class SerializableTimeZone
    {
        public int Bias;

        public SerializableTimeZoneTime StandardTime;

        public SerializableTimeZoneTime DaylightTime;
    }
}
