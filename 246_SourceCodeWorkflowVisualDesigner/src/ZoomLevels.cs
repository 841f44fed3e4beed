namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// A zoom step of the editor; the value is the zoom percentage KPREditor.ZoomTo applies.
    /// </summary>
    public enum ZoomLevels
    {
        HundredPercent = 100
    }
}
