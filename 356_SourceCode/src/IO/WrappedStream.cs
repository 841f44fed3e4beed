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
		private readonly bool _ownsStream;

		public WrappedStream(Stream inner)
			: this(inner, true)
		{
		}

		public WrappedStream(Stream inner, bool ownsStream)
		{
			if (inner == null) throw new ArgumentNullException("inner");

			_inner = inner;
			_ownsStream = ownsStream;
		}

		/// <summary>
		/// Gets the wrapped stream.
		/// </summary>
		protected Stream InnerStream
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
		public override long Length { get { return InnerStream.Length; } }

		public override long Position
		{
			get { return InnerStream.Position; }
			set { InnerStream.Position = value; }
		}

		public override void Flush()
		{
			InnerStream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return InnerStream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return InnerStream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			InnerStream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			InnerStream.Write(buffer, offset, count);
		}

		protected override void Dispose(bool disposing)
		{
			// The inner stream is closed only when this stream owns it; either way this stream
			// lets go of it.
			if (disposing && _inner != null)
			{
				if (_ownsStream)
					_inner.Dispose();

				_inner = null;
			}

			base.Dispose(disposing);
		}
	}
}
