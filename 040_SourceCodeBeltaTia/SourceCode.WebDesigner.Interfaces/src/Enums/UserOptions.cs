namespace SourceCode.WebDesigner.Interfaces.Enums
{
    /// <summary>
    /// The designer user's options that the user options providers read and set.
    /// </summary>
    public enum UserOptions
    {
        CanvasSelectionInverted
    }
}
