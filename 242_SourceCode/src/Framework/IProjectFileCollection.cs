using System.Collections;

namespace SourceCode.Framework
{
	/// <summary>
	/// The files of a project or folder, by index or by name.
	/// </summary>
	public interface IProjectFileCollection : ICollection
	{
		IProjectFile this[int index] { get; }
		IProjectFile this[string name] { get; }

		int Add(IProjectFile item);
		void Remove(IProjectFile item);
		bool Contains(IProjectFile item);
		bool Contains(string name);
	}
}
