// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service)
            : base(service)
        {
        }

        internal override string XmlElementName
        {
            get { return "Message"; }
        }

        internal override Type Schema
        {
            get { return typeof(EmailMessageSchema); }
        }

        public EmailAddress From
        {
            get { return Get<EmailAddress>(EmailMessageSchema.From); }
            set { Set(EmailMessageSchema.From, value); }
        }

        public EmailAddressCollection ToRecipients
        {
            get { return Get<EmailAddressCollection>(EmailMessageSchema.ToRecipients); }
        }

        public EmailAddressCollection CcRecipients
        {
            get { return Get<EmailAddressCollection>(EmailMessageSchema.CcRecipients); }
        }

        public EmailAddressCollection BccRecipients
        {
            get { return Get<EmailAddressCollection>(EmailMessageSchema.BccRecipients); }
        }

        public EmailAddressCollection ReplyTo
        {
            get { return Get<EmailAddressCollection>(EmailMessageSchema.ReplyTo); }
        }

        public bool IsRead
        {
            // A null value here reads as false; the library throws ServiceObjectPropertyException
            // when IsRead was not loaded.
            get { return Get<bool?>(EmailMessageSchema.IsRead) ?? false; }
            set { Set(EmailMessageSchema.IsRead, value); }
        }

        public static new EmailMessage Bind(ExchangeService service, ItemId id)
        {
            return Bind<EmailMessage>(service, id, null);
        }

        public static new EmailMessage Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            return Bind<EmailMessage>(service, id, propertySet);
        }

        /// <summary>Sends a new message without keeping a copy, or sends the saved draft.</summary>
        public void Send()
        {
            if (Id == null)
                Create(null, "SendOnly", null);
            else
                SendSaved(null);
        }

        /// <summary>
        /// A null folder passes unchecked here, where the library throws ArgumentNullException.
        /// </summary>
        public void SendAndSaveCopy(FolderId destinationFolderId)
        {
            if (Id == null)
                Create(destinationFolderId, "SendAndSaveCopy", null);
            else
                SendSaved(destinationFolderId);
        }

        private void SendSaved(FolderId destinationFolderId)
        {
            if (IsDirty)
                Update(ConflictResolutionMode.AutoResolve);
            Service.Execute(writer =>
            {
                writer.WriteStartElement("SendItem", M);
                writer.WriteAttributeString("SaveItemToFolder", destinationFolderId == null ? "false" : "true");
                writer.WriteStartElement("ItemIds", M);
                Id.WriteTo(writer);
                writer.WriteEndElement();
                if (destinationFolderId != null)
                {
                    writer.WriteStartElement("SavedItemFolderId", M);
                    destinationFolderId.WriteTo(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            });
        }

        public ResponseMessage CreateReply(bool replyAll)
        {
            return new ResponseMessage(this, replyAll ? "ReplyAllToItem" : "ReplyToItem");
        }

        public ResponseMessage CreateForward()
        {
            return new ResponseMessage(this, "ForwardItem");
        }
    }
}
