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

		/// <summary>
		/// Returns the contents of type T of the files held here (and below, when recursive).
		/// </summary>
		T[] FindFilesOfType<T>(bool recursive);
	}
}
