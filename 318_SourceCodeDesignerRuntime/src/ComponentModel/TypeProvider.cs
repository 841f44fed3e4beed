namespace SourceCode.Designer.ComponentModel
{
    /// <summary>
    /// The designer's hosted server registers this as its type service.
    /// </summary>
    public class TypeProvider : ITypeProvider
    {
    }
}
