/*
 * Pins an array in place for the life of the wrapper and, on Dispose, zeroes every element and
 * frees the pin. Callers wrap a short-lived secret buffer in a using block and read it through
 * Buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SourceCode.Security.Cryptography
{
	// Obsolete compatibility class
	[Obsolete("Security: Deprecated. Use Generic version of this class instead, for example BufferCleaner<byte>", true)]
	public sealed class BufferCleaner : BufferCleaner<Byte>
	{
		public BufferCleaner(Byte[] buffer) : base(buffer) { }
	}

	public class BufferCleaner<T> : IDisposable
	{
		// Backing field
		private readonly GCHandle _pin;

		// Disposable pattern
		private int _disposed; // Interlocked (for stronger safety)

		// Utility Properties
		public T[] Buffer
		{
			get
			{
				var buffer = _pin.Target;
				return buffer as T[];
			}
		}

		public BufferCleaner(T[] buffer)
		{
			// The pinned handle stops the garbage collector from moving the array, and it stays
			// allocated until Dispose frees it.
			_pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
		}

		~BufferCleaner()
		{
			Dispose(false);
		}

		// Disposable pattern
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// The exchange lets only the first Dispose call clear and free; later or concurrent
			// calls see 1 and return.
			if (!disposing || Interlocked.Exchange(ref _disposed, 1) != 0) return;

			var pin = _pin;
			if (pin.Target == null) return;

			try
			{
				var value = pin.Target as T[];

				// Array.Clear sets each element to its default value, such as zero bytes or '\0'
				// chars.
				if (value != null) Array.Clear(value, 0, value.Length);
			}
			finally
			{
				pin = _pin;
				// Freed in finally so the handle is released even if clearing throws.
				if (pin.IsAllocated) pin.Free();
			}
		}
	}
}
