// Stand-in: a document library of a site, with its folders, as the document libraries web service
// (_vti_bin/K2SPDocumentLibraries.asmx) returns it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPDocumentLibrary
    {
        public string Title { get; set; }

        public K2SPFolder[] Folders { get; set; }
    }
}
