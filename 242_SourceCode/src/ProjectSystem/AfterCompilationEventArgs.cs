using System;
using SourceCode.Framework.Deployment;

namespace SourceCode.ProjectSystem
{
	/// <summary>
	/// Carries the results of a compilation; they are null when the build never ran.
	/// </summary>
	public class AfterCompilationEventArgs : EventArgs
	{
		private DeploymentResults _results;

		public AfterCompilationEventArgs(DeploymentResults results)
		{
			_results = results;
		}

		public DeploymentResults Results
		{
			get { return _results; }
		}
	}
}
