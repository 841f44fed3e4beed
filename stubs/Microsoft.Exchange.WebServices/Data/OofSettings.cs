// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A mailbox's out-of-office settings, as the OofSettings element holds them.</summary>
    public class OofSettings
    {
        public OofState State { get; set; }
        public OofExternalAudience ExternalAudience { get; set; }
        public TimeWindow Duration { get; set; }
        public OofReply InternalReply { get; set; }
        public OofReply ExternalReply { get; set; }
        public OofExternalAudience AllowExternalOof { get; set; }

        internal void WriteTo(XmlWriter writer)
        {
            const string T = ExchangeService.TypesNamespace;
            writer.WriteStartElement("UserOofSettings", T);
            writer.WriteElementString("OofState", T, State.ToString());
            writer.WriteElementString("ExternalAudience", T, ExternalAudience.ToString());
            // This stub writes Duration whenever it is set, whatever the State; the managed API
            // writes it only when State is Scheduled.
            if (Duration != null)
                Duration.WriteTo(writer, "Duration");
            WriteReply(writer, "InternalReply", InternalReply);
            WriteReply(writer, "ExternalReply", ExternalReply);
            writer.WriteEndElement();
        }

        private static void WriteReply(XmlWriter writer, string name, OofReply reply)
        {
            if (reply == null)
                return;
            writer.WriteStartElement(name, ExchangeService.TypesNamespace);
            writer.WriteElementString("Message", ExchangeService.TypesNamespace, reply.Message ?? string.Empty);
            writer.WriteEndElement();
        }

        internal static OofSettings Read(XElement element)
        {
            if (element == null)
                throw new ServiceLocalException("The service returned no out-of-office settings.");
            XNamespace t = ExchangeService.TypesNamespace;
            Func<string, string> reply = name => (string)element.Element(t + name)?.Element(t + "Message");
            var settings = new OofSettings
            {
                State = (OofState)Enum.Parse(typeof(OofState), (string)element.Element(t + "OofState") ?? "Disabled", true),
                ExternalAudience = (OofExternalAudience)Enum.Parse(typeof(OofExternalAudience), (string)element.Element(t + "ExternalAudience") ?? "None", true),
                Duration = TimeWindow.Read(element.Element(t + "Duration")),
                InternalReply = new OofReply(reply("InternalReply")),
                ExternalReply = new OofReply(reply("ExternalReply"))
            };
            var allow = (string)element.Parent?.Element(XName.Get("AllowExternalOof", ExchangeService.MessagesNamespace));
            OofExternalAudience audience;
            if (allow != null && Enum.TryParse(allow, true, out audience))
                settings.AllowExternalOof = audience;
            return settings;
        }
    }
}
