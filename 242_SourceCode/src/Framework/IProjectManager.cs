using System;

namespace SourceCode.Framework
{
	/// <summary>
	/// The solution's projects as the environment that hosts the designers (the Visual Studio
	/// package) offers them as a service: list, open, build and unload them.
	/// </summary>
	public interface IProjectManager
	{
		EnvironmentProject[] GetEnvironmentProjects();

		int GetProjectCount();

		object OpenProject(string fileName, Guid projectFactory);

		bool BuildAllProjects();

		void UnloadAllProjects();
	}
}
