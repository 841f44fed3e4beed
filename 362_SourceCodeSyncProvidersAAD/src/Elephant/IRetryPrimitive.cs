namespace SourceCode.Sync.Providers.AAD.Elephant
{
    /// <summary>
    /// Defines a retry object.
    /// </summary>
    public interface IRetryPrimitive
    {
        /// <summary>
        /// Generates a normalized retry declaration so specific code can act on it.
        /// </summary>
        RealizedRetryPrimitive RealizePrimitive();
    }
}
