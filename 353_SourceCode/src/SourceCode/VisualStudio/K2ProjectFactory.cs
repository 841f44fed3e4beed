namespace SourceCode.VisualStudio
{
	/// <summary>
	/// The project factory the package registers for K2 projects; the host asks it for each project node it opens.
	/// </summary>
	public class K2ProjectFactory : Microsoft.VisualStudio.Project.ProjectFactory
	{
		protected override Microsoft.VisualStudio.Project.ProjectNode CreateProject()
		{
			return new ProjectNode();
		}
	}
}
