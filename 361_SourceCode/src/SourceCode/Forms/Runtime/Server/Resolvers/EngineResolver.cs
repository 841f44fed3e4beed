/*
 * Creates a new execution engine for the given engine type: SO yields a SmartObjectEngine and WF
 * yields a WorkflowEngine.
 */
using SourceCode.Forms.Runtime.Server.Execution.Engines;

namespace SourceCode.Forms.Runtime.Server.Resolvers
{
    internal class EngineResolver : IEngineResolver
    {
        #region IEngineResolver Members
        public BaseEngine Resolve(ExecutionEngineType type)
        {
            switch (type)
            {
                case ExecutionEngineType.SO:
                    return new SmartObjectEngine();
                case ExecutionEngineType.WF:
                    return new WorkflowEngine();
                // Any other value yields null, and the caller must check for it.
                default:
                    return null;
            }
        }
        #endregion
    }
}
