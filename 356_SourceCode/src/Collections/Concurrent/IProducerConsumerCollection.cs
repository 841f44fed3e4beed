#region Using Directives


#endregion

namespace SourceCode.Collections.Concurrent
{
	/// <summary>
	/// Defines methods to manipulate thread-safe collections intended for producer/consumer usage.
	/// </summary>
	/// <typeparam name="T">The type of collection item.</typeparam>
	public interface IProducerConsumerCollection<T>
	{
		/// <summary>
		/// Tries to add an item.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns><b>true</b> if the item has been added successfully; otherwise, <b>false</b>.</returns>
		bool TryAdd(T item);

		/// <summary>
		/// Tries to take an item.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns><b>true</b> if an item has been taken successfully; otherwise, <b>false</b>.</returns>
		bool TryTake(out T item);
	}
}
