namespace SourceCode.Workflow.Common.SharePoint.ListsAndLibraries
{
    /// <summary>
    /// The actions a SharePoint lists and libraries event takes; the name is saved with the wizard's settings.
    /// </summary>
    public enum ActionTypes
    {
        None,
        Create,
        Edit,
        Update,
        Delete,
        GoTo,
        Event,
        CopyList
    }
}
