/*
 * Stamps each outgoing WCF request with a HostServer header whose value is the connection string
 * given at construction; replies pass through untouched.
 */
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;

namespace SourceCode.WebDesigner.Designer.Events
{
    internal class CustomHeaderInspector : IClientMessageInspector
    {
        private string hostServerConnectionString = string.Empty;

        public CustomHeaderInspector(string conString)
        {
            hostServerConnectionString = conString;
        }

        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
        }

        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, System.ServiceModel.IClientChannel channel)
        {
            // Receivers look up the header by this exact name and namespace pair; the string
            // becomes the serialized header body.
            MessageHeader header = MessageHeader.CreateHeader("HostServer", "http://hostserver.example", hostServerConnectionString);
            request.Headers.Add(header);
            // Null means no correlation state reaches AfterReceiveReply, which ignores it anyway.
            return null;
        }
    }
}
