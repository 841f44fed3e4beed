namespace SourceCode.Forms.Runtime.Server
{
    using SourceCode.Forms.Runtime.Server.Execution.Conditions;
    using SourceCode.Forms.Runtime.Server.Model;

    /// <summary>
    /// Contract for a condition resolver.
    /// </summary>
    internal interface IConditionResolver
    {
        /// <summary>
        /// Resolves an executable condition instance from its condition model.
        /// </summary>
        BaseCondition Resolve(ConditionModel item);
    }
}
