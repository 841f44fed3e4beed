// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class MailFolder : Entity
    {
        public string DisplayName { get; set; }

        public string ParentFolderId { get; set; }

        public int? ChildFolderCount { get; set; }

        public int? TotalItemCount { get; set; }

        public int? UnreadItemCount { get; set; }
    }
}
