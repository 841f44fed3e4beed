// Stand-in: a document library of a site, with its folders, as the document libraries web service
// (_vti_bin/K2SPDocumentLibraries.asmx) returns it: a list of the document library base type.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPDocumentLibrary : K2SPList
    {
    }
}
