// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class EmailAddress
    {
        public EmailAddress()
        {
        }

        public EmailAddress(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public EmailAddress(string name, string smtpAddress)
        {
            Name = name;
            Address = smtpAddress;
        }

        public string Name { get; set; }
        public string Address { get; set; }

        /// <summary>The contact or group the address stands for, when it is one.</summary>
        public ItemId Id { get; set; }

        public static implicit operator EmailAddress(string smtpAddress)
        {
            return new EmailAddress(smtpAddress);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? Address ?? string.Empty : Name + " <" + Address + ">";
        }

        internal void WriteMailbox(XmlWriter writer)
        {
            writer.WriteStartElement("Mailbox", ExchangeService.TypesNamespace);
            if (!string.IsNullOrEmpty(Name))
                writer.WriteElementString("Name", ExchangeService.TypesNamespace, Name);
            writer.WriteElementString("EmailAddress", ExchangeService.TypesNamespace, Address);
            writer.WriteEndElement();
        }

        internal static EmailAddress ReadMailbox(XElement mailbox)
        {
            // Reads only Name and EmailAddress, so Id stays null; the library also reads
            // RoutingType, MailboxType and ItemId.
            return new EmailAddress((string)mailbox.Element(XName.Get("Name", ExchangeService.TypesNamespace)), (string)mailbox.Element(XName.Get("EmailAddress", ExchangeService.TypesNamespace)));
        }
    }
}
