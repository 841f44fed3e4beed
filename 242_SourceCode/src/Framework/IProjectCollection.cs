using System.Collections;

namespace SourceCode.Framework
{
	/// <summary>
	/// The projects of an environment, by index or by name.
	/// </summary>
	public interface IProjectCollection : ICollection
	{
		IProject this[int index] { get; }
		IProject this[string name] { get; }

		int Add(IProject item);
		void Remove(IProject item);
		bool Contains(IProject item);
		bool Contains(string name);
	}
}
