// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public enum ChangeType
    {
        NoChange = 0,
        Add = 1,
        Update = 2,
        DeleteObject = 3,
        Rename = 4,
        MoveAway = 5,
        MoveInto = 6,
        Restore = 7,
        RoleAdd = 8,
        RoleDelete = 9,
        RoleUpdate = 10,
        AssignmentAdd = 11,
        AssignmentDelete = 12,
        MemberAdd = 13,
        MemberDelete = 14,
        /// <summary>
        /// Unlike SharePoint, this stub ends here, without Navigation and later values.
        /// </summary>
        SystemUpdate = 15,
    }
}
