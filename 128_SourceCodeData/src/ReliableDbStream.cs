namespace SourceCode.Data
{
    using System;
    using System.Data;
    using System.IO;

    /// <summary>
    /// A read-only stream over the bytes of one column of a data reader.
    /// </summary>
    internal sealed class ReliableDbStream : Stream
    {
        private readonly int _ordinal;
        private readonly IDataReader _reader;
        private readonly bool _currentRowOnly;
        private bool _onRow;
        private long _fieldOffset;
        private long _position;

        /// <param name="ordinal">The zero-based column ordinal.</param>
        /// <param name="reader">The reader.</param>
        /// <param name="currentRowOnly"><see langword="true"/> to read the column of the row the reader is on, leaving the
        /// reader to its owner; <see langword="false"/> to read the column of every row in turn, and close the reader with the stream.</param>
        public ReliableDbStream(int ordinal, IDataReader reader, bool currentRowOnly)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            _ordinal = ordinal;
            _reader = reader;
            _currentRowOnly = currentRowOnly;
            _onRow = currentRowOnly;
        }

        public override bool CanRead { get { return true; } }

        public override bool CanSeek { get { return false; } }

        public override bool CanWrite { get { return false; } }

        public override long Length { get { throw new NotSupportedException(); } }

        public override long Position
        {
            get { return _position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            while (count > 0)
            {
                if (!_onRow)
                {
                    if (_currentRowOnly || !_reader.Read())
                        return 0;
                    _onRow = true;
                    _fieldOffset = 0;
                }

                int read = _reader.IsDBNull(_ordinal) ? 0 : (int)_reader.GetBytes(_ordinal, _fieldOffset, buffer, offset, count);
                if (read > 0)
                {
                    _fieldOffset += read;
                    _position += read;
                    return read;
                }

                _onRow = false;
            }

            return 0;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_currentRowOnly)
                _reader.Dispose();

            base.Dispose(disposing);
        }
    }
}
