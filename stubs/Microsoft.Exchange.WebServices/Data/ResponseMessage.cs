// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A reply or forward of an item, created on the service as a draft by Save.</summary>
    public class ResponseMessage
    {
        private readonly Item _referenceItem;
        private readonly string _kind;

        internal ResponseMessage(Item referenceItem, string kind)
        {
            _referenceItem = referenceItem;
            _kind = kind;
            ToRecipients = new EmailAddressCollection();
        }

        public MessageBody BodyPrefix { get; set; }
        public EmailAddressCollection ToRecipients { get; private set; }

        public EmailMessage Save()
        {
            const string T = ExchangeService.TypesNamespace;
            var response = _referenceItem.Service.Execute(writer =>
            {
                writer.WriteStartElement("CreateItem", ExchangeService.MessagesNamespace);
                writer.WriteAttributeString("MessageDisposition", "SaveOnly");
                writer.WriteStartElement("Items", ExchangeService.MessagesNamespace);
                writer.WriteStartElement(_kind, T);
                if (ToRecipients.Count > 0)
                    ServiceObject.WriteValue(writer, "ToRecipients", ToRecipients);
                writer.WriteStartElement("ReferenceItemId", T);
                _referenceItem.Id.WriteAttributes(writer);
                writer.WriteEndElement();
                if (BodyPrefix != null)
                    ServiceObject.WriteValue(writer, "NewBodyContent", BodyPrefix);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            var message = new EmailMessage(_referenceItem.Service);
            message.TakeId(response);
            return message;
        }
    }
}
