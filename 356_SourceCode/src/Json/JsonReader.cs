using System;

namespace SourceCode.Json
{
    /// <summary>
    /// Json reader exception.
    /// </summary>
    [Serializable]
    public class JsonReaderException : JsonException
    {
        /// <summary>
        /// Creates a new <see cref="JsonReaderException"/> instance.
        /// </summary>
        /// <param name="found">The found type.</param>
        /// <param name="expected">The excpected type.</param>
        public JsonReaderException(JsonReaderTypes found, JsonReaderTypes expected) : base(string.Format(Resources.JsonUnexpectedTypeRead, found, expected))
        {
        }

        /// <summary>
        /// Create a new <see cref="JsonReaderException"/> instance.
        /// </summary>
        /// <param name="found">The found character.</param>
        public JsonReaderException(int found) : base(string.Format(Resources.JsonInvalidCharacterRead, char.ConvertFromUtf32(found), found.ToString("x")))
        {
        }

        /// <summary>
        /// Create a new <see cref="JsonReaderException"/> instance.
        /// </summary>
        /// <param name="found">The found character.</param>
        /// <param name="expected">The expected character.</param>
        public JsonReaderException(int found, int expected) : base(string.Format(Resources.JsonUnexpectedCharacterRead, char.ConvertFromUtf32(found), found.ToString("x"), char.ConvertFromUtf32(expected), expected.ToString("x")))
        {
        }
    }

    /// <summary>
    /// A Json reader exception about an invalid escape character.
    /// </summary>
    [Serializable]
    public class JsonReaderInvalidEscapeCharacterException : JsonException
    {
        /// <summary>
        /// Thrown when a backslash inside a string is followed by a character that is not a
        /// recognised JSON escape.
        /// </summary>
        public JsonReaderInvalidEscapeCharacterException(int found)
            : base(
                string.Format(Resources.JsonInvalidEscapeCharacterRead, char.ConvertFromUtf32(found),
                    found.ToString("x")))
        {
        }
    }
}
