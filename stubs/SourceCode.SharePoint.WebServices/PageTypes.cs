// Stand-in: the kind of page a workflow feature's ASP.NET form is, named as the workflow
// integration's ASPXPageTypes (its callers convert by member name).
namespace SourceCode.SharePoint.WebServices
{
    public enum PageTypes
    {
        ASCX,
        ASPX,
        DefaultPage,
        K2Form
    }
}
