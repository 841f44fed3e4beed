// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    public class EventRequestBuilder : EntityRequestBuilder<Event>
    {
        internal EventRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public ActionRequestBuilder Accept(string comment = null, bool? sendResponse = null)
        {
            return Respond("/accept", comment, sendResponse);
        }

        public ActionRequestBuilder TentativelyAccept(string comment = null, bool? sendResponse = null)
        {
            return Respond("/tentativelyAccept", comment, sendResponse);
        }

        public ActionRequestBuilder Decline(string comment = null, bool? sendResponse = null)
        {
            return Respond("/decline", comment, sendResponse);
        }

        public ActionRequestBuilder Cancel(string comment = null)
        {
            return Respond("/cancel", comment, null);
        }

        private ActionRequestBuilder Respond(string action, string comment, bool? sendResponse)
        {
            var parameters = new JObject();
            if (comment != null)
                parameters.Add("comment", comment);
            if (sendResponse.HasValue)
                parameters.Add("sendResponse", sendResponse.Value);
            return new ActionRequestBuilder(Client, RequestUrl + action, parameters);
        }
    }
}
