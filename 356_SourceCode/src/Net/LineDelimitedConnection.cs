/*
 * Splits received socket bytes into text lines using a chosen encoding and delimiter, and can
 * switch mid-buffer to copying an exact number of raw bytes into a stream. OnDataReceived decodes
 * bytes into a shared StringBuilder and calls OnLine for each completed line. When a handler sets
 * ExpectedData, the bytes that follow go into a temporary stream, which is passed to OnData once
 * it is full. Outgoing strings are encoded by their own encoder. One lock guards receiving,
 * sending and ChangeEncoding, so OnLine and OnData run while it is held.
 */
using System;
using System.IO;
using System.Text;
using SourceCode.IO;
namespace SourceCode.Net
{
    public class LineDelimitedConnection : SocketConnection
    {
        /// <summary>
        /// Holds the decoded characters of the line in progress; it survives between calls, so a
        /// line or a delimiter split across two receive buffers is still joined.
        /// </summary>
        StringBuilder _builder = new StringBuilder();
        Encoding _encoding;
        Encoder _encoder;
        /// <summary>
        /// Used only to measure how many bytes each decoded character took; it is kept apart from
        /// _encoder so measuring never disturbs the state of outgoing text.
        /// </summary>
        Encoder _boundaryHelperEncoder;
        Decoder _decoder;
        /// <summary>
        /// Bytes of a partly decoded character that the decoder kept from the previous buffer; they
        /// are counted against the first character of the next buffer.
        /// </summary>
        Int32 _pendingByteCount;
        object _criticalSection = new object();
        /// <summary>
        /// Null except while ExpectedData bytes are being collected.
        /// </summary>
        Stream _dataStream;

        /// <summary>
        /// Ends received lines and is also what SendLine writes.
        /// </summary>
        public virtual String LineDelimeter { get { return "\r\n"; } }

        /// <summary>
        /// When non-zero, the next that many received bytes bypass decoding; it is set back to 0
        /// once they are delivered.
        /// </summary>
        public Int32 ExpectedData { get; set; }

        public LineDelimitedConnection()
        {
            this.ChangeEncoding(Encoding.ASCII);
            this.ExpectedData = 0;
        }

        public LineDelimitedConnection(String connectionString)
            : base(connectionString)
        {
            this.ChangeEncoding(Encoding.ASCII);
            this.ExpectedData = 0;
        }

        /// <summary>
        /// Replaces all coder state, so the bytes of a half-received character are dropped, while
        /// characters already in _builder are kept.
        /// </summary>
        public void ChangeEncoding(Encoding encoding)
        {
            lock (_criticalSection)
            {
                _encoding = encoding;
                _encoder = encoding.GetEncoder();
                _boundaryHelperEncoder = encoding.GetEncoder();
                _decoder = encoding.GetDecoder();
                _pendingByteCount = 0;
            }
        }

        // BEWARE OF THIS SEQUENCE STARTING INSIDE THE BUFFER AND ENDING INSIDE THE FOLLOWING BUFFER
        protected sealed override void OnDataReceived(Byte[] buffer, Int32 offset, Int32 count)
        {
            // Each pass of the loop first serves any pending stream copy, then decodes; a pass
            // consumes part of the buffer, and the loop repeats while bytes remain.
            lock (_criticalSection)
            {
                while (count != 0)
                {
                    // If the ExpectedData object is not 0, we're reading a stream
                    if (this.ExpectedData != 0)
                    {
                        if (_dataStream == null)
                            _dataStream = TemporaryFileStreamFactory.CreateDefaultStream();
                        // Clamps the write to what the stream still needs: with ExpectedData 100,
                        // 90 bytes stored and 30 received, only 10 go in and 20 are left for line
                        // parsing.
                        var expectedTotal = (Int32)_dataStream.Position + count;
                        if (expectedTotal > this.ExpectedData)
                            expectedTotal = this.ExpectedData;
                        var directWriteCount = expectedTotal - (Int32)_dataStream.Position;
                        _dataStream.Write(buffer, offset, directWriteCount);
                        if (expectedTotal == this.ExpectedData)
                        {
                            // We're done
                            _dataStream.Position = 0;
                            // The stream is rewound and handed over; this class keeps no reference
                            // to it afterwards and never disposes it.
                            this.OnData(_dataStream);
                            _dataStream = null;
                            this.ExpectedData = 0;
                        }
                        // Persist different local offset and count
                        offset += directWriteCount;
                        count -= directWriteCount;
                        if (count == 0)
                            return;
                    }
                    // Get buffer required for decoding and decode
                    var charCount = _decoder.GetCharCount(buffer, offset, count, false);

                    var chars = new Char[charCount];
                    // The decoder is not flushed, so a trailing incomplete character stays inside
                    // it for the next call.
                    _decoder.GetChars(buffer, offset, count, chars, 0, false);
                    var carriedByteCount = _pendingByteCount;
                    // UTF-8 example: one byte of 'é' was carried over, and this buffer holds its
                    // second byte plus "AB"; the three chars re-encode to four bytes, so pending
                    // becomes 1 + 3 - 4 = 0.
                    _pendingByteCount = carriedByteCount + count - _boundaryHelperEncoder.GetByteCount(chars, 0, chars.Length, true);

                    // Now search for our delimeter in each and every char...
                    for (var i = 0; i < chars.Length; i++)
                    {
                        // Get the byte bykte by byte length
                        var byteCount = _boundaryHelperEncoder.GetByteCount(chars, i, 1, true) - (i == 0 ? carriedByteCount : 0);
                        // Start of the next parameter after this one
                        offset += byteCount;
                        // For the first character the carried bytes are subtracted because they
                        // arrived in the previous buffer; in the example, 'é' advances offset by
                        // only one.
                        count -= byteCount;
                        _builder.Append(chars[i]);
                        if (_builder.EndsWith(this.LineDelimeter))
                        {
                            // The delimiter is stripped, so OnLine never sees it.
                            _builder.Remove(_builder.Length - this.LineDelimeter.Length, this.LineDelimeter.Length);
                            var data = _builder.ToString();
                            this.OnLine(data);
                            _builder.Remove(0, _builder.Length);

                            // If the ExpectedData object is not 0, we're reading a stream
                            if (this.ExpectedData != 0)
                            {
                                // Start reading stream, IMPORTANT!!! start by feeding the stream whatever is
                                // left in the buffers!
                                _decoder.Reset();
                                // The decoder is cleared because the bytes from offset onward are
                                // now raw data; the next pass of the outer loop writes them to the
                                // stream.
                                _pendingByteCount = 0;
                                break;
                            }
                        }
                    }
                    // All remaining bytes are now held by the decoder
                    if (this.ExpectedData == 0)
                        return;
                }
            }
        }

        protected virtual void OnData(Stream data)
        {
        }
        protected virtual void OnLine(String line)
        {
        }
        protected override void Send(Byte[] data, Int32 start, Int32 length)
        {
            // Byte sends are refused; text goes through Send(String), which calls the base method
            // directly.
            throw new NotSupportedException();
        }
        protected void Send(String data)
        {
            // Null or empty strings send nothing.
            if (String.IsNullOrEmpty(data))
                return;
            lock (_criticalSection)
            {
                var source = data.ToCharArray();
                // The encoder is not flushed, so a trailing unpaired high surrogate may be held
                // back until the next Send.
                var data_byte_count = _encoder.GetByteCount(source, 0, source.Length, false);
                if (data_byte_count != 0)
                {
                    var buffer = new Byte[data_byte_count];
                    _encoder.GetBytes(source, 0, source.Length, buffer, 0, false);
                    base.Send(buffer, 0, data_byte_count);
                }
            }
        }
        protected void SendLine()
        {
            this.Send(this.LineDelimeter);
        }
        /// <summary>
        /// The data and the delimiter go out in two calls, each taking the lock on its own.
        /// </summary>
        protected void SendLine(String data)
        {
            this.Send(data);
            this.Send(this.LineDelimeter);
        }
    }
}
