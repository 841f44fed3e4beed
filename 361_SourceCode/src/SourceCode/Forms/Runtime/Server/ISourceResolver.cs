namespace SourceCode.Forms.Runtime.Server
{
    using SourceCode.Forms.Runtime.Server.Execution.Sources;
    using SourceCode.Forms.Runtime.Server.Model;

    /// <summary>
    /// Contract for a source resolver.
    /// </summary>
    internal interface ISourceResolver
    {
        /// <summary>
        /// Resolves an executable source instance from its source model.
        /// </summary>
        BaseSource Resolve(SourceModel item);
    }
}
