// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The rights a permission level grants, as a mask.
    /// </summary>
    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0,
        ViewPages = 0x20000,
        ManageLists = 0x800
    }
}
