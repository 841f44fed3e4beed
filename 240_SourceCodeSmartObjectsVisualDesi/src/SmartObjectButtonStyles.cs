namespace SourceCode.SmartObjects.VisualDesigners
{
    /// <summary>
    /// The corner shapes of a SmartObject button canvas; Info draws a plain information button.
    /// </summary>
    public enum SmartObjectButtonStyles
    {
        LeftRounded,
        RightRounded,
        AllRounds,
        NoRounds,
        Info
    }
}
