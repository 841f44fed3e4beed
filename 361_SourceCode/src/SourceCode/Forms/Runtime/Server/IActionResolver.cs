namespace SourceCode.Forms.Runtime.Server
{
    using SourceCode.Forms.Runtime.Server.Execution.Actions;
    using SourceCode.Forms.Runtime.Server.Model;

    /// <summary>
    /// Contract for an action resolver.
    /// </summary>
    internal interface IActionResolver
    {
        /// <summary>
        /// Resolves an executable action instance from its action model.
        /// </summary>
        BaseAction Resolve(ActionModel item);
    }
}
