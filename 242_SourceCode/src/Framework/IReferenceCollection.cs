using System.Collections;

namespace SourceCode.Framework
{
	/// <summary>
	/// The references of a project, by index or by name.
	/// </summary>
	public interface IReferenceCollection : ICollection
	{
		IReference this[int index] { get; }
		IReference this[string name] { get; }

		int Add(IReference item);
		void Remove(IReference item);
		bool Contains(IReference item);
		bool Contains(string name);
	}
}
