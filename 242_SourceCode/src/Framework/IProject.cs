namespace SourceCode.Framework
{
	/// <summary>
	/// A top level project of an environment.
	/// </summary>
	public interface IProject : IBuildProject, ISubProjectContainer, System.IServiceProvider, Deployment.IDeploymentContainer
	{
		IEnvironment Environment { get; }
		SupportedLanguages DefaultLanguage { get; set; }
		string Description { get; set; }
		string MetaData { get; set; }
		string LongFileName { get; set; }

		string GetTargetFrameworkVersion();
	}
}
