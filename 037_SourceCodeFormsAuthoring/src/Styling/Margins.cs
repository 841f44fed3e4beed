namespace SourceCode.Forms.Authoring.Styling
{
    /// <summary>
    /// The Margin of a style, per side.
    /// </summary>
    public sealed class Margins : UnitSides
    {
    }
}
