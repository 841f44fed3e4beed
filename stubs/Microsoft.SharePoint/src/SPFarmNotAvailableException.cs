// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Thrown where an object would need a SharePoint farm, which this machine lacks.
    /// </summary>
    public class SPFarmNotAvailableException : InvalidOperationException
    {
        public SPFarmNotAvailableException(string what)
            : base(what + " is not available: this machine is not joined to a SharePoint farm.")
        {
        }
    }
}
