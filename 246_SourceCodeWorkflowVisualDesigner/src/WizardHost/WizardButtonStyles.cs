namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    /// <summary>
    /// Which corners of a WizardButtonCanvas are rounded; Info shows the info image instead of text.
    /// </summary>
    public enum WizardButtonStyles
    {
        AllRounds,
        LeftRounded,
        RightRounded,
        NoRounds,
        Info
    }
}
