using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SourceCode.Linq;
using System.Linq.Expressions;
using System.Collections;

namespace System.IO
{
	/// <summary>
	/// Custom extension methods for streams and text readers.
	/// </summary>

	public static class ExtensionMethods
	{
		/// <summary>
		/// Copies the contents of one stream to another.
		/// </summary>
		/// <param name="source">The source stream.</param>
		/// <param name="destination">The destination stream.</param>
		/// <returns>Returns the number of bytes copied.</returns>
		public static long CopyTo(this Stream source, Stream destination)
		{
			// Arguments are checked eagerly here, unlike the lazy Lines iterators below.
			if (source == null) throw new ArgumentNullException("source");
			if (destination == null) throw new ArgumentNullException("destination");

			if (!source.CanRead) throw new ArgumentOutOfRangeException("source", SourceCode.Resources.IO_StreamMustBeReadable);
			if (!destination.CanWrite) throw new ArgumentOutOfRangeException("destination", SourceCode.Resources.IO_StreamMustBeWriteable);

			byte[] buffer = new byte[4096];
			int read = 0;
			long bytesCopied = 0;
			// A return of zero from Read is the only end-of-stream signal; a short read just
			// copies fewer bytes in that pass.
			while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
			{
				// The count is a long so that streams larger than 2 GB are not truncated.
				bytesCopied += (long)read;
				destination.Write(buffer, 0, read);
			}

			return bytesCopied;
		}

		/// <summary>
		/// Compares two streams contents and determines whether they are the same.
		/// </summary>
		/// <param name="target">The first stream to compare.</param>
		/// <param name="compareTo">The stream to compare to the first.</param>
		/// <returns>True if the contents are the same, false otherwise.</returns>

		public static bool CompareBytes(this Stream target, Stream compareTo)
		{
			if (target == null && compareTo == null) return true;

			if (target == null || compareTo == null) return false;

			// Lengths are compared before the seek checks, so unequal lengths return false even
			// for streams that cannot seek.
			if (target.Length != compareTo.Length) return false;

			// The same instance always matches itself, so no reading is done.
			if (object.ReferenceEquals(target, compareTo)) return true;

			if (!target.CanRead || !target.CanSeek) throw new ArgumentOutOfRangeException("target");

			if (!compareTo.CanRead || !compareTo.CanSeek) throw new ArgumentOutOfRangeException("compareTo");

			// Both streams are locked so that no other caller who locks on them moves the
			// positions during the scan.
			lock (target)
			{
				lock (compareTo)
				{
					long targetPos = target.Position;
					long compareToPos = compareTo.Position;

					try
					{
						// Both streams are rewound to the start; the finally block puts the
						// caller's positions back even when a mismatch returns early.
						target.Position = compareTo.Position = 0;

						byte[] buffer1 = new byte[4096];
						byte[] buffer2 = new byte[4096];

						int count;

						while ((count = target.Read(buffer1, 0, 4096)) != 0)
						{
							// A short read on one side that the other does not match is treated as
							// a difference, even if the bytes would line up later.
							if (compareTo.Read(buffer2, 0, 4096) != count) return false;

							// Only the first count bytes are compared, so stale data from earlier
							// passes past count is ignored.
							if (SourceCode.NativeMethods.Compare(buffer1, buffer2, count) != 0) return false;
						}

						return true;
					}
					finally
					{
						target.Position = targetPos;
						compareTo.Position = compareToPos;
					}
				}
			}
		}

		/// <summary>
		/// Creates a stream that implements a HashCode property.
		/// </summary>
		/// <param name="target">The target stream.</param>
		/// <param name="ownsStream">Specifies whether the returned stream should own ownership of the target stream (meaning when it's disposed it closes the target).</param>
		/// <returns>An returns implementing <see cref="IHashedStream"/>.</returns>

		public static Stream CreateHashCoded(this Stream target, bool ownsStream)
		{
			if (target == null) throw new ArgumentNullException("target");
			if (!target.CanRead) throw new ArgumentOutOfRangeException("target");
			if (!target.CanSeek) throw new ArgumentOutOfRangeException("target");

			return new SourceCode.IO.HashedStream(target, ownsStream);
		}

		/// <summary>
		/// Wraps the stream, preventing it from being disposed. (E.g. performing the Dispose method on the returned stream does nothing.)
		/// </summary>
		/// <param name="target">The target stream.</param>
		/// <returns>An implementation of <see cref="SourceCode.IO.ProtectedStream"/>.</returns>
		public static Stream ProtectFromDispose(this Stream target)
		{
			return new SourceCode.IO.ProtectedStream(target);
		}

		/// <summary>
		/// With lazy reading, reads all lines from the TextReader.
		/// </summary>
		/// <param name="textReader">The target TextReader to read lines from.</param>
		/// <param name="dispose">Specifies whether to dispose the TextReader once it has been completely iterated.</param>
		/// <returns>An eumerable of strings for each line in the reader.</returns>
		public static IEnumerable<string> Lines(this TextReader textReader, bool dispose)
		{
			// The choice is made eagerly, but both branches are iterators, so nothing is read
			// until enumeration.
			if (dispose)
				return LinesDisposed(textReader);
			else
				return Lines(textReader);
		}

		/// <summary>
		/// With lazy reading, reads all lines from the TextReader.
		/// </summary>
		/// <param name="textReader">The target TextReader to read lines from.</param>
		/// <returns>An eumerable of strings for each line in the reader.</returns>
		public static IEnumerable<string> Lines(this TextReader textReader)
		{
			// This check runs on the first MoveNext, not when Lines is called, because the method
			// is an iterator.
			if (textReader == null)
				throw new NullReferenceException();

			string line = null;

			while ((line = textReader.ReadLine()) != null)
				yield return line;
		}

		private static IEnumerable<string> LinesDisposed(this TextReader textReader)
		{
			if (textReader == null)
				throw new NullReferenceException();

			string line = null;
			try
			{
				// The reader is disposed in the finally block, which runs when enumeration
				// finishes or the enumerator is disposed early.
				while ((line = textReader.ReadLine()) != null)
					yield return line;
			}
			finally
			{
				if (textReader != null)
					textReader.Dispose();
			}
		}
	}
}
