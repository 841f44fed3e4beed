/*
 * An MSBuild deployment task that publishes the environment's workflow-service resource group
 * through the SmartObjectServices Common class. It differs from the reporting task only in the
 * resource-group key and the resource strings it logs; both call PublishWorkflowService. Common is
 * created inside a using block, wired to the task's logger and testing flag, and its result
 * becomes the task result.
 */
using System;
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.DeploymentTasks.SmartObjectServices;
using SourceCode.DeploymentTasks.Deployment.SmartObjectServices;

namespace SourceCode.DeploymentTasks.SmartObjectServices
{
    public sealed class WorkflowServiceTask : DeploymentTask
    {
        #region Constructor

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public WorkflowServiceTask()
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
                DeploymentResourceGroup _resourcegroup = this.CurrentEnvironment.ResourceGroups[SourceCode.Framework.Deployment.ResourceGroups.WorkflowService.ToString()];

                if (_resourcegroup != null)
                {
                    // The using block disposes Common before the catch runs, so it is released
                    // even when publishing throws.
                    using (SourceCode.DeploymentTasks.SmartObjectServices.Common _common = new SourceCode.DeploymentTasks.SmartObjectServices.Common(this.CurrentEnvironment.SmartObjectConnectionString, _resourcegroup))
                    {

                        Log.LogMessage(MessageImportance.Normal, String.Format(Resource.WorkflowServiceTask_TaskLoggerMessage_StartedWithDate, DateTime.Now.ToString()));

                        // The logger and testing flag are assigned before publishing so its
                        // messages and testing mode apply.
                        _common.TaskLogging = this.Log;
                        _common.TestingMode = this.TestingMode;

                        if (_common.PublishWorkflowService())
                        {
                            Log.LogMessage(MessageImportance.Normal, String.Format(Resource.WorkflowServiceTask_TaskLoggerMessage_CompletedWithDate, DateTime.Now.ToString()));
                            _result = true;
                        }
                        else
                        {
                            Log.LogMessage(MessageImportance.Normal, String.Format(Resource.WorkflowServiceTask_TaskLoggerMessage_NotCompletedWithDate, DateTime.Now.ToString()));
                            _result = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged as a high-importance message and as a build error, then
                // rethrown to the build.
                Log.LogMessage(MessageImportance.High, String.Format(Resource.WorkflowServiceTask_TaskLoggerMessage_ErrorWithDate, ex.Message.ToString(), DateTime.Now.ToString()));
                Log.LogError(String.Format(Resource.WorkflowServiceTask_TaskLoggerError_Error, ex.Message.ToString()));
                _result = false;
                throw;
            }
            return _result;
        }

        #endregion
    }
}
