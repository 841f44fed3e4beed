// Stand-in for a query found by ERPConnect's query search.
namespace ERPConnect.Queries.QueryHelper
{
    public class SearchResultQueryRow
    {
        public string QueryName { get; set; }
        public string DescriptionText { get; set; }
    }
}
