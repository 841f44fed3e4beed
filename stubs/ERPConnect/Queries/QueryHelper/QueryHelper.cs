// Stand-in for ERPConnect's query search: it looks the user groups and queries up on the SAP system, so it fails like
// the connection does.
using System.Collections.Generic;

namespace ERPConnect.Queries.QueryHelper
{
    public class QueryHelper
    {
        private readonly R3Connection _connection;

        public QueryHelper(R3Connection connection)
        {
            _connection = connection;
        }

        public List<SearchResultUserGroupsRow> SearchForUserGroups(WorkSpace workSpace, string userGroup)
        {
            throw _connection.NotReachable();
        }

        public List<SearchResultQueryRow> SearchForQueries(WorkSpace workSpace, string userGroup, string queryName, string description)
        {
            throw _connection.NotReachable();
        }
    }
}
