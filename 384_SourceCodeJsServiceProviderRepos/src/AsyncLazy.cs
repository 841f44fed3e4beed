/*
 * Lazily starts a value factory on the thread pool at first access and lets every caller await the
 * one shared task, unwrapping asynchronous factories.
 */
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace SourceCode.JsServiceProvider.Repository.SqlDapper;

public class AsyncLazy<T> : Lazy<Task<T>>
{
	public AsyncLazy(Func<T> valueFactory)
		: base(() => Task.Factory.StartNew(valueFactory))
	{
	}

	public AsyncLazy(Func<Task<T>> taskFactory)
		: base(
			() => Task.Factory.StartNew(taskFactory)
									.Unwrap()
		) { }

	public TaskAwaiter<T> GetAwaiter()
		=> Value.GetAwaiter();
}
