namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// The side a position keeps to: the content before it (Backward) or after it (Forward), as
    /// at a line break where one position ends a line and starts the next.
    /// </summary>
    public enum LogicalDirection
    {
        Backward,
        Forward,
    }
}
