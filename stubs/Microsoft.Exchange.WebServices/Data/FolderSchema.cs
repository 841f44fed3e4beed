// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The properties of the Folder element, in the order the service writes them.</summary>
    public class FolderSchema
    {
        /// <summary>
        /// The EWS Managed API schema also lists Permissions, EffectiveRights and further
        /// properties; this stub lacks them, so no property set can name them.
        /// </summary>
        public static readonly PropertyDefinition Id = new PropertyDefinition("FolderId", "folder:FolderId", typeof(FolderId), true);
        public static readonly PropertyDefinition ParentFolderId = new PropertyDefinition("ParentFolderId", "folder:ParentFolderId", typeof(FolderId), true);
        public static readonly PropertyDefinition FolderClass = new PropertyDefinition("FolderClass", "folder:FolderClass", typeof(string));
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName", "folder:DisplayName", typeof(string));
        public static readonly PropertyDefinition TotalCount = new PropertyDefinition("TotalCount", "folder:TotalCount", typeof(int), true);
        public static readonly PropertyDefinition ChildFolderCount = new PropertyDefinition("ChildFolderCount", "folder:ChildFolderCount", typeof(int), true);
        public static readonly PropertyDefinition UnreadCount = new PropertyDefinition("UnreadCount", "folder:UnreadCount", typeof(int), true);
        public static readonly PropertyDefinition WellKnownFolderName = new PropertyDefinition("DistinguishedFolderId", "folder:DistinguishedFolderId", typeof(WellKnownFolderName), true);
    }
}
