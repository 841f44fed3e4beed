// Stand-in: a template lists are made from, as the lists web service (_vti_bin/K2SPLists.asmx) lists it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPListTemplate
    {
        public string Name { get; set; }

        public string InternalName { get; set; }

        public string Description { get; set; }

        public K2SPListTemplateType Type { get; set; }

        public K2SPBaseType BaseType { get; set; }

        public bool IsCustomTemplate { get; set; }
    }
}
