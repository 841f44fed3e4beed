// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class GetMemberGroupsRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;
        private readonly bool _securityEnabledOnly;

        internal GetMemberGroupsRequestBuilder(GraphServiceClient client, string url, bool securityEnabledOnly)
        {
            _client = client;
            _url = url;
            _securityEnabledOnly = securityEnabledOnly;
        }

        public GetMemberGroupsRequest Request()
        {
            return new GetMemberGroupsRequest(_client, _url, _securityEnabledOnly);
        }
    }
}
