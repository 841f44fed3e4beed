using System;
using System.IO;

namespace SourceCode.IO
{
	/// <summary>
	/// A stream that passes every call on to an inner stream; derived streams override the calls
	/// they change.
	/// </summary>
	public class WrappedStream : Stream
	{
		private Stream _inner;
		private readonly bool _leaveOpen;

		public WrappedStream(Stream inner)
			: this(inner, false)
		{
		}

		public WrappedStream(Stream inner, bool leaveOpen)
		{
			if (inner == null) throw new ArgumentNullException("inner");

			_inner = inner;
			_leaveOpen = leaveOpen;
		}

		/// <summary>
		/// Gets the wrapped stream.
		/// </summary>
		protected Stream BaseStream
		{
			get
			{
				if (_inner == null) throw new ObjectDisposedException(GetType().Name);
				return _inner;
			}
		}

		public override bool CanRead { get { return _inner != null && _inner.CanRead; } }
		public override bool CanSeek { get { return _inner != null && _inner.CanSeek; } }
		public override bool CanWrite { get { return _inner != null && _inner.CanWrite; } }
		public override long Length { get { return BaseStream.Length; } }

		public override long Position
		{
			get { return BaseStream.Position; }
			set { BaseStream.Position = value; }
		}

		public override void Flush()
		{
			BaseStream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return BaseStream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return BaseStream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			BaseStream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			BaseStream.Write(buffer, offset, count);
		}

		protected override void Dispose(bool disposing)
		{
			// The inner stream is closed unless it is to be left open; either way this stream
			// lets go of it.
			if (disposing && _inner != null)
			{
				if (!_leaveOpen)
					_inner.Dispose();

				_inner = null;
			}

			base.Dispose(disposing);
		}
	}
}
