namespace SourceCode.Workflow.Common.WorkflowIntegration
{
    /// <summary>
    /// The kind of SharePoint target a workflow integration is associated with.
    /// </summary>
    public enum TargetTypes
    {
        List,
        Library,
        DocumentLibrary,
        ModerationLibrary,
        ContentType,
        WorkflowGeneratedList
    }
}
