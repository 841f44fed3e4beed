namespace SourceCode.Framework
{
    /// <summary>
    /// An enumeration that lists the wizard Finish execution methods.
    /// </summary>
    public enum WizardHostFinishBehaviour
    {
        /// <summary>
        /// Wizard host wil not be hidden when host is completed.
        /// </summary>
        CloseWizardHost,
        /// <summary>
        /// The wizard will be hidden when host is completed.
        /// </summary>
        ShowNextWizard,
        /// <summary>
        /// The names the designer's wizard host reads the behaviours by.
        /// </summary>
        CloseWizardWhenComplete = CloseWizardHost,
        StayOpenAndChainToNextWizard = ShowNextWizard,
        Close = CloseWizardHost
    }
}
