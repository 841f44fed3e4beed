// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    /// <summary>
    /// The members of a group or role, with the references to add or remove them.
    /// </summary>
    public class MembersCollectionRequestBuilder : CollectionRequestBuilder<DirectoryObject>
    {
        internal MembersCollectionRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public ReferencesRequestBuilder References
        {
            get { return new ReferencesRequestBuilder(Client, RequestUrl + "/$ref"); }
        }

        public MemberRequestBuilder this[string id]
        {
            get { return new MemberRequestBuilder(Client, RequestUrl + "/" + System.Uri.EscapeDataString(id)); }
        }
    }
}
