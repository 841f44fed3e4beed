using System;

namespace SourceCode.Framework
{
	/// <summary>
	/// The authoring environment that holds the projects and hands out the host's services.
	/// </summary>
	public interface IEnvironment : IServiceProvider
	{
		string Name { get; }
		IProjectCollection Projects { get; }
		AuthoringMode AuthoringMode { get; }
		bool Visible { get; set; }
		string ApplicationPath { get; }

		void Quit();
	}
}
