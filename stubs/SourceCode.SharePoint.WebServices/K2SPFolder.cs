// Stand-in: a folder of a list or library, with its sub folders, as the lists and document
// libraries web services return it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPFolder
    {
        public string Name { get; set; }

        public K2SPFolder[] Folders { get; set; }

        public string Url { get; set; }

        public string ParentListTitle { get; set; }

        public int SubFolderCount { get; set; }
    }
}
