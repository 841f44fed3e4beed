/*
 * Runs a workflow broker item on the server by passing the item and its metadata to a workflow
 * integrator. The integrator defaults to a WFIntegration created on first use and can be replaced
 * through the setter. Failures are logged under the runtime category and rethrown.
 */
using System;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.Runtime.Server.Execution.Engines
{
    internal class WorkflowEngine : BaseEngine
    {
        private IWorkflowIntegrator _wfIntegrator;

        internal IWorkflowIntegrator WFIntegrator
        {
            get
            {
                if (this._wfIntegrator == null)
                {
                    this._wfIntegrator = new WFIntegration();
                }
                return this._wfIntegrator;
            }
            set
            {
                this._wfIntegrator = value;
            }
        }

        internal override BrokerObjectCollection Execute()
        {
            BrokerObjectCollection returnCollection;

            try
            {
                // The as casts give null instead of throwing when the item or metadata is of
                // another type, and those nulls go straight to the integrator.
                returnCollection = this.WFIntegrator.HandleWorkflowMethods(this.BrokerItem as BrokerProcess, this.BrokerMetaData as WorkflowBrokerMetaData);
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, "SSRE WF Execution: " + ex.Message, LogType.ErrorLog);
                // A bare throw keeps the original stack trace for callers.
                throw;
            }

            return returnCollection;
        }

    }

}
