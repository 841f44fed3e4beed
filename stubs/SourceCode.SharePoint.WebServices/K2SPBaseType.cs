// Stand-in: the base type of a SharePoint list, as the lists web service names it.
namespace SourceCode.SharePoint.WebServices
{
    public enum K2SPBaseType
    {
        Generic,
        List,
        DocumentLibrary,
        DiscussionBoard,
        GenericList,
        Unused,
        Survey,
        Issue,
        UNSPECIFIED
    }
}
