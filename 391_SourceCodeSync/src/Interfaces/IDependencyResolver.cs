/*
 * Type-keyed dependency store: Add registers, Get retrieves, and TryGet reports through its result
 * whether one was found.
 */
namespace SourceCode.Sync.Interfaces
{
	public interface IDependencyResolver
	{
		void Add<T>(T dependency);

		T Get<T>();

		bool TryGet<T>(out T value);
	}
}
