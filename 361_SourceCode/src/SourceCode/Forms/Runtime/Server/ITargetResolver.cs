namespace SourceCode.Forms.Runtime.Server
{
    using SourceCode.Forms.Runtime.Server.Execution.Targets;
    using SourceCode.Forms.Runtime.Server.Model;

    /// <summary>
    /// Contract for a target resolver.
    /// </summary>
    internal interface ITargetResolver
    {
        /// <summary>
        /// Resolves an executable target instance from its target model.
        /// </summary>
        BaseTarget Resolve(TargetModel item);
    }
}
