namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    /// <summary>
    /// Whether a ModalWindow runs a sequence of wizard pages or shows one content element.
    /// </summary>
    public enum ModalWindowStates
    {
        MiniWizard,
        ModalWindow
    }
}
