using System;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Framework;
using SourceCode.ProjectSystem;
using Project = Microsoft.Build.Evaluation.Project;
using ProjectCollection = Microsoft.Build.Evaluation.ProjectCollection;


namespace SourceCode.Framework.Deployment
{
	/// <summary>
	/// Does as name states, deploys the package/solution.
	/// </summary>
	/// <remarks>
	/// This class must be marshalled by reference to remain in current context of the solution deployment.
	/// </remarks>
	/// <exclude/>
	internal class PackageDeployer : MarshalByRefObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PackageDeployer"/> class.
		/// </summary>
		public PackageDeployer()
		{}

		/// <summary>
		/// The main execution code for deploying using .NET 4.0 Assemblies
		/// </summary>
		/// <param name="deploymentProjFile">The deployment proj file.</param>
		/// <param name="logger">The logger.</param>
		/// <returns></returns>
		public DeploymentResults Main(string deploymentProjFile, ILogger logger)
		{
			DeploymentResults deploymentResults = null;
			ProjectLogger projectLogger = null;

			// A private collection that copies the global toolset locations and default tools
			// version, so loading and unloading here leaves the global collection untouched.
			ProjectCollection projectCollection = new ProjectCollection(ProjectCollection.GlobalProjectCollection.ToolsetLocations) { DefaultToolsVersion = ProjectCollection.GlobalProjectCollection.DefaultToolsVersion };
			try
			{
				projectLogger = new ProjectLogger();
				// The project logger is registered before the caller's logger and gathers the
				// results returned below.
				projectCollection.RegisterLogger(projectLogger);
				projectCollection.RegisterLogger(logger);
				projectCollection.IsBuildEnabled = true;
				projectCollection.OnlyLogCriticalEvents = false;
				Project project = projectCollection.LoadProject(deploymentProjFile);
				project.Build();
			}
			finally
			{
				// Cleanup runs even if loading or building throws; the exception still propagates
				// and nothing is returned then.
				projectCollection.UnregisterAllLoggers();
				projectCollection.UnloadAllProjects();
				projectCollection.IsBuildEnabled = false;
				projectCollection = null;
				// Results are taken only when a caller logger was supplied; with a null logger the
				// method returns null.
				if (logger != null)
				{
					deploymentResults = projectLogger.DeploymentResults;
					projectLogger = null;
				}
			}
			return deploymentResults;
		}
	}
}
