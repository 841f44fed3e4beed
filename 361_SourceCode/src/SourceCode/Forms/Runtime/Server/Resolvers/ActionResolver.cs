/*
 * Maps an ActionModel's ActionType to a new action object. Each call returns a fresh instance, or
 * null when the type has no mapping.
 */
using SourceCode.Forms.Runtime.Server.Execution.Actions;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.Forms.Client.Eventing;

namespace SourceCode.Forms.Runtime.Server.Resolvers
{
    internal class ActionResolver : IActionResolver
    {
        #region IActionResolver Members
        /// <summary>
        /// A null item throws a NullReferenceException when ActionType is read. Navigate is the one
        /// case whose class name differs, mapping to Transfer.
        /// </summary>
        public BaseAction Resolve(ActionModel item)
        {
            switch (item.ActionType)
            {
                case ActionType.Navigate:
                    return new Transfer();
                case ActionType.Execute:
                    return new ExecuteAction();
                case ActionType.Focus:
                    return new Focus();
                case ActionType.Continue:
                    return new Continue();
                case ActionType.Exit:
                    return new Exit();
                case ActionType.ExecuteWorkflow:
                    return new ExecuteWorkflow();
                // An unmapped type yields null, and ServerEventRuntime.Execute skips that action.
                default:
                    return null;
            }
        }
        #endregion
    }
}
