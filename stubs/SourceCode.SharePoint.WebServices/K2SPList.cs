// Stand-in: a list of a site, with its folders, as the lists web service (_vti_bin/K2SPLists.asmx)
// returns it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPList
    {
        public string Title { get; set; }

        public K2SPListTemplateType BaseTemplate { get; set; }

        public K2SPFolder[] Folders { get; set; }
    }
}
