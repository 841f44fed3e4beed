// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// A mail message: Save stores it as a draft, Send sends it (the saved draft when it has one).
    /// </summary>
    public class EmailMessage
    {
        private const string T = ExchangeService.TypesNamespace;
        private const string M = ExchangeService.MessagesNamespace;

        public EmailMessage(ExchangeService service)
        {
            Service = service;
            ToRecipients = new EmailAddressCollection();
            CcRecipients = new EmailAddressCollection();
            BccRecipients = new EmailAddressCollection();
            ReplyTo = new EmailAddressCollection();
            Attachments = new AttachmentCollection();
        }

        private Importance? _importance;

        public ExchangeService Service { get; private set; }
        public ItemId Id { get; private set; }
        public EmailAddress From { get; set; }
        public string Subject { get; set; }
        public MessageBody Body { get; set; }
        public EmailAddressCollection ToRecipients { get; private set; }
        public EmailAddressCollection CcRecipients { get; private set; }
        public EmailAddressCollection BccRecipients { get; private set; }
        public EmailAddressCollection ReplyTo { get; private set; }
        public AttachmentCollection Attachments { get; private set; }

        /// <summary>Sent only once it is set; the service takes Normal otherwise.</summary>
        public Importance Importance
        {
            get { return _importance ?? Importance.Normal; }
            set { _importance = value; }
        }

        public static EmailMessage Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            var response = service.Execute(writer =>
            {
                writer.WriteStartElement("GetItem", M);
                writer.WriteStartElement("ItemShape", M);
                writer.WriteElementString("BaseShape", T, propertySet.BasePropertySet == BasePropertySet.IdOnly ? "IdOnly" : "Default");
                writer.WriteEndElement();
                writer.WriteStartElement("ItemIds", M);
                WriteItemId(writer, id);
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            return new EmailMessage(service) { Id = ReadItemId(response) ?? id };
        }

        public void Save(WellKnownFolderName parentFolderName)
        {
            var response = Service.Execute(writer => WriteCreateItem(writer, "SaveOnly", parentFolderName == WellKnownFolderName.Drafts ? "drafts" : "sentitems"));
            Id = ReadItemId(response);
        }

        public void Send()
        {
            if (Id == null)
            {
                Service.Execute(writer => WriteCreateItem(writer, "SendOnly", null));
                return;
            }
            Service.Execute(writer =>
            {
                writer.WriteStartElement("SendItem", M);
                writer.WriteAttributeString("SaveItemToFolder", "false");
                writer.WriteStartElement("ItemIds", M);
                WriteItemId(writer, Id);
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
        }

        private void WriteCreateItem(XmlWriter writer, string disposition, string folder)
        {
            writer.WriteStartElement("CreateItem", M);
            writer.WriteAttributeString("MessageDisposition", disposition);
            if (folder != null)
            {
                writer.WriteStartElement("SavedItemFolderId", M);
                writer.WriteStartElement("DistinguishedFolderId", T);
                writer.WriteAttributeString("Id", folder);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteStartElement("Items", M);
            writer.WriteStartElement("Message", T);
            writer.WriteElementString("Subject", T, Subject ?? string.Empty);
            if (Body != null)
            {
                writer.WriteStartElement("Body", T);
                writer.WriteAttributeString("BodyType", Body.BodyType.ToString());
                writer.WriteString(Body.Text ?? string.Empty);
                writer.WriteEndElement();
            }
            if (Attachments.Count > 0)
            {
                writer.WriteStartElement("Attachments", T);
                foreach (var attachment in Attachments)
                {
                    writer.WriteStartElement("FileAttachment", T);
                    writer.WriteElementString("Name", T, attachment.Name);
                    writer.WriteElementString("Content", T, Convert.ToBase64String(attachment.Content));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            if (_importance.HasValue)
                writer.WriteElementString("Importance", T, _importance.Value.ToString());
            WriteAddresses(writer, "ToRecipients", ToRecipients);
            WriteAddresses(writer, "CcRecipients", CcRecipients);
            WriteAddresses(writer, "BccRecipients", BccRecipients);
            if (From != null)
                WriteAddresses(writer, "From", new[] { From });
            WriteAddresses(writer, "ReplyTo", ReplyTo);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private static void WriteAddresses(XmlWriter writer, string name, System.Collections.Generic.ICollection<EmailAddress> addresses)
        {
            if (addresses.Count == 0)
                return;
            writer.WriteStartElement(name, T);
            foreach (var address in addresses)
            {
                writer.WriteStartElement("Mailbox", T);
                if (!string.IsNullOrEmpty(address.Name))
                    writer.WriteElementString("Name", T, address.Name);
                writer.WriteElementString("EmailAddress", T, address.Address);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static void WriteItemId(XmlWriter writer, ItemId id)
        {
            writer.WriteStartElement("ItemId", T);
            writer.WriteAttributeString("Id", id.UniqueId);
            if (id.ChangeKey != null)
                writer.WriteAttributeString("ChangeKey", id.ChangeKey);
            writer.WriteEndElement();
        }

        private static ItemId ReadItemId(XElement response)
        {
            var element = response.Descendants(XName.Get("ItemId", T)).FirstOrDefault();
            return element == null ? null : new ItemId((string)element.Attribute("Id"), (string)element.Attribute("ChangeKey"));
        }
    }
}
