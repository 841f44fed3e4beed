// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A field that looks its values up in another list, named by the list's id.
    /// </summary>
    public class SPFieldLookup : SPField
    {
        public SPFieldLookup(string title, string lookupList)
            : base(title, SPFieldType.Lookup, false)
        {
            LookupList = lookupList;
        }

        public string LookupList { get; set; }

        /// <summary>
        /// The internal name of the field shown from the looked-up item.
        /// </summary>
        public string LookupField { get; set; }
    }
}
