namespace SourceCode.Workflow.Common.WorkflowIntegration
{
    /// <summary>
    /// Where the pages of a form event come from. WorkflowFormEventItem reads it from the
    /// FormsSource element of the settings; Unspecified stands for a settings fragment without it.
    /// </summary>
    public enum FormsSources
    {
        Unspecified,
        Default,
        CustomBuild,
        Publish,
        ContentType,
        OOTB
    }
}
