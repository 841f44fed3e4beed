namespace SourceCode.Framework
{
	/// <summary>
	/// A project item that holds sub projects.
	/// </summary>
	public interface ISubProjectContainer
	{
		string Folder { get; }

		ISubProjectCollection SubProjects { get; }
	}
}
