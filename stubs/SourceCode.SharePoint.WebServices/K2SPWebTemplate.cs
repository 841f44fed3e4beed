// Stand-in: a template sites are made from, as the webs web service (_vti_bin/K2SPWebs.asmx) lists it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPWebTemplate
    {
        public string Name { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public bool IsCustomTemplate { get; set; }
    }
}
