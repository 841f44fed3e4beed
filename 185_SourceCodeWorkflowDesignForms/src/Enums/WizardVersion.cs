namespace SourceCode.Workflow.Design.Forms.Enums
{
    /// <summary>
    /// Defines the user which version of the wizard we want to be displayed.
    /// </summary>
    public enum WizardVersion
    {
        /// <summary>
        /// Chooses which wizard version is shown.
        /// </summary>
        Latest,
        Pre_102
    }
}
