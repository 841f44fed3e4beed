// Stand-in: a document template a library can be made with, as the lists web service
// (_vti_bin/K2SPLists.asmx) lists it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPDocTemplate
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public int Type { get; set; }

        public bool DefaultTemplate { get; set; }
    }
}
