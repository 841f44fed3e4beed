/*
 * An MSBuild deployment task that publishes the environment's workflow-reporting-service resource
 * group through the SmartObjectServices Common class. It builds Common from the environment's
 * SmartObject connection string and the group, and sets the task's logger and testing flag on it.
 * It calls PublishWorkflowService and maps the outcome to the task result, logging timestamped
 * start, completion and error messages. A using block disposes Common whether publishing succeeds
 * or throws.
 */
using System;
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.DeploymentTasks.SmartObjectServices;
using SourceCode.DeploymentTasks.Deployment.SmartObjectServices;

namespace SourceCode.DeploymentTasks.SmartObjectServices
{
    public sealed class WorkflowReportingServiceTask : DeploymentTask
    {
        #region Constructor

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public WorkflowReportingServiceTask()
            : base()
        {
        }

        #endregion

        #region Execute

        /// <summary>
        /// When overridden in a derived class, executes the task.
        /// </summary>
        public override bool Execute()
        {
            bool _result = false;

            try
            {
                // The lookup is inside the try, so a failure here is logged and rethrown. A null
                // group skips publishing and returns false without any message.
                DeploymentResourceGroup _resourcegroup = this.CurrentEnvironment.ResourceGroups[SourceCode.Framework.Deployment.ResourceGroups.WorkflowReportingService.ToString()];

                if (_resourcegroup != null)
                {
                    // The using block disposes Common before control reaches the catch, so it is
                    // cleaned up even when publishing throws.
                    using (SourceCode.DeploymentTasks.SmartObjectServices.Common _common = new SourceCode.DeploymentTasks.SmartObjectServices.Common(this.CurrentEnvironment.SmartObjectConnectionString, _resourcegroup))
                    {

                        Log.LogMessage(MessageImportance.Normal, String.Format(Resource.WorkflowReportingServiceTask_TaskLoggerMessage_StartedWithDate, DateTime.Now.ToString()));

                        // The logger and testing flag must be set before PublishWorkflowService
                        // runs for them to apply.
                        _common.TaskLogging = this.Log;
                        _common.TestingMode = this.TestingMode;

                        if (_common.PublishWorkflowService())
                        {
                            Log.LogMessage(MessageImportance.Normal, String.Format(Resource.WorkflowReportingServiceTask_TaskLoggerMessage_CompletedWithDate, DateTime.Now.ToString()));
                            _result = true;
                        }
                        else
                        {
                            Log.LogMessage(MessageImportance.Normal, String.Format(Resource.WorkflowReportingServiceTask_TaskLoggerMessage_NotCompletedWithDate, DateTime.Now.ToString()));
                            _result = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged as a high-importance message and as a build error, then
                // rethrown with its original stack trace.
                Log.LogMessage(MessageImportance.High, String.Format(Resource.WorkflowReportingServiceTask_TaskLoggerMessage_ErrorWithDate, ex.Message.ToString(), DateTime.Now.ToString()));
                Log.LogError(String.Format(Resource.WorkflowReportingServiceTask_TaskLoggerError_Error, ex.Message.ToString()));
                _result = false;
                throw;
            }
            return _result;
        }

        #endregion
    }
}
