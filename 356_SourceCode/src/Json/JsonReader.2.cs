/*
 * Reads JSON text from a TextReader one token at a time, as a pull reader. Read skips whitespace
 * and separators, records the kind of the next token in _state and keeps its text or value in the
 * temporary fields. The typed Read* methods check that kind with EnsureState, take the value and
 * call Read, so the reader then sits on the following token. A fresh reader has kind None, so Read
 * must be called once before any typed method. A stack of container kinds lets a quoted string
 * inside an object be told apart as a field name or a value.
 */
#region Imports
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
#endregion

namespace SourceCode.Json
{
    public class JsonReader : IDisposable
    {
        #region Statics

        private const string _true = "true";
        private const string _false = "false";
        private const string _null = "null";

        #endregion

        #region Constants

        private const char _arrayStart = '[';
        private const char _arrayEnd = ']';
        private const char _objectStart = '{';
        private const char _objectEnd = '}';
        private const char _propertySeperator = ':';
        private const char _valueSeperator = ',';
        private const char _qoute = '"';

        #endregion

        #region Members
        /// <summary>
        /// Kind of the token the reader is positioned on; it is None before the first Read and
        /// after the end of input.
        /// </summary>
        private JsonReaderTypes _state;
        /// <summary>
        /// Container the reader is inside: Object, Array, or None at the root; it decides whether a
        /// quoted string can be a field name.
        /// </summary>
        private JsonReaderState _currentState;
        /// <summary>
        /// Container kinds of the enclosing levels, pushed on each opening bracket and popped on
        /// each closing one.
        /// </summary>
        private Stack<JsonReaderState> _nestedStates;
        private TextReader _reader;
        private JsonReaderSettings _settings;
        #endregion

        #region Temporary storage
        /// <summary>
        /// Last character code taken from the reader, kept as an int so that -1 can mark the end of
        /// input.
        /// </summary>
        private int _last;
        private bool _lastBoolean;
        /// <summary>
        /// Each of these holds the payload of the current token and is only meaningful while _state
        /// is the kind that set it; otherwise it keeps its old value.
        /// </summary>
        private string _lastString;
        private string _lastNumber;
        #endregion

        public JsonReaderTypes JsonType { get { return _state; } }

        public JsonReaderSettings Settings { get { return _settings; } }

        public JsonReader(string value, JsonReaderSettings settings = null)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            Initialize(new StringReader(value), settings);
        }

        public JsonReader(TextReader reader, JsonReaderSettings settings = null)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            Initialize(reader, settings);
        }

        public JsonReader(Stream stream, JsonReaderSettings settings = null)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            // StreamReader uses UTF-8 unless a byte order mark names another encoding.
            Initialize(new StreamReader(stream), settings);
        }

        private void Initialize(TextReader reader, JsonReaderSettings settings = null)
        {
            // Missing settings fall back to a new JsonReaderSettings, whose InitialStackSize is
            // zero unless it is set; that value only pre-sizes the stack.
            _settings = (settings == null) ? new JsonReaderSettings() : settings;
            _state = JsonReaderTypes.None;
            _currentState = JsonReaderState.None;
            _nestedStates = new Stack<JsonReaderState>(_settings.InitialStackSize);
            // A None entry is placed at the bottom of the stack before any container is entered.
            _nestedStates.Push(_currentState);
            _reader = reader;
        }

        #region ReadCommands

        public void ReadStartArray()
        {
            EnsureState(JsonReaderTypes.ArrayStart);
            Read();
        }

        public void ReadEndArray()
        {
            EnsureState(JsonReaderTypes.ArrayEnd);
            Read();
        }

        public void ReadStartObject()
        {
            EnsureState(JsonReaderTypes.ObjectStart);
            Read();
        }

        public void ReadEndObject()
        {
            EnsureState(JsonReaderTypes.ObjectEnd);
            Read();
        }

        /// <summary>
        /// Returns the name captured with the FieldName token and then advances; after a field
        /// name, Read passes the colon, so the reader ends on the field's value.
        /// </summary>
        public string ReadName()
        {
            EnsureState(JsonReaderTypes.FieldName);
            string toReturn = _lastString;
            Read();
            return toReturn;
        }

        public void ReadNull()
        {
            EnsureState(JsonReaderTypes.Null);
            Read();
        }

        public bool ReadBoolean()
        {
            EnsureState(JsonReaderTypes.Boolean);
            bool toReturn = _lastBoolean;
            Read();
            return toReturn;
        }

        /// <summary>
        /// A null literal is accepted here too and returned as null, so an optional string needs no
        /// separate ReadNull call.
        /// </summary>
        public string ReadString()
        {
            string toReturn;
            if (JsonType == JsonReaderTypes.Null)
                toReturn = null;
            else
            {
                EnsureState(JsonReaderTypes.String);
                toReturn = _lastString;
            }
            Read();
            return toReturn;
        }

        /// <summary>
        /// Returns the number exactly as written, e.g. "-1.5e3"; the typed variants below parse
        /// this text.
        /// </summary>
        public string ReadNumberAsString()
        {
            EnsureState(JsonReaderTypes.Number);
            string toReturn = _lastNumber;
            Read();
            return toReturn;
        }

        public decimal ReadNumberAsDecimal()
        {
            return decimal.Parse(ReadNumberAsString(), CultureInfo.InvariantCulture);
        }

        public sbyte ReadNumberAsSByte()
        {
            return sbyte.Parse(ReadNumberAsString(), CultureInfo.InvariantCulture);
        }

        public byte ReadNumberAsByte()
        {
            return byte.Parse(ReadNumberAsString(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// int.Parse with the invariant culture and the default integer style rejects a fraction or
        /// an exponent, so "1.5" or "1e3" raises FormatException, and text out of range raises
        /// OverflowException.
        /// </summary>
        public int ReadNumberAsInt32()
        {
            return int.Parse(ReadNumberAsString(), CultureInfo.InvariantCulture);
        }

        public uint ReadNumberAsUInt32()
        {
            return uint.Parse(ReadNumberAsString(), CultureInfo.InvariantCulture);
        }

        public long ReadNumberAsInt64()
        {
            return long.Parse(ReadNumberAsString(), CultureInfo.InvariantCulture);
        }

        public ulong ReadNumberAsUInt64()
        {
            return ulong.Parse(ReadNumberAsString(), CultureInfo.InvariantCulture);
        }

        public double ReadNumberAsDouble()
        {
            // The double parse accepts the exponent forms that ReadAsNumber collects, e.g. "1e3"
            // gives 1000.
            return double.Parse(ReadNumberAsString(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Continues to read the next character in the stream.
        /// </summary>
        /// <returns>True if the stream still has more character, false if the end of the stream was reached.</returns>
        public bool Read()
        {
            // Remember we have the last state so methods can just check the types and not worry about going back in the stream to do checks.
            switch (_state)
            {
                // This is the outer switch's only label, so the body runs on every call whatever
                // the previous kind was.
                default:
                    // Every code up to 32 is skipped, which covers the space and all control
                    // characters, including tabs and line breaks.
                    do
                    {
                        _last = _reader.Read();
                        // End of input resets the kind to None, which also makes the typed Read*
                        // methods throw from then on.
                        if (_last == -1)
                        {
                            _state = JsonReaderTypes.None;
                            return false;
                        }
                    } while (_last <= 32);

                    switch (_last)
                    {
                        // An opening bracket saves the current container kind before switching to
                        // the new one, so the matching close can restore it.
                        case _arrayStart:
                            _nestedStates.Push(_currentState);
                            _currentState = JsonReaderState.Array;
                            _state = JsonReaderTypes.ArrayStart;
                            break;

                        // A closing bracket restores the enclosing container kind from the stack.
                        case _arrayEnd:
                            _currentState = _nestedStates.Pop();
                            _state = JsonReaderTypes.ArrayEnd;
                            break;

                        case _objectStart:
                            _nestedStates.Push(_currentState);
                            _currentState = JsonReaderState.Object;
                            _state = JsonReaderTypes.ObjectStart;
                            break;

                        case _objectEnd:
                            _currentState = _nestedStates.Pop();
                            _state = JsonReaderTypes.ObjectEnd;
                            break;

                        // The colon marks the next quoted string as a value, not a name; the
                        // recursive call then reads that value, so the colon itself is never
                        // reported.
                        case _propertySeperator:
                            _state = JsonReaderTypes.FieldValue;
                            return Read(); // Just a recursive skip of the seperator.

                        // Commas are not reported as tokens; the reader moves straight on to the
                        // next name or item.
                        case _valueSeperator:
                            return Read(); // Make sure we skip this one and read the next character.

                        // Trace for {"a":"b"}: the first quote comes right after ObjectStart
                        // inside an object, so it is a FieldName. After the colon the kind is
                        // FieldValue, so the next quote gives a String. After a comma the kind is
                        // String rather than FieldValue, so the following quote is again a name.
                        case _qoute:
                            if (_currentState == JsonReaderState.Object && _state != JsonReaderTypes.FieldValue)
                                _state = JsonReaderTypes.FieldName;
                            else
                                _state = JsonReaderTypes.String;

                            _lastString = ReadAsString();
                            break;

                        // The first letter selects the literal, and ReadAsLiteral checks the
                        // remaining letters.
                        case 'n':
                            ReadAsLiteral(_null);
                            _state = JsonReaderTypes.Null;
                            break;

                        case 't':
                            ReadAsLiteral(_true);
                            _state = JsonReaderTypes.Boolean;
                            _lastBoolean = true;
                            break;

                        case 'f':
                            ReadAsLiteral(_false);
                            _state = JsonReaderTypes.Boolean;
                            _lastBoolean = false;
                            break;

                        default:
                            // A digit, a minus sign or a dot starts a number, and ReadAsNumber
                            // gathers the rest.
                            if ((_last >= '0' && _last <= '9') || _last == '-' || _last == '.')
                            {
                                _state = JsonReaderTypes.Number;
                                _lastNumber = ReadAsNumber();
                                break;
                            }

                            // Any other character cannot start a token and is reported with its
                            // code.
                            throw new JsonReaderException(_last);
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Walks forward token by token, at any depth, until it finds a field name equal to name
        /// under an ordinal, case-sensitive comparison. It then leaves the reader on that field's
        /// value and returns true, or returns false at the end of input. For a name that does not
        /// match, ReadName has already moved to the value, so the loop's Read moves one token
        /// further.
        /// </summary>
        public bool ReadToField(string name)
        {
            do
            {
                if (JsonType == JsonReaderTypes.FieldName && String.Equals(ReadName(), name, StringComparison.Ordinal))
                    return true;
            } while (Read());

            return false;
        }

        /// <summary>
        /// Skips the current token together with anything nested in it and ends on the token after
        /// it. Trace for [1,2]: depth is 1 at '[', stays 1 at both numbers and drops to 0 at ']',
        /// and the final Read moves past ']' before the loop ends. On a scalar, depth stays 0 and
        /// only one Read is made.
        /// </summary>
        public void Skip()
        {
            int depth = 0;
            do
            {
                switch (JsonType)
                {
                    case JsonReaderTypes.ArrayStart:
                    case JsonReaderTypes.ObjectStart:
                        depth++;
                        break;
                    case JsonReaderTypes.ArrayEnd:
                    case JsonReaderTypes.ObjectEnd:
                        depth--;
                        break;
                }
            } while (Read() && depth > 0);
        }

        #endregion

        #region Helpers

        #region ReadAs Methods

        /// <summary>
        /// Called with _last holding the first letter; reads the remaining letters one by one and
        /// throws at the first mismatch, so "nulx" fails at 'x' where 'l' is expected.
        /// </summary>
        private void ReadAsLiteral(string toRead)
        {
            if (_last != toRead[0])
                throw new JsonReaderException(_last, toRead[0]);
            for (int x = 1; x < toRead.Length; x++)
            {
                _last = _reader.Read();
                if (_last != toRead[x])
                    throw new JsonReaderException(_last, toRead[x]);
            }
        }

        /// <summary>
        /// Reads from just after an opening quote up to the closing unescaped quote, which is
        /// consumed; the end of input also ends the string with what has been gathered.
        /// </summary>
        private string ReadAsString()
        {
            StringBuilder builder = new StringBuilder();
            int last;
            char[] hex = null;
            while (((last = _reader.Read()) != -1) && last != _qoute)
            {
                if (last == '\\')
                {
                    // Read the next value and see what it matches.
                    last = _reader.Read();
                    switch (last)
                    {
                        // These escapes stand for the character itself, so last is kept unchanged.
                        case '"':
                        case '/':
                        case '\\':
                            break;
                        case 'b':
                            last = '\b';
                            break;
                        case 'f':
                            last = '\f';
                            break;
                        case 'n':
                            last = '\n';
                            break;
                        case 'r':
                            last = '\r';
                            break;
                        case 't':
                            last = '\t';
                            break;
                        case 'u':
                            // Hexadecimal unicode escape code.
                            if (hex == null)
                            {
                                hex = new char[6];
                                hex[0] = '0';
                                hex[1] = 'x';
                            }
                            _reader.Read(hex, 2, 4);
                            last = Convert.ToInt32(new string(hex), 16);
                            break;
                        // Any other escape letter raises
                        // JsonReaderInvalidEscapeCharacterException.
                        default:
                            throw new JsonReaderInvalidEscapeCharacterException(last);
                    }
                }
                if (char.IsHighSurrogate((char)last))
                {
                    int lowCode = _reader.Read();
                    if (lowCode == '\\' && _reader.Peek() == 'u')
                    {
                        // The low half may itself be written as a unicode escape.
                        _reader.Read();
                        char[] digits = new char[4];
                        _reader.Read(digits, 0, 4);
                        lowCode = Convert.ToInt32(new string(digits), 16);
                    }
                    char low = (char)lowCode;
                    // If the next character is not a low surrogate, the high half is dropped and
                    // that character is appended instead.
                    if (!char.IsLowSurrogate(low))
                        last = low;
                    else
                        last = char.ConvertToUtf32((char) last, low);
                }
                builder.Append(char.ConvertFromUtf32(last));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Starts from the character in _last and peeks ahead, so the character that ends the
        /// number stays unread for the next Read; for "12," the text is "12" and the comma is read
        /// next. Digits, e, E, signs and dots are taken in any order, and the text is not checked
        /// here.
        /// </summary>
        private string ReadAsNumber()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(char.ConvertFromUtf32(_last));
            bool loop;
            do
            {
                int next = _reader.Peek();
                loop = (((next >= '0' && next <= '9') || (next == 'e' || next == 'E' || next == '-' || next == '+') || next == '.'));
                if (loop)
                {
                    builder.Append(char.ConvertFromUtf32(next));
                    _last = _reader.Read();
                }
            } while (loop);
            return builder.ToString();
        }

        #endregion

        /// <summary>
        /// Throws JsonReaderException naming both the current kind and the expected kind.
        /// </summary>
        private void EnsureState(JsonReaderTypes expected)
        {
            if (_state != expected)
                throw new JsonReaderException(_state, expected);
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Dispose does nothing, so the underlying reader or stream is left open.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
}
