using System.IO;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// The text of one message body and its content type. It reads like any text reader, and
    /// Reset starts it over.
    /// </summary>
    public class MessageBodyReader : TextReader
    {
        private StringReader _reader;

        public MessageBodyReader(string contentType, string content)
        {
            ContentType = contentType;
            Content = content ?? string.Empty;
            _reader = new StringReader(Content);
        }

        public MessageBodyReader(string contentType, TextReader reader)
            : this(contentType, reader.ReadToEnd())
        {
        }

        public string ContentType { get; private set; }

        /// <summary>The whole text, wherever the reader stands.</summary>
        public string Content { get; private set; }

        public void Reset()
        {
            _reader = new StringReader(Content);
        }

        public override int Peek() { return _reader.Peek(); }
        public override int Read() { return _reader.Read(); }
        public override int Read(char[] buffer, int index, int count) { return _reader.Read(buffer, index, count); }
        public override string ReadLine() { return _reader.ReadLine(); }
        public override string ReadToEnd() { return _reader.ReadToEnd(); }
    }
}
