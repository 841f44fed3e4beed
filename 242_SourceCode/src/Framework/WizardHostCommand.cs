namespace SourceCode.Framework
{
    /// <summary>
    /// Command implementation.
    /// </summary>
    public delegate void WizardHostCommand(IWizardHostService host);
}
