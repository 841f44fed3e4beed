namespace SourceCode.SharePoint.Settings
{
    /// <summary>
    /// The integration settings of the current site, which the view flow page of the task list
    /// (part 096) opens beside the connection settings.
    /// </summary>
    public class SiteSettings
    {
    }
}
