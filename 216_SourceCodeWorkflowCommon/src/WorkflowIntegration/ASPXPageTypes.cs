namespace SourceCode.Workflow.Common.WorkflowIntegration
{
    /// <summary>
    /// The kind of page a form event shows: a user control or a page.
    /// </summary>
    public enum ASPXPageTypes
    {
        ASCX,
        ASPX,
        /// <summary>
        /// The SharePoint default page, or a K2 generated form.
        /// </summary>
        DefaultPage,
        K2Form
    }
}
