using System;
using System.IO;

namespace SourceCode.IO
{
	/// <summary>
	/// A read-only view of a run of bytes of another stream, from a start position for a given
	/// length.
	/// </summary>
	public class WindowStream : WrappedStream
	{
		private readonly long _start;
		private readonly long _length;
		private long _position;

		/// <summary>
		/// Opens a window of <paramref name="length"/> bytes at the inner stream's current position.
		/// </summary>
		public WindowStream(Stream inner, int length, bool ownsStream)
			: base(inner, !ownsStream)
		{
			if (length < 0) throw new ArgumentOutOfRangeException("length");

			_start = inner.CanSeek ? inner.Position : 0;
			_length = length;
		}

		/// <summary>
		/// Opens a window of <paramref name="length"/> bytes at <paramref name="offset"/> of a
		/// seekable stream; the inner stream stays open when the window is disposed.
		/// </summary>
		public WindowStream(Stream inner, long offset, long length)
			: base(inner, true)
		{
			if (offset < 0) throw new ArgumentOutOfRangeException("offset");
			if (length < 0) throw new ArgumentOutOfRangeException("length");

			_start = offset;
			_length = length;
		}

		public override bool CanWrite { get { return false; } }
		public override long Length { get { return _length; } }

		public override long Position
		{
			get { return _position; }
			set { Seek(value, SeekOrigin.Begin); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			long left = _length - _position;
			if (left <= 0) return 0;
			if (count > left) count = (int)left;

			// A seekable inner stream is moved to the window position first, so other readers of
			// it do not disturb this window.
			if (BaseStream.CanSeek)
				BaseStream.Position = _start + _position;

			int read = BaseStream.Read(buffer, offset, count);
			_position += read;
			return read;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			if (!CanSeek) throw new NotSupportedException();

			long target = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? _position + offset : _length + offset;
			if (target < 0) throw new IOException();

			_position = target;
			return _position;
		}

		protected override void Dispose(bool disposing)
		{
			// The inner stream is left at the end of the window, read or not, so the data after it
			// can be read next.
			if (disposing && _position < _length && CanRead)
			{
				if (BaseStream.CanSeek)
					BaseStream.Position = _start + _length;
				else
				{
					var skip = new byte[4096];
					while (Read(skip, 0, skip.Length) != 0) { }
				}
			}

			base.Dispose(disposing);
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
	}
}
