namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    /// <summary>
    /// Different features and/or areas in the <see cref="Solution"/>.
    /// </summary>
    public enum Features : int
    {
        /// <summary>
        /// Solution areas that can be checked or switched on separately.
        /// </summary>
        CompatibilityOptions,
        BrowserOptions,
        OfflineOptions,
        Rules,
        SubmitAsString
    }
}
