namespace SourceCode.Workflow.Common.WorkflowIntegration
{
    /// <summary>
    /// The kind of form a SharePoint workflow integration shows: ASP.NET pages or InfoPath forms;
    /// the forms read it back by name from their wizard settings.
    /// </summary>
    public enum FormsTechnologies
    {
        ASPX,
        InfoPath
    }
}
