// Stand-in: which principals a users and groups call asks for, and what a principal is.
namespace SourceCode.SharePoint.WebServices
{
    public enum K2SPPrincipalType
    {
        User,
        Group,
        All
    }
}
