// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class OutlookUserRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal OutlookUserRequestBuilder(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        public CollectionRequestBuilder<OutlookCategory> MasterCategories
        {
            get { return new CollectionRequestBuilder<OutlookCategory>(_client, _url + "/masterCategories"); }
        }
    }
}
