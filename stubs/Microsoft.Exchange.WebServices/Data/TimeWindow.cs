// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class TimeWindow
    {
        public TimeWindow()
        {
        }

        public TimeWindow(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        internal void WriteTo(XmlWriter writer, string name)
        {
            writer.WriteStartElement(name, ExchangeService.TypesNamespace);
            writer.WriteElementString("StartTime", ExchangeService.TypesNamespace, ServiceObject.ToText(StartTime));
            writer.WriteElementString("EndTime", ExchangeService.TypesNamespace, ServiceObject.ToText(EndTime));
            writer.WriteEndElement();
        }

        internal static TimeWindow Read(XElement element)
        {
            if (element == null)
                return null;
            XNamespace t = ExchangeService.TypesNamespace;
            return new TimeWindow(XmlConvert.ToDateTime((string)element.Element(t + "StartTime"), XmlDateTimeSerializationMode.RoundtripKind),
                XmlConvert.ToDateTime((string)element.Element(t + "EndTime"), XmlDateTimeSerializationMode.RoundtripKind));
        }
    }
}
