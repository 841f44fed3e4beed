namespace SourceCode.Workflow.Common.SharePoint.ListItem
{
    /// <summary>
    /// The actions a SharePoint list items event takes; the name is saved with the wizard's settings.
    /// </summary>
    public enum ActionTypes
    {
        None,
        Load,
        LoadMetaData,
        GetMetaData,
        Create,
        CreateItem,
        CreateFolder,
        Update,
        Edit,
        Copy,
        Delete,
        Maintain
    }
}
