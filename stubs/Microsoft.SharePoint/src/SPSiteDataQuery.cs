// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A query over the lists of the webs of a site collection: the lists, webs, Where clause and
    /// the fields to return.
    /// </summary>
    public class SPSiteDataQuery
    {
        public string Lists { get; set; }

        public string Webs { get; set; }

        public string Query { get; set; }

        public string ViewFields { get; set; }

        public uint RowLimit { get; set; }
    }
}
