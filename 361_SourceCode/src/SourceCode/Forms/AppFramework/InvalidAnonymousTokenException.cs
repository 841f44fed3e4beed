using System;
using Resources;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// The exception that is thrown when an anonymous token was expected but an invalid token, or not an anonymous token, was received
    /// </summary>
    public class InvalidAnonymousTokenException : UnauthorizedAccessException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidAnonymousTokenException"/> class
        /// </summary>
        public InvalidAnonymousTokenException()
            : base(RuntimeMessages.AnonymousTokenInvalid)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidAnonymousTokenException"/> class
        /// </summary>
        /// <param name="message">The message description of the exception</param>
        public InvalidAnonymousTokenException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidAnonymousTokenException"/> class
        /// </summary>
        /// <param name="message">The message description of the exception</param>
        /// <param name="innerException">An inner exception that caused this exception</param>
        public InvalidAnonymousTokenException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
