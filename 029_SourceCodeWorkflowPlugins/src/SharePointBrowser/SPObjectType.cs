/*
 * Eleven kinds, implicitly numbered from None at zero to SiteWorkspace at ten.
 */
namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public enum SPObjectType
    {
        None,
        DocumentLibrary,
        PictureLibrary,
        List,
        DiscussionBoard,
        Survey,
        ContentType,
        PeopleAndGroups,
        Folder,
        Server,
        SiteWorkspace
    }
}
