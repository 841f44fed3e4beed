using System.Collections;

namespace SourceCode.Framework
{
	/// <summary>
	/// A list of persistable objects that serialization, undo and the designers fill and empty.
	/// </summary>
	public interface IPersistableList : IEnumerable
	{
		int Count { get; }

		void Add(object item);
		void Remove(object item);
		void Insert(int index, object item);
		void Clear();
		int IndexOf(object item);

		/// <summary>
		/// Returns the index of the item with the given name, or -1.
		/// </summary>
		int Contains(string itemName);

		PersistableObject CreateNonPublicInstance(string typeName);
	}
}
