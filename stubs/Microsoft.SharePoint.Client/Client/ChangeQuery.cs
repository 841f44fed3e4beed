// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>Which changes a change log query asks for, from which token on.</summary>
    public class ChangeQuery : ClientValue
    {
        public ChangeQuery()
        {
        }

        public ChangeQuery(bool allChangeObjectTypes, bool allChangeTypes)
        {
            // SharePoint's constructor sets every object-kind flag (Item, List, Web, File and
            // more), but this stub sets only User and Group.
            User = Group = allChangeObjectTypes;
            Add = Update = DeleteObject = Rename = Restore = SystemUpdate = GroupMembershipAdd = GroupMembershipDelete = allChangeTypes;
        }

        public ChangeToken ChangeTokenStart { get; set; }
        public ChangeToken ChangeTokenEnd { get; set; }
        public bool User { get; set; }
        public bool Group { get; set; }
        public bool Add { get; set; }
        public bool Update { get; set; }
        public bool DeleteObject { get; set; }
        public bool Rename { get; set; }
        public bool Restore { get; set; }
        public bool SystemUpdate { get; set; }
        public bool GroupMembershipAdd { get; set; }
        public bool GroupMembershipDelete { get; set; }
    }
}
