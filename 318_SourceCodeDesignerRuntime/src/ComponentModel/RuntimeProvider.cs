namespace SourceCode.Designer.ComponentModel
{
    /// <summary>
    /// The designer's hosted server registers this as its runtime context.
    /// </summary>
    public class RuntimeProvider : IRuntimeContext
    {
    }
}
