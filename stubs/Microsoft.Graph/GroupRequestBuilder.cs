// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class GroupRequestBuilder : EntityRequestBuilder<Group>
    {
        internal GroupRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        /// <summary>
        /// The users and groups in the group.
        /// </summary>
        public MembersCollectionRequestBuilder Members
        {
            get { return new MembersCollectionRequestBuilder(Client, RequestUrl + "/members"); }
        }

        /// <summary>
        /// The groups the group is in.
        /// </summary>
        public CollectionRequestBuilder<DirectoryObject> MemberOf
        {
            get { return new CollectionRequestBuilder<DirectoryObject>(Client, RequestUrl + "/memberOf"); }
        }

        /// <summary>
        /// The ids of the groups the group is in, directly or through other groups.
        /// </summary>
        public GetMemberGroupsRequestBuilder GetMemberGroups(bool securityEnabledOnly)
        {
            return new GetMemberGroupsRequestBuilder(Client, RequestUrl + "/getMemberGroups", securityEnabledOnly);
        }
    }
}
