using System.Runtime.Serialization;

namespace SourceCode.Configuration.Interfaces.Exceptions
{
    /// <summary>
    /// The exception that is thrown when a requested variable cannot be found.
    /// </summary>
    [Serializable()]
    public class VariableNotFoundException : System.Exception
    {
        /// <summary>
        /// gets the token of the variable that could not be found
        /// </summary>
        public string VariableToken { get; }

        /// <summary>
        /// Creates new exception instance
        /// </summary>
        /// <param name="variableToken">The token for the variable that could not be found</param>
        public VariableNotFoundException(string variableToken) : base(ExceptionMessages.VariableTokenNotFoundMessage + variableToken)
        {
            // Kept apart from the message so callers can read the missing token without parsing
            // text; the message is the fixed prefix followed directly by the token.
            this.VariableToken = variableToken;
        }

        /// <summary>
        /// Creates new exception instance
        /// </summary>
        /// <param name="message">The message describing the error</param>
        /// <param name="innerException">The exception that caused this exception</param>
        public VariableNotFoundException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Creates new exception instance
        /// </summary>
        public VariableNotFoundException() { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client.
        protected VariableNotFoundException(SerializationInfo serializationInfo,
            StreamingContext streamingContext)
        { }
    }
}
