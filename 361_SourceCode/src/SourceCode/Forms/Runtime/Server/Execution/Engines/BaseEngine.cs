/*
 * Base for broker executors. Initialize stores the broker item, its metadata and the runtime
 * context before Execute is called. Each subclass implements Execute to run the item and return
 * the resulting broker objects.
 */
using SourceCode.Forms.Runtime.Execution;

namespace SourceCode.Forms.Runtime.Server.Execution.Engines
{
    internal abstract class BaseEngine
    {

        internal abstract BrokerObjectCollection Execute();

        internal BrokerItem BrokerItem { get; private set; }

        internal BrokerMetaData BrokerMetaData { get; private set; }

        internal ServerEventRuntime ExecutionContext { get; private set; }

        internal void Initialize(BrokerItem brokerItem, BrokerMetaData brokerMetaData, ServerEventRuntime executionContext)
        {
            this.BrokerItem = brokerItem;
            this.BrokerMetaData = brokerMetaData;
            this.ExecutionContext = executionContext;
        }
    }
}
