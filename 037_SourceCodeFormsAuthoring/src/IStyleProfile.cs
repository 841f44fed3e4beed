namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Marks the authoring definition of a style profile.
    /// </summary>
    public interface IStyleProfile
    {
    }
}
