namespace SourceCode.Framework
{
	/// <summary>
	/// A project item that holds project files.
	/// </summary>
	public interface IProjectFilesContainer
	{
		IProjectFileCollection Files { get; }

		/// <summary>
		/// Creates a file that is not yet attached to this container.
		/// </summary>
		IProjectFile CreateNewFile();
	}
}
