using Microsoft.VisualStudio.Project;

namespace SourceCode.VisualStudio
{
	/// <summary>
	/// The package's project node: the K2 project in the host's project hierarchy.
	/// </summary>
	public class ProjectNode : Microsoft.VisualStudio.Project.ProjectNode
	{
		/// <summary>
		/// File name of the assembly that the project builds, from its AssemblyName property.
		/// </summary>
		public string OutputFileName
		{
			get { return GetProjectProperty(ProjectFileConstants.AssemblyName) + ".dll"; }
		}
	}
}
