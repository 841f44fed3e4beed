namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    /// <summary>
    /// The side of a WizardButtonCanvas an icon is placed on.
    /// </summary>
    public enum WizardButtonIconLocations
    {
        Left,
        Right
    }
}
