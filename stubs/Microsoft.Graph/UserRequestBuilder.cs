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
        /// The ids of the groups the user is in, directly or through other groups.
        /// </summary>
        public GetMemberGroupsRequestBuilder GetMemberGroups(bool securityEnabledOnly)
        {
            return new GetMemberGroupsRequestBuilder(Client, RequestUrl + "/getMemberGroups", securityEnabledOnly);
        }
    }
}
