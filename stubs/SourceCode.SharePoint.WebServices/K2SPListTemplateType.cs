// Stand-in: the template a SharePoint list is made from, as the lists web service names it.
namespace SourceCode.SharePoint.WebServices
{
    public enum K2SPListTemplateType
    {
        GenericList,
        DocumentLibrary,
        Unknown,
        Unspecified,
        Discussion,
        FormLibrary,
        Pages,
        ExternalCatalog,
        ListTemplateCatalog,
        WebTemplateCatalog
    }
}
