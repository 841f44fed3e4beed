// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint
{
    public class SPException : Exception
    {
        public SPException(string message)
            : base(message)
        {
        }
    }
}
