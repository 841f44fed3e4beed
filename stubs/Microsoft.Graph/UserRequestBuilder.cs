// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class UserRequestBuilder : EntityRequestBuilder<User>
    {
        internal UserRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public EntityRequestBuilder<DirectoryObject> Manager
        {
            get { return new EntityRequestBuilder<DirectoryObject>(Client, RequestUrl + "/manager"); }
        }

        /// <summary>
        /// The messages of the user's mailbox.
        /// </summary>
        public MessagesCollectionRequestBuilder Messages
        {
            get { return new MessagesCollectionRequestBuilder(Client, RequestUrl + "/messages"); }
        }

        /// <summary>
        /// The sendMail action: sends the message from the user's mailbox.
        /// </summary>
        public ActionRequestBuilder SendMail(Message message, bool? saveToSentItems = null)
        {
            var parameters = new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty("message", GraphServiceClient.ToJson(message)));
            if (saveToSentItems.HasValue)
                parameters.Add("saveToSentItems", saveToSentItems.Value);
            return new ActionRequestBuilder(Client, RequestUrl + "/sendMail", parameters);
        }

        /// <summary>
        /// The ids of the groups the user is in, directly or through other groups.
        /// </summary>
        public GetMemberGroupsRequestBuilder GetMemberGroups(bool securityEnabledOnly)
        {
            return new GetMemberGroupsRequestBuilder(Client, RequestUrl + "/getMemberGroups", securityEnabledOnly);
        }
    }
}
