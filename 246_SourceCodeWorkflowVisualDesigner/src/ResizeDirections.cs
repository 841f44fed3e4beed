namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// The edge or corner an activity is being resized from.
    /// </summary>
    internal enum ResizeDirections
    {
        NWtoSE,
        BottomToTop,
        TopToBottom,
        RightToLeft,
        LeftToRight
    }
}
