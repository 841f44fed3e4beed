namespace SourceCode.Workflow.Common.WorkflowIntegration
{
    /// <summary>
    /// The default form a form event uses. Deployment turns the name into a page code: a name
    /// holding "basic", "simple" or "advance" gives 0, 1 or 2, and None gives -1.
    /// </summary>
    public enum DefaultFormTypes
    {
        None,
        Basic,
        Simple,
        Advanced,
        /// <summary>
        /// No default form chosen yet.
        /// </summary>
        NotSet
    }
}
