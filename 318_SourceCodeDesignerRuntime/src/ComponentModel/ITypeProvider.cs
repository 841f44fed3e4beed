namespace SourceCode.Designer.ComponentModel
{
    /// <summary>
    /// The service through which solution items resolve their types.
    /// </summary>
    public interface ITypeProvider
    {
    }
}
