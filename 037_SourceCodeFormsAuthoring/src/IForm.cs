namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Marks the authoring definition of a form.
    /// </summary>
    public interface IForm
    {
    }
}
