using System;

namespace SourceCode.Json
{
    /// <summary>
    /// Represents an exception about an invalid JSON writer state.
    /// </summary>
    [Serializable]
    public class JsonWriterInvalidStateException : JsonException
    {
        /// <summary>
        /// Creates a new <see cref="JsonWriterInvalidStateException"/> instance.
        /// </summary>
        /// <param name="current">The current state.</param>
        /// <param name="allowed">The states allowed to perform the action.</param>
        public JsonWriterInvalidStateException(JsonWriterStates current, JsonWriterStates allowed) : base(string.Format(Resources.InvalidJsonWriterState, current, allowed))
        {
            // Kept on the exception so callers can inspect the states without parsing the message.
            Current = current;
            Allowed = allowed;
        }

        /// <summary>
        /// Gets the current state.
        /// </summary>
        public JsonWriterStates Current { get; private set; }

        /// <summary>
        /// Gets the allowed states.
        /// </summary>
        public JsonWriterStates Allowed { get; private set; }
    }
}
