// Stand-in: the forms technology of a workflow feature's forms, as the features web service names it.
namespace SourceCode.SharePoint.WebServices
{
    public enum SPFormTypes
    {
        ASPX,
        InfoPath
    }
}
