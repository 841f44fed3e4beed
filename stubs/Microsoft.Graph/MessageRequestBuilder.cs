// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class MessageRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal MessageRequestBuilder(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        /// <summary>
        /// The send action of a draft.
        /// </summary>
        public EntityRequest<Message> Request()
        {
            return new EntityRequest<Message>(_client, _url);
        }

        public MessageAttachmentsCollectionRequestBuilder Attachments
        {
            get { return new MessageAttachmentsCollectionRequestBuilder(_client, _url + "/attachments"); }
        }

        public ActionRequestBuilder<Message> CreateReply(string comment = null)
        {
            return new ActionRequestBuilder<Message>(_client, _url + "/createReply", Comment(comment));
        }

        public ActionRequestBuilder<Message> CreateReplyAll(string comment = null)
        {
            return new ActionRequestBuilder<Message>(_client, _url + "/createReplyAll", Comment(comment));
        }

        public ActionRequestBuilder<Message> CreateForward(System.Collections.Generic.IEnumerable<Recipient> toRecipients, string comment = null)
        {
            var parameters = Comment(comment);
            // A null toRecipients throws here, unlike the library's CreateForward, which accepts
            // null recipients.
            parameters.Add("toRecipients", Newtonsoft.Json.Linq.JArray.FromObject(System.Linq.Enumerable.Select(toRecipients, GraphServiceClient.ToJson)));
            return new ActionRequestBuilder<Message>(_client, _url + "/createForward", parameters);
        }

        public ActionRequestBuilder<Message> Move(string destinationId)
        {
            return new ActionRequestBuilder<Message>(_client, _url + "/move", new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty("destinationId", destinationId)));
        }

        private static Newtonsoft.Json.Linq.JObject Comment(string comment)
        {
            var parameters = new Newtonsoft.Json.Linq.JObject();
            if (comment != null)
                parameters.Add("comment", comment);
            return parameters;
        }

        public ActionRequestBuilder Send()
        {
            return new ActionRequestBuilder(_client, _url + "/send", null);
        }
    }
}
