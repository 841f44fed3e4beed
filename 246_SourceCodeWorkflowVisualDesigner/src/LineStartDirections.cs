namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// The side of an activity a line leaves or enters by.
    /// </summary>
    public enum LineStartDirections
    {
        Left,
        Right,
        Up,
        Down
    }
}
