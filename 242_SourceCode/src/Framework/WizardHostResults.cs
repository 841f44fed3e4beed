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
        Cancel = 2,

        /// <summary>
        /// The names the designer's wizard host and service report the results by.
        /// </summary>
        Completed = Finish,
        WizardFinished = Finish,
        Cancelled = Cancel,
        WizardCancelled = Cancel,
        OK = Finish
    }
}
