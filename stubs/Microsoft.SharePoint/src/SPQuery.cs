// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A CAML query of list items: its Where clause.
    /// </summary>
    public class SPQuery
    {
        public string Query { get; set; }

        public string ViewFields { get; set; }

        public uint RowLimit { get; set; }

        /// <summary>
        /// The folder the query reads; the whole list when null.
        /// </summary>
        public SPFolder Folder { get; set; }
    }
}
