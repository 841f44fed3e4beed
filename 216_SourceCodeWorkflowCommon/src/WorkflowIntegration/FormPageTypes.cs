namespace SourceCode.Workflow.Common.WorkflowIntegration
{
    /// <summary>
    /// The page a default workflow integration form serves: the association page or a client
    /// (task) page.
    /// </summary>
    public enum FormPageTypes
    {
        Association,
        Client
    }
}
