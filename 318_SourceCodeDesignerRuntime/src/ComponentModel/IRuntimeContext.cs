namespace SourceCode.Designer.ComponentModel
{
    /// <summary>
    /// The service that tells solution items they run inside the designer's hosted server.
    /// </summary>
    public interface IRuntimeContext
    {
    }
}
