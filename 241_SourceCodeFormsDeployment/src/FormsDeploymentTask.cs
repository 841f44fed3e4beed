/*
 * Runs as an MSBuild task that picks a publisher by the task's concrete subclass, loads that
 * publisher's resource list from the deployment resources, and copies settings from the current
 * environment onto it. It then publishes, logging any failure or exception and returning false, or
 * logs a completion message and returns true.
 */
namespace SourceCode.Forms.Deployment
{
  using System;
  using System.Collections.Generic;
  using Microsoft.Build.Framework;
  using SourceCode.DeploymentTasks;
  using SourceCode.Forms.Deployment.Properties;
  using SourceCode.Forms.Deployment.Publish;

  /// <summary>
  /// Empty marker type: its runtime type alone makes Execute choose the client event publisher.
  /// </summary>
  public sealed class ClientEventDeployTask : FormsDeploymentTask
  {

  }

  public sealed class DeployTask : FormsDeploymentTask
  {

  }

  public abstract class FormsDeploymentTask : DeploymentTask
  {
    public override bool Execute()
    {
      List<Dictionary<string, object>> resources = null;
      FormsPublisher publisher = null;

      // Any subclass other than these two logs ResourcesNotSet and fails before publishing.
      if (this is DeployTask)
      {
        publisher = new ProcessPublisher();
        resources = (List<Dictionary<string, object>>)this.GetObjectResource("ProcessResourceList");
      }
      else if (this is ClientEventDeployTask)
      {
        publisher = new ClientEventPublisher();
        resources = (List<Dictionary<string, object>>)this.GetObjectResource("ClientEventsResourceList");
      }
      else
      {
        this.Log.LogError(Resources.ResourcesNotSet);
        return false;
      }

      publisher.ResourceList.AddRange(resources);
      publisher.TestingMode = this.TestingMode;
      publisher.SmartObjectConnectionString = this.CurrentEnvironment.SmartObjectConnectionString;
      publisher.UserFqn = this.CurrentEnvironment.Properties["ImpersonateUser"];

      try
      {
        // A false result means the publisher's Message holds the error text that gets logged.
        if (!publisher.Publish())
        {
          this.Log.LogError(publisher.Message.ToString());
          return false;
        }
      }
      catch (Exception ex)
      {
        // The false argument keeps the stack trace out of the error, so it is logged separately at
        // low importance.
        this.Log.LogErrorFromException(ex, false);
        this.Log.LogMessage(MessageImportance.Low, "Stack Trace:");
        this.Log.LogMessage(MessageImportance.Low, ex.StackTrace);
        return false;
      }

      this.Log.LogMessage(MessageImportance.Normal, "--- Completed SmartApps Integration Deploy Task ---");

      return true;
    }
  }
}
