// Stand-in for a user group found by ERPConnect's query search.
namespace ERPConnect.Queries.QueryHelper
{
    public class SearchResultUserGroupsRow
    {
        public string UserGroup { get; set; }
    }
}
