namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    /// <summary>
    /// An action that should be performed after a command has happened.
    /// </summary>
    public enum ToolbarCommandActions : int
    {
        /// <summary>
        /// Toolbar follow-up actions: submit the form or close it.
        /// </summary>
        submit,
        close,
        None
    }
}
