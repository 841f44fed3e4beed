// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    [Flags]
    public enum MoveOperations
    {
        None = 0,
        Overwrite = 1,
        AllowBrokenThickets = 8,
        BypassApprovePermission = 64
    }
}
