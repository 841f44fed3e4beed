namespace SourceCode.Forms.Authoring.Styling
{
    /// <summary>
    /// The Padding of a style, per side.
    /// </summary>
    public sealed class Paddings : UnitSides
    {
    }
}
