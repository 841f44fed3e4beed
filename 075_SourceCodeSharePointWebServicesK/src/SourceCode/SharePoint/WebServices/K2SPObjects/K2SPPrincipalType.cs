namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// Which principals a users and groups call returns.
    /// </summary>
    public enum K2SPPrincipalType
    {
        User,
        Group,
        Both
    }
}
