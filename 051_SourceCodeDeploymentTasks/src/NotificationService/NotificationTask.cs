/*
 * An MSBuild deployment task that publishes the current environment's notification-service
 * resource group. It looks the group up by the enum member's name and passes it, with the
 * environment's SmartObject connection string, to Common. It sets the task's logger and testing
 * flag on Common and turns Publish's result into the task result, logging timestamped start,
 * completion and error messages.
 */
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.DeploymentTasks.NotificationService;
using SourceCode.DeploymentTasks.Deployment.NotificationService;

namespace SourceCode.DeploymentTasks.NotificationService
{
    /// <summary>
    /// NotificationTask
    /// </summary>
    public sealed class NotificationTask : DeploymentTask
    {
        /// <summary>
        /// Construtor
        /// </summary>
        public NotificationTask()
            : base()
        {
        }

        /// <summary>
        /// Execute
        /// </summary>
        public override bool Execute()
        {
            bool _result = false;

            // The lookup is outside the try, so an exception here is not logged by the catch
            // below. When it yields null, nothing is logged and Execute returns false.
            DeploymentResourceGroup _resourcegroup = this.CurrentEnvironment.ResourceGroups[SourceCode.Framework.Deployment.ResourceGroups.NotificationService.ToString()];

            if (_resourcegroup != null)
            {
                Common _common = null;
                try
                {
                    Log.LogMessage(MessageImportance.Normal, string.Format(Resource.NotificationTask_TaskLoggerMessage_StartedWithDate, System.DateTime.Now.ToString()));

                    _common = new Common(this.CurrentEnvironment.SmartObjectConnectionString, _resourcegroup);
                    // These are set before Publish so its progress messages reach this task's log
                    // and testing mode takes effect.
                    _common.TaskLogging = this.Log;
                    _common.TestingMode = this.TestingMode;

                    if (_common.Publish())
                    {
                        Log.LogMessage(MessageImportance.Normal, string.Format(Resource.NotificationTask_TaskLoggerMessage_CompletedWithDate, System.DateTime.Now.ToString()));
                        _result = true;
                    }
                    else
                    {
                        Log.LogMessage(MessageImportance.Normal, string.Format(Resource.NotificationTask_TaskLoggerMessage_NotCompletedWithDate, System.DateTime.Now.ToString()));
                        _result = false;
                    }
                }
                catch (System.Exception ex)
                {
                    // The failure is logged both as a high-importance message and as a build
                    // error, then rethrown so the build sees the exception; finally still disposes
                    // Common.
                    Log.LogMessage(MessageImportance.High, string.Format(Resource.NotificationTask_TaskLoggerMessage_ErrorWithDate, ex.Message.ToString(), System.DateTime.Now.ToString()));
                    Log.LogError(string.Format(Resource.NotificationTask_TaskLoggerError_Error, ex.Message.ToString()));
                    _result = false;
                    throw;
                }
                finally
                {
                    // If construction failed, _common is still null here, so there is nothing to dispose.
                    if (_common != null)
                    {
                        _common.Dispose();
                    }
                    _common = null;
                }
            }
            return _result;
        }
    }
}
