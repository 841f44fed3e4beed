namespace SourceCode.Framework
{
	/// <summary>
	/// A project item that holds project folders.
	/// </summary>
	public interface IProjectFoldersContainer
	{
		IProjectFolderCollection Folders { get; }

		string FolderPath { get; }

		/// <summary>
		/// Creates a folder that is not yet attached to this container.
		/// </summary>
		IProjectFolder CreateNewFolder();

		IProjectFolder[] GetAllFolders(bool recursive);
	}
}
