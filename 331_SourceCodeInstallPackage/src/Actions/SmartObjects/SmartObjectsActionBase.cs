/*
 * Base for SmartObject install actions: it resolves a connection string, opens a connection
 * context with it, and passes each target, together with a new server provider built from the same
 * string, to the subclass's ExecuteTarget. Execute wraps that call in indented start and finish
 * logging and turns any exception into a false result.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.SmartObjects
{
    public abstract class SmartObjectsActionBase : ActionBase
    {
        /// <summary>
        /// Holds the configured value, which may be a store variable name or a literal connection
        /// string.
        /// </summary>
        private string _connectionString;

        [ActionProperty(true, DesiredValueType = DesiredValueType.K2ConnectionString)]
        public string ConnectionString
        {
            get
            {
                // The stored value is first used as a variable name; if the store returns blank,
                // the raw value itself is used as the connection string.
                var val = Store.GetVariable(_connectionString);
                if (string.IsNullOrWhiteSpace(val))
                    val = _connectionString;
                return val;
            }
            set => _connectionString = value;
        }

        public abstract bool ExecuteTarget(Target target, IServerProvider serverProvider);

        public override bool Execute(Target target)
        {
            Log.WriteIndent(Resources.LoggingActionExecuteTargetStart, target?.Action?.Name, target?.ID);
            var result = false;
            if (target != null)
                try
                {
                    using (new ConnectionHelper.ConnectionContext(ConnectionString))
                    {
                        result = ExecuteTarget(target, new ServerProvider(ConnectionString));
                    }
                }
                catch (Exception e)
                {
                    Log.WriteError(Resources.LoggingActionExecuteTargetException, e);
                    result = false;
                }
            else
            {
                // A missing target is logged and counted as success, so it does not fail the
                // action.
                Log.Write(Resources.LoggingActionExecuteTargetNull);
                result = true;
            }
            Log.WriteUnindent(Resources.LoggingActionExecuteTargetFinish, target?.Action?.Name, target?.ID, result);
            return result;
        }
    }
}
