using Microsoft.Build.Framework;

namespace SourceCode.Framework.Deployment
{
	/// <summary>
	/// A build logger that build events can also be handed to directly, for example from the
	/// application domain a deployment runs in, and that gathers them into deployment results.
	/// </summary>
	public interface IEngineProxy : ILogger
	{
		DeploymentResults DeploymentResults { get; }

		void OnAnyEventRaised(object sender, BuildEventArgs e);
		void OnBuildStarted(object sender, BuildStartedEventArgs e);
		void OnBuildFinished(object sender, BuildFinishedEventArgs e);
		void OnProjectStarted(object sender, ProjectStartedEventArgs e);
		void OnProjectFinished(object sender, ProjectFinishedEventArgs e);
		void OnTargetStarted(object sender, TargetStartedEventArgs e);
		void OnTargetFinished(object sender, TargetFinishedEventArgs e);
		void OnTaskStarted(object sender, TaskStartedEventArgs e);
		void OnTaskFinished(object sender, TaskFinishedEventArgs e);
		void OnStatusEventRaised(object sender, BuildStatusEventArgs e);
		void OnCustomEventRaised(object sender, CustomBuildEventArgs e);
		void OnErrorRaised(object sender, BuildErrorEventArgs e);
		void OnWarningRaised(object sender, BuildWarningEventArgs e);
		void OnMessageRaised(object sender, BuildMessageEventArgs e);
	}
}
