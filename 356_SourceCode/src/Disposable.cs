using System;

namespace SourceCode
{
	/// <summary>
	/// Base class for types that release resources through the dispose pattern: derived classes
	/// override Dispose(bool) and call the base.
	/// </summary>
	public abstract class Disposable : IDisposable
	{
		private int _disposed;

		/// <summary>
		/// Releases the resources; only the first call reaches Dispose(bool).
		/// </summary>
		public void Dispose()
		{
			if (System.Threading.Interlocked.Exchange(ref _disposed, 1) != 0)
				return;

			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the resources held by this instance.
		/// </summary>
		/// <param name="disposing">True when called from Dispose.</param>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
