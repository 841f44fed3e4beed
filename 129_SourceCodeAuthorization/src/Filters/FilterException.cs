using System;
using System.Runtime.Serialization;

namespace SourceCode.Authorization.Filters
{
    /// <summary>
    /// Used to report exceptions that only occur in the Filters API.
    /// </summary>
    [Serializable]
    public class FilterException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the FilterException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public FilterException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the FilterException class with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected FilterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
