using System.Collections;

namespace SourceCode.Framework
{
	/// <summary>
	/// The folders of a project or folder, by index or by name.
	/// </summary>
	public interface IProjectFolderCollection : ICollection
	{
		IProjectFolder this[int index] { get; }
		IProjectFolder this[string name] { get; }

		int Add(IProjectFolder item);
		void Remove(IProjectFolder item);
		bool Contains(IProjectFolder item);
		bool Contains(string name);
	}
}
