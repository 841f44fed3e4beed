using System.Collections;

namespace SourceCode.Framework
{
	/// <summary>
	/// The sub projects of a project, by index or by name.
	/// </summary>
	public interface ISubProjectCollection : ICollection
	{
		ISubProject this[int index] { get; }
		ISubProject this[string name] { get; }

		int Add(ISubProject item);
		void Remove(ISubProject item);
		void RemoveAt(int index);
		bool Contains(ISubProject item);
		bool Contains(string name);
	}
}
