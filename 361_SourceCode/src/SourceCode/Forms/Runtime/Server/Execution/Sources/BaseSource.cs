/*
 * Base for value sources. Initialize stores the source model, the server data and the runtime
 * context, and each subclass's Evaluate reads them to produce the source's value as a string.
 */
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Execution.Sources
{
    internal abstract class BaseSource
    {

        internal abstract string Evaluate();

        internal SourceModel SourceModel { get; private set; }

        internal ServerData ExecutionData { get; private set; }

        internal ServerEventRuntime ExecutionContext { get; private set; }

        internal void Initialize(SourceModel sourceModel, ServerData serverData, ServerEventRuntime serverEventRuntime)
        {
            this.SourceModel = sourceModel;
            this.ExecutionData = serverData;
            this.ExecutionContext = serverEventRuntime;
        }

    }
}
