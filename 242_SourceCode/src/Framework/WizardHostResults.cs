namespace SourceCode.Framework
{
    /// <summary>
    /// Represents the results from using a Wizard.
    /// </summary>
    public enum WizardHostResults
    {
        /// <summary>
        /// Wizard has been completed.
        /// </summary>
        Finish = 1,

        /// <summary>
        /// The user cancelled the action.
        /// </summary>
        Cancel = 2
    }
}
