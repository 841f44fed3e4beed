// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public class OofReply
    {
        public OofReply()
        {
        }

        public OofReply(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public static implicit operator OofReply(string message)
        {
            return new OofReply(message);
        }

        public static implicit operator string(OofReply reply)
        {
            return reply == null ? null : reply.Message;
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
