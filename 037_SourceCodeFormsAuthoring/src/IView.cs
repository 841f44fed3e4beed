namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Marks the authoring definition of a view.
    /// </summary>
    public interface IView
    {
    }
}
