namespace SourceCode.Forms.Runtime.Server
{
    using SourceCode.Forms.Runtime.Server.Execution.Engines;

    /// <summary>
    /// Contract for an engine resolver.
    /// </summary>
    internal interface IEngineResolver
    {
        /// <summary>
        /// Resolves an engine instance based on the target execution engine type.
        /// </summary>
        /// <param name="type">The engine type.</param>
        /// <returns>The execution engine instance.</returns>
        BaseEngine Resolve(ExecutionEngineType type);
    }
}
