namespace SourceCode.Data
{
    using System;
    using System.Data;
    using System.IO;

    /// <summary>
    /// A text reader over the characters of one column of a data reader.
    /// </summary>
    internal sealed class ReliableDbStreamReader : TextReader
    {
        private readonly int _ordinal;
        private readonly IDataReader _reader;
        private readonly bool _currentRowOnly;
        private bool _onRow;
        private long _fieldOffset;
        private int _peeked = -1;

        /// <param name="ordinal">The zero-based column ordinal.</param>
        /// <param name="reader">The reader.</param>
        /// <param name="currentRowOnly"><see langword="true"/> to read the column of the row the reader is on, leaving the
        /// reader to its owner; <see langword="false"/> to read the column of every row in turn, and close the reader with this one.</param>
        public ReliableDbStreamReader(int ordinal, IDataReader reader, bool currentRowOnly)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            _ordinal = ordinal;
            _reader = reader;
            _currentRowOnly = currentRowOnly;
            _onRow = currentRowOnly;
        }

        public override int Peek()
        {
            if (_peeked < 0)
            {
                char[] one = new char[1];
                if (this.ReadChars(one, 0, 1) == 1)
                    _peeked = one[0];
            }

            return _peeked;
        }

        public override int Read()
        {
            int result = this.Peek();
            _peeked = -1;
            return result;
        }

        public override int Read(char[] buffer, int index, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            if (count <= 0)
                return 0;

            if (_peeked >= 0)
            {
                buffer[index] = (char)_peeked;
                _peeked = -1;
                return 1;
            }

            return this.ReadChars(buffer, index, count);
        }

        private int ReadChars(char[] buffer, int index, int count)
        {
            while (true)
            {
                if (!_onRow)
                {
                    if (_currentRowOnly || !_reader.Read())
                        return 0;
                    _onRow = true;
                    _fieldOffset = 0;
                }

                int read = _reader.IsDBNull(_ordinal) ? 0 : (int)_reader.GetChars(_ordinal, _fieldOffset, buffer, index, count);
                if (read > 0)
                {
                    _fieldOffset += read;
                    return read;
                }

                _onRow = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_currentRowOnly)
                _reader.Dispose();

            base.Dispose(disposing);
        }
    }
}
