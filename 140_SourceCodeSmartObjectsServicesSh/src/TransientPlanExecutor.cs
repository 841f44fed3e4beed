using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;
using System.Runtime.ExceptionServices;


namespace SourceCode.SmartObjects.Services.SharePoint
{
    /// <summary>
    /// Transient extension to support transient SP Client object model faults.
    /// Runs transient exception handler based on user configuration
    /// Retries the existing <see cref="SPExecutionPlan"/> after a configured delay, up to the configured retry count
    /// Once retries exceed the retry count the exception is propagated; non-transient faults trigger the backup plan
    /// </summary>
    public class TransientPlanExecutor
    {

        #region Properties
        /// <summary>
        /// Plan to be executed
        /// </summary>
        SPExecutionPlan _executionPlan;

        const string MessageSource = "SharePoint Broker";
        #endregion


        #region Constructor
        /// <summary>
        /// Create transient settings for transient fault handling
        /// </summary>
        /// <param name="executionPlan"></param>
        public TransientPlanExecutor(IExecutionPlan executionPlan)
        {
            // The cast makes construction fail at once with InvalidCastException when the plan is
            // not an SPExecutionPlan, so any later failure comes from the plan's run.
            _executionPlan = (SPExecutionPlan)executionPlan;
        }
        #endregion


        /// <summary>
        /// Executes the <see cref="SPExecutionPlan"/>
        /// </summary>
        /// <returns></returns>
        public SPClientCommandResult ExecutePlan()
        {
            // The result is captured by the task's closure and assigned on the worker thread.
            // Wait() ensures the value is complete before it is read below.
            SPClientCommandResult result = null;

            // reset the retry counter
            int currentRetry = 0;

            // Each pass re-runs the whole plan from its first command. It ends through break on
            // success, continue after a transient delay, or a return or throw from the handler.
            for (; ; )
            {
                try
                {
                    // excute plan async in a separate thread
                    Task.Factory.StartNew(() =>
                    {
                        // Minus one means "not in a chain". Each run of consecutive chained
                        // commands counts 0, 1, 2… in order, and the count resets as soon as a
                        // non-chained command appears.
                        int chainPosition = -1;

                        foreach (ISPClientCommand command in _executionPlan.Commands)
                        {
                            if (((SPClientCommand)command).IsChained)
                            {
                                chainPosition++;
                                // The position is published before Execute, so the command can
                                // read its own place in the chain.
                                _executionPlan.ClientExecutionPlanContext.PlanData.ChainPosition = chainPosition;
                            }
                            else
                            {
                                chainPosition = -1;
                            }

                            if (command.IsTerminal)
                            {
                                // The context is flagged before the terminal command runs, so the
                                // command sees it is the final step.
                                _executionPlan.ClientExecutionPlanContext.IsTerminal = true;

                                // execute terminal commands at the END of the ExecutionPlan Excution sequence
                                command.Execute();

                                // Only a terminal command sets the result. A plan with no terminal
                                // command returns null, and with several terminal commands the
                                // last one wins.
                                result = command.Result;

                                if (((IAuditableOperationContext)_executionPlan.ClientExecutionPlanContext).Logger.LogLevel == Severity.Debug)
                                {
                                    // The correlation ID is logged only at Debug level and only
                                    // when the client context exposes one.
                                    if (_executionPlan.ClientExecutionPlanContext.Context.ClientContext.TraceCorrelationId != null)
                                    {
                                        ((IAuditableOperationContext)_executionPlan.ClientExecutionPlanContext).Logger.LogDebugMessage(MessageSource, String.Format("Client API call success. CorrelationID : {0}", _executionPlan.ClientExecutionPlanContext.Context.ClientContext.TraceCorrelationId));
                                    }
                                }
                            }
                            else
                            {
                                command.Execute();
                            }
                        }
                    }).Wait();

                }
                catch (AggregateException ex)
                {
                    // Only the first flattened exception can decide the outcome. Every branch for
                    // it either throws, returns or sleeps, and a transient retry does not stop the
                    // loop from going on to any later inner exceptions before the plan is re-run.
                    foreach (Exception e in ex.Flatten().InnerExceptions)
                    {
                        // handle inner exception
                        Exception innerException = e.GetBaseException();

                        // An lcid of zero is passed to the transient check when the exception
                        // carries no "Language" entry.
                        uint lcid = 0;

                        if (innerException.Data.Contains("Language"))
                        {
                            // The unboxing cast needs the stored value to be exactly a uint. A
                            // boxed int or any other type throws InvalidCastException from inside
                            // the handler.
                            lcid = (uint)innerException.Data["Language"];
                        }

                        string transientMessage;

                        // verify if its a transient exception and perform transient handler
                        if (e.IsTransient(out transientMessage, lcid))
                        {
                            // increment the retry counter
                            if (currentRetry < TransientExceptionHandler.RetryCount)
                            {
                                currentRetry++;

                                // get the delay from the exception/configuration
                                short delayInterval = TransientExceptionHandler.DetermineDelayInterval(e);

                                // log extended message for debugging
                                ((IAuditableOperationContext)_executionPlan.ClientExecutionPlanContext).Logger.LogErrorMessage(MessageSource, String.Format(Resources.error_TransientErrorRetry, transientMessage, delayInterval));

                                // load the site and web properties from context
                                _executionPlan.LoadBasicSiteAndWebProperties();

                                // sleep for the amount configured for the delay
                                System.Threading.Thread.Sleep(delayInterval);
                            }
                            else
                            {

                                // log extended message for debugging
                                ((IAuditableOperationContext)_executionPlan.ClientExecutionPlanContext).Logger.LogErrorMessage(MessageSource, String.Format(Resources.error_TransientErrorRetryExceeded, TransientExceptionHandler.RetryCount));

                                // load the site and web properties from context
                                _executionPlan.LoadBasicSiteAndWebProperties();

                                // avoid over propgation to default handlers
                                innerException.Data.Add("TransientHandled", true);
                                // propagate the filtered exception to default replace and retry operations
                                throw innerException;
                            }
                        }
                        else
                        {
                            if (_executionPlan.BackupPlan != null)
                            {
                                TransientPlanExecutor backupExecutor = new TransientPlanExecutor(_executionPlan.BackupPlan);

                                // flag the client execution plan context to use the backup execution plan
                                dynamic planData = _executionPlan.ClientExecutionPlanContext.PlanData;

                                // load the properties from context
                                ((SPExecutionPlan)_executionPlan.BackupPlan).LoadBasicSiteAndWebProperties();

                                // The flag is set only after the backup plan has loaded its site
                                // and web properties, so those properties are in place before the
                                // backup runs.
                                planData.UseBackupPlan = true;

                                // Recursing on the backup plan returns its result straight to the
                                // caller. Any retries still pending for this plan are dropped, and
                                // the backup keeps its own retry counter.
                                return backupExecutor.ExecutePlan();
                            }
                            else
                            {
                                throw innerException;
                            }
                        }
                    }
                    // The only way here is through a transient retry with its counter raised, so
                    // this loop runs at most RetryCount + 1 times.
                    continue;
                }
                break;
            }

            return result;
        }
    }
}
