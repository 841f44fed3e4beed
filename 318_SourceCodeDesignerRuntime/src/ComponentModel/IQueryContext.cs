namespace SourceCode.Designer.ComponentModel
{
    /// <summary>
    /// The context that queries over a solution's items are run in; a solution answers for it itself.
    /// </summary>
    public interface IQueryContext
    {
    }
}
