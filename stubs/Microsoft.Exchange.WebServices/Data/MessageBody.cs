// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public class MessageBody
    {
        /// <summary>
        /// The EWS Managed API also has a constructor taking only the text; this stub requires the
        /// body type.
        /// </summary>
        public MessageBody(BodyType bodyType, string text)
        {
            BodyType = bodyType;
            Text = text;
        }

        public BodyType BodyType { get; set; }
        public string Text { get; set; }

        public static implicit operator MessageBody(string text)
        {
            return new MessageBody(BodyType.HTML, text);
        }

        public static implicit operator string(MessageBody body)
        {
            return body == null ? null : body.Text;
        }

        public override string ToString()
        {
            return Text ?? string.Empty;
        }
    }
}
