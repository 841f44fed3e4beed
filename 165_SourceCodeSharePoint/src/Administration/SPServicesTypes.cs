namespace SourceCode.SharePoint.Administration
{
    /// <summary>
    /// The farm services the SharePoint parts look for, named as the services' own types.
    /// </summary>
    public enum SPServicesTypes
    {
        UserProfileService
    }
}
