namespace SourceCode.Framework
{
	/// <summary>
	/// A folder of a project.
	/// </summary>
	public interface IProjectFolder : IProjectFoldersContainer, IProjectFilesContainer
	{
		string Name { get; set; }
		IProjectFolder ParentFolder { get; }
		IBuildProject Project { get; }
	}
}
