namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// What the process designer is doing while the left mouse button is held down.
    /// </summary>
    public enum MouseLeftButtonActions
    {
        NoAction,
        Selecting,
        CreatingLine,
        DraggingActivity,
        DraggingEvent,
        ResizingActivity,
        DrawingShape
    }
}
