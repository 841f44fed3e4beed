/*
 * Wraps a stream opened on a file of an isolated store and forwards every read, write, seek, flush
 * and length call straight to it. Callers can use it as that stream while the store stays open.
 * Disposing the wrapper closes the inner stream first and then the store.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// A stream over a file of an isolated store that releases the store when the stream is disposed.
    /// </summary>
    internal class IsolatedStorageDisposingStream : Stream
    {
        private readonly Stream _inner;
        /// <summary>
        /// This field is not readonly because Dispose clears it, so a second Dispose does not
        /// release the store again.
        /// </summary>
        private IsolatedStorageFile _store;

        internal IsolatedStorageDisposingStream(Stream inner, IsolatedStorageFile store)
        {
            _inner = inner;
            _store = store;
        }

        public override bool CanRead => _inner.CanRead;

        public override bool CanSeek => _inner.CanSeek;

        public override bool CanWrite => _inner.CanWrite;

        public override long Length => _inner.Length;

        public override long Position
        {
            get { return _inner.Position; }
            set { _inner.Position = value; }
        }

        public override void Flush() => _inner.Flush();

        public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);

        public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);

        public override void SetLength(long value) => _inner.SetLength(value);

        public override void Write(byte[] buffer, int offset, int count) => _inner.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The file's stream is closed before the store it belongs to is released.
                _inner.Dispose();
                _store?.Dispose();
                _store = null;
            }

            // The base class is disposed on both paths, whether or not managed resources were
            // released here.
            base.Dispose(disposing);
        }
    }
}
