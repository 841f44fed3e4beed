// Stand-in: the kinds of SharePoint object an event source is, as the SharePoint web services
// name them.
namespace SourceCode.SharePoint.WebServices
{
    public enum K2SPObjectType
    {
        Item,
        List,
        ListItem,
        Document,
        DocumentLibrary,
        ContentType,
        Web,
        BlogPost,
        Content
    }
}
