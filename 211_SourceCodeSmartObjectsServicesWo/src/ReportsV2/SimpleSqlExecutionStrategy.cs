/*
 * Concrete strategy that adds nothing of its own beyond marking the broker with IsSqlExecute true,
 * after the base constructor has set ServiceObject and any user and date parameters.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2.Templates;

namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    internal class SimpleSqlExecutionStrategy : BrokerSqlExecutionStrategy
    {
        public SimpleSqlExecutionStrategy(WorkflowReportingService broker, bool includeDate, bool includeUsers)
            : base(broker, includeDate, includeUsers)
        {
            broker.IsSqlExecute = true;
        }

        public SimpleSqlExecutionStrategy(WorkflowReportingService broker)
            : this(broker, false, false)
        { }
    }
}
