// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class Group : DirectoryObject
    {
        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string Mail { get; set; }

        public string MailNickname { get; set; }

        public bool? MailEnabled { get; set; }

        public bool? SecurityEnabled { get; set; }
    }
}
