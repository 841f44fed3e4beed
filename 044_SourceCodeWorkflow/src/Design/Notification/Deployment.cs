/*
 * Wires notification settings into deployment. GetDeploymentTask makes sure the target has exactly
 * one notification task, identified by its resource text, creating and adding it only if it is
 * missing. SetPackageResource builds the process's ServiceItem through NotificationService and
 * stores its XML in the package as a service resource.
 */
using System;
using SourceCode.Framework.Deployment;
using SourceCode.Workflow.Authoring;
using SourceCode.Configuration;
using SourceCode.Workflow.Design.Notification.Resources;
using System.IO;

namespace SourceCode.Workflow.Design.Notification
{
	public class Deployment : IDisposable
	{
		#region Variable Declarations
		private const string TaskAssemblyFile = "SourceCode.DeploymentTasks.dll";
		private const string TaskType = "SourceCode.DeploymentTasks.NotificationService.NotificationTask";
		private const int TaskExecutionOrder = 95;

		private bool _isDisposed = false;
		#endregion

		#region Class Implementation
		#region Constructors
		public Deployment()
		{
		}

		~Deployment()
		{
			Dispose(false);
			_isDisposed = true;
		}
		#endregion

		#region Methods
		public DeploymentTask GetDeploymentTask(Process process, DeploymentTarget target)
		{
			DeploymentTask deploymentTask = null;
			string taskDescription = Resource.Task_Text;

			// Tasks are looked up by their display text, so a second call for the same target
			// returns the existing task instead of adding a duplicate.
			if (!target.Tasks.Contains(taskDescription))
			{
				deploymentTask = new DeploymentTask();

				deploymentTask.Text = taskDescription;
				deploymentTask.Description = Resource.Task_Description;
				// The task assembly is expected in the configuration folder, for example the
				// configuration folder path joined with SourceCode.DeploymentTasks.dll.
				deploymentTask.AssemblyFile = Path.Combine(ConfigurationManager.ConfigurationFolder, TaskAssemblyFile);
				deploymentTask.Type = TaskType;
				deploymentTask.ExecutionOrder = TaskExecutionOrder;

				target.Tasks.Add(deploymentTask);
			}
			else
				deploymentTask = target.Tasks[taskDescription];

			return deploymentTask;
		}

		public void SetPackageResource(Process process, DeploymentPackage package)
		{
			NotificationService Service = new NotificationService();
			package.Resources.Add(new DeploymentPackageResource(ResourceGroups.Service, String.Format("NotificationServiceDetails {0}", process.ExtenderNamespace), Service.BuildServiceItemObject(process).ToXmlString()));
			Service = null;
		}
		#endregion

		#region IDisposable interface
		public void Dispose()
		{
			if (_isDisposed)
				return;

			Dispose(true);

			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		protected virtual void Dispose(bool disposing)
		{
		}
		#endregion

		#region Public Properties
		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}
		#endregion
		#endregion
	}
}
