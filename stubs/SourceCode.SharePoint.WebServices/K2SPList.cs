// Stand-in: a list of a site, with its folders, as the lists web service (_vti_bin/K2SPLists.asmx)
// returns it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPList
    {
        public string Title { get; set; }

        public K2SPListTemplateType BaseTemplate { get; set; }

        public K2SPFolder[] Folders { get; set; }

        public System.Guid ID { get; set; }

        public string Description { get; set; }

        public K2SPBaseType BaseType { get; set; }

        public string RootFolderURL { get; set; }

        public string ParentWebUrl { get; set; }

        public int SubFolderCount { get; set; }

        public bool EnableFolderCreation { get; set; }

        public bool ContentTypesEnabled { get; set; }

        public bool HasContentTypes { get; set; }

        public K2SPContentType[] ContentTypes { get; set; }
    }
}
