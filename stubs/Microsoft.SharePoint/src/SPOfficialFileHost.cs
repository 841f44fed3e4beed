// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A records center a web application sends files to: its submission service's URL.
    /// </summary>
    public class SPOfficialFileHost
    {
        public Uri OfficialFileUrl { get; set; }
    }
}
