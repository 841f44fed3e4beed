#region Imports

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

#endregion

namespace SourceCode.Json
{
    /// <summary>
    /// A forward-only writer. _state says what may be written next: Value after a name or at the
    /// root, Array inside an array, and Member inside an object where a name is expected.
    /// </summary>
    public class JsonWriter : IDisposable
    {
        #region Statics

        /// <summary> Json true. </summary>
        private const string _true = "true";

        /// <summary> Json false. </summary>
        private const string _false = "false";

        /// <summary> Json null. </summary>
        private const string _null = "null";

        #endregion

        #region Constants

        /// <summary> Array start. </summary>
        private const char _arrayStart = '[';

        /// <summary> Array end. </summary>
        private const char _arrayEnd = ']';

        /// <summary> Object start. </summary>
        private const char _objectStart = '{';

        /// <summary> Object end. </summary>
        private const char _objectEnd = '}';

        /// <summary> Member name end. </summary>
        private const char _nameSeperator = ':';

        /// <summary> Value seperator (between items). </summary>
        private const char _valueSeperator = ',';

        /// <summary> String start and end character. </summary> 
        private const char _qoute = '\"';

        #endregion

        #region Members

        /// <summary> Whether to write a seperator or not. </summary>
        private bool _skipSeperator;

        /// <summary> The current state. </summary>
        private JsonWriterStates _state;

        /// <summary> All of the nested states. </summary>
        private Stack<JsonWriterStates> _nestedStates;

        /// <summary> Whether the JSON Writer owns the writer. </summary>
        private bool _ownWriter;

        /// <summary> The text writer. </summary>
        private TextWriter _writer;

        /// <summary> The current JSON writer settings. </summary>
        private JsonWriterSettings _settings;

        /// <summary>
        /// Gets the settings the JSON writer is using.
        /// </summary>
        public JsonWriterSettings Settings
        {
            get { return _settings; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new <see cref="JsonWriter"/> instance.
        /// </summary>
        /// <param name="builder">The string builder to use to store the JSON.</param>
        /// <param name="settings">JSON writer settings.</param>
        public JsonWriter(StringBuilder builder, JsonWriterSettings settings = null)
        {
            if (builder == null)
                throw new ArgumentNullException("builder");

            // The writer is created here, so Dispose flushes it. A TextWriter passed in by the
            // caller is left for the caller to flush.
            _ownWriter = true;
            Initialize(new StringWriter(builder), settings);
        }

        /// <summary>
        /// Creaate a new <see cref="JsonWriter"/> instance.
        /// </summary>
        /// <param name="writer">The text writer to use to store the JSON.</param>
        /// <param name="settings">JSON writer settings.</param>
        public JsonWriter(TextWriter writer, JsonWriterSettings settings = null)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            Initialize(writer, settings);
        }

        /// <summary>
        /// Create a new <see cref="JsonWriter"/> instance.
        /// </summary>
        /// <param name="stream">The stream to write the JSON to.</param>
        /// <param name="settings">JSON writer settings.</param>
        public JsonWriter(Stream stream, JsonWriterSettings settings = null)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            _ownWriter = true;
            Initialize(new StreamWriter(stream), settings);
        }

        /// <summary>
        /// Initializes the writer state.
        /// </summary>
        /// <param name="writer">The text writer to use to store the JSON.</param>
        /// <param name="settings">The JSON writer settings.</param>
        private void Initialize(TextWriter writer, JsonWriterSettings settings = null)
        {
            _settings = settings == null ? new JsonWriterSettings() : settings;

            _writer = writer;
            _nestedStates = new Stack<JsonWriterStates>(_settings.InitialStackSize);
            // A None entry at the bottom of the stack lets the outermost end call pop.
            _nestedStates.Push(JsonWriterStates.None);

            // The root starts in Value, so any single value or container may be written first.
            _state = JsonWriterStates.Value;
            // The first item in any container is written without a leading comma.
            _skipSeperator = true;
        }

        #endregion

        #region Write Methods

        /// <summary> Gets the text written so far. </summary>
        public string GetCurrentStringValue()
        {
            // This returns the JSON only when the underlying writer is a StringWriter; for a
            // stream it is the writer's type name.
            return _writer.ToString();
        }

        /// <summary> Writes an array start character </summary>
        public void WriteStartArray()
        {
            // Ensure valid state and create a new context.
            EnsureState(JsonWriterStates.Value | JsonWriterStates.Array);
            EnsureSeperator();
            _writer.Write(_arrayStart);
            // Saves Value, Array or Member so that the end call can restore the enclosing context.
            _nestedStates.Push(_state);
            _state = JsonWriterStates.Array;
            _skipSeperator = true;
        }

        /// <summary> Writes an array end character </summary>
        public void WriteEndArray()
        {
            EnsureState(JsonWriterStates.Array);
            _writer.Write(_arrayEnd);
            // When the container was the value of a named member, the popped state is Value,
            // pushed by WriteName. A second pop returns to the enclosing Member.
            _state = _nestedStates.Pop();

            // In the specific case when the member doesn't have a value.
            if (_state == JsonWriterStates.Value)
                _state = _nestedStates.Pop();

            // A container just closed, so the next sibling needs a comma.
            _skipSeperator = false;
        }

        /// <summary> Writes an object start character </summary>
        public void WriteStartObject()
        {
            // Ensure valid state and create a new context.
            EnsureState(JsonWriterStates.Value | JsonWriterStates.Array);
            EnsureSeperator();
            _writer.Write(_objectStart);
            _nestedStates.Push(_state);
            // Objects begin in Member, so only WriteName or WriteEndObject are allowed next.
            _state = JsonWriterStates.Member;
            _skipSeperator = true;
        }

        /// <summary>
        /// Closes the current object. Throws when the writer is not inside an object expecting a
        /// name.
        /// </summary>
        public void WriteEndObject()
        {
            EnsureState(JsonWriterStates.Member);
            _writer.Write(_objectEnd);
            _state = _nestedStates.Pop();

            // In the specific case when the member doesn't have a value.
            if (_state == JsonWriterStates.Value)
                _state = _nestedStates.Pop();
            _skipSeperator = false;
        }

        /// <summary>
        /// Writes the quoted, escaped name and ':', then switches to Value. The Member state is
        /// pushed and restored by the next value or container.
        /// </summary>
        public void WriteName(string name)
        {
            EnsureState(JsonWriterStates.Member);
            EnsureSeperator();
            WriteEscaptedString(name);
            _writer.Write(_nameSeperator);
            // The next value pops this entry back off, returning the writer to Member.
            _nestedStates.Push(_state);
            _state = JsonWriterStates.Value;
        }

        public void WriteValue(string value)
        {
            EnsureState(JsonWriterStates.Value | JsonWriterStates.Array);
            EnsureSeperator();
            if (value == null)
                _writer.Write(_null);
            else
                WriteEscaptedString(value);
            
            // After a member's value or a root value the previous context is restored. Inside an
            // array the state stays Array and no pop happens.
            if (_state == JsonWriterStates.Value)
                _state = _nestedStates.Pop();
        }

        public void WriteValue(byte value)
        {
            EnsureState(JsonWriterStates.Value | JsonWriterStates.Array);
            EnsureSeperator();
            _writer.Write(value.ToString(null, CultureInfo.InvariantCulture));
            if (_state == JsonWriterStates.Value)
                _state = _nestedStates.Pop();
        }

        public void WriteValue(sbyte value)
        {
            EnsureState(JsonWriterStates.Value | JsonWriterStates.Array);
            EnsureSeperator();
            _writer.Write(value.ToString(null, CultureInfo.InvariantCulture));
            if (_state == JsonWriterStates.Value)
                _state = _nestedStates.Pop();
        }

        public void WriteValue(uint value)
        {
            EnsureState(JsonWriterStates.Value | JsonWriterStates.Array);
            EnsureSeperator();
            _writer.Write(value.ToString(null, CultureInfo.InvariantCulture));

            if (_state == JsonWriterStates.Value)
                _state = _nestedStates.Pop();
        }

        public void WriteValue(int value)
        {
            EnsureState(JsonWriterStates.Value | JsonWriterStates.Array);
            EnsureSeperator();
            _writer.Write(value.ToString(null, CultureInfo.InvariantCulture));

            if (_state == JsonWriterStates.Value)
                _state = _nestedStates.Pop();
        }

        public void WriteValue(ulong value)
        {
            EnsureState(JsonWriterStates.Value | JsonWriterStates.Array);
            EnsureSeperator();
            _writer.Write(value.ToString(null, CultureInfo.InvariantCulture));

            if (_state == JsonWriterStates.Value)
                _state = _nestedStates.Pop();
        }

        public void WriteValue(long value)
        {
            EnsureState(JsonWriterStates.Value | JsonWriterStates.Array);
            EnsureSeperator();
            _writer.Write(value.ToString(null, CultureInfo.InvariantCulture));

            if (_state == JsonWriterStates.Value)
                _state = _nestedStates.Pop();
        }

        public void WriteValue(bool value)
        {
            EnsureState(JsonWriterStates.Value | JsonWriterStates.Array);
            EnsureSeperator();
            _writer.Write(value ? _true : _false);

            if (_state == JsonWriterStates.Value)
                _state = _nestedStates.Pop();
        }

        public void WriteValue(double value)
        {
            EnsureState(JsonWriterStates.Value | JsonWriterStates.Array);
            EnsureSeperator();
            // A double written as NaN or Infinity is output as that text, which is not a JSON
            // number.
            _writer.Write(value.ToString(null, CultureInfo.InvariantCulture));

            if (_state == JsonWriterStates.Value)
                _state = _nestedStates.Pop();
        }

        public void WriteValue(decimal value)
        {
            EnsureState(JsonWriterStates.Value | JsonWriterStates.Array);
            EnsureSeperator();
            _writer.Write(value.ToString(null, CultureInfo.InvariantCulture));

            if (_state == JsonWriterStates.Value)
                _state = _nestedStates.Pop();
        }

        /// <summary>
        /// Writes the JSON literal null.
        /// </summary>
        public void WriteValue()
        {
            EnsureState(JsonWriterStates.Value | JsonWriterStates.Array);
            EnsureSeperator();
            _writer.Write(_null);

            if (_state == JsonWriterStates.Value)
                _state = _nestedStates.Pop();
        }

        public void WriteNameValue(string name, string value)
        {
            WriteName(name);
            WriteValue(value);
        }

        public void WriteNameValue(string name, int value)
        {
            WriteName(name);
            WriteValue(value);
        }

        public void WriteNameValue(string name, bool value)
        {
            WriteName(name);
            WriteValue(value);
        }

        public void WriteNameValue(string name)
        {
            WriteName(name);
            WriteValue();
        }

        private void EnsureState(JsonWriterStates validStates)
        {
            // validStates is a flag mask, so a state passes when it shares any bit with it.
            if ((_state & validStates) == JsonWriterStates.None)
                throw new JsonWriterInvalidStateException(_state, validStates);
        }

        private void EnsureSeperator()
        {
            // Commas are only needed between items in arrays and objects. A member's value after
            // ':' never gets one.
            if (_state == JsonWriterStates.Array || _state == JsonWriterStates.Member)
            {
                if (_skipSeperator)
                {
                    _skipSeperator = false;
                    return;
                }

                _writer.Write(_valueSeperator);
            }
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Converts a name to be converted from Proper Case to camelCase.
        /// </summary>
        /// <param name="properCase">The Proper Case version of the name.</param>
        /// <returns>The camelCase version of the name.</returns>
        public static string ToCamelCase(string properCase)
        {
            // Only the first character is lowered, using the current culture; "FirstName" becomes
            // "firstName". An empty string throws ArgumentOutOfRangeException.
            return properCase.Substring(0, 1).ToLower() + properCase.Substring(1);
        }

        /// <summary>
        /// Writes a value out and escapes any necessary characters.
        /// </summary>
        /// <param name="value">The value to write.</param>
        private void WriteEscaptedString(string value)
        {
            _writer.Write(_qoute);
            foreach (char c in value)
            {
                // Printable characters are written as they are, except for the quote and backslash
                // characters, which get a backslash before them.
                if (c >= ' ')
                {
                    if (c == _qoute || c == '\\')
                        _writer.Write('\\');
                    _writer.Write(c);
                    continue;
                }

                switch (c)
                {
                    case '\b':
                        _writer.Write("\\b");
                        break;
                    case '\f':
                        _writer.Write("\\f");
                        break;
                    case '\n':
                        _writer.Write("\\n");
                        break;
                    case '\r':
                        _writer.Write("\\r");
                        break;
                    case '\t':
                        _writer.Write("\\t");
                        break;
                    default:
                        _writer.Write('\\');
                        _writer.Write('u');
                        _writer.Write('0');
                        _writer.Write('0');
                        _writer.Write(((c & 0xF0) >> 4).ToString("x", CultureInfo.InvariantCulture));
                        _writer.Write((c & 0xF).ToString("x", CultureInfo.InvariantCulture));
                        break;
                }
            }
            _writer.Write(_qoute);
        }
        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Only flushes a writer this class created. Nothing is closed or disposed.
        /// </summary>
        public void Dispose()
        {
            if (_ownWriter && _writer != null)
                _writer.Flush();
        }
        #endregion
    }
}
