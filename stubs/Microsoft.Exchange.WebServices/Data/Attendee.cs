// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Attendee : EmailAddress
    {
        public Attendee(string smtpAddress)
            : base(smtpAddress)
        {
        }

        /// <summary>
        /// The library's Attendee also has LastResponseTime, which this stub neither offers nor
        /// reads.
        /// </summary>
        public MeetingResponseType? ResponseType { get; private set; }

        internal static Attendee Read(XElement element)
        {
            var mailbox = ReadMailbox(element.Element(XName.Get("Mailbox", ExchangeService.TypesNamespace)) ?? element);
            var response = (string)element.Element(XName.Get("ResponseType", ExchangeService.TypesNamespace));
            MeetingResponseType type;
            return new Attendee(mailbox.Address) { Name = mailbox.Name, ResponseType = Enum.TryParse(response, out type) ? type : (MeetingResponseType?)null };
        }
    }
}
