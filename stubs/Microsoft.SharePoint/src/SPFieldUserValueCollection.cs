// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The values of a multi-user field.
    /// </summary>
    public class SPFieldUserValueCollection : List<SPFieldUserValue>
    {
    }
}
