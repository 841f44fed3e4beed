// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections.Specialized;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A view of a list: the fields it shows, by internal name.
    /// </summary>
    public class SPView
    {
        internal SPView(SPList list)
        {
            ViewFields = new StringCollection();
            foreach (SPField field in list.Fields)
                ViewFields.Add(field.InternalName);
        }

        public StringCollection ViewFields { get; private set; }
    }
}
