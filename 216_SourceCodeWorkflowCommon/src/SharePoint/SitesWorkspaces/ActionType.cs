namespace SourceCode.Workflow.Common.SharePoint.SitesWorkspaces
{
    /// <summary>
    /// The actions a SharePoint sites and workspaces event takes; the name is written into the event's configuration.
    /// </summary>
    public enum ActionType
    {
        Create,
        Update,
        Delete,
        CreateSite,
        CloneSite
    }
}
