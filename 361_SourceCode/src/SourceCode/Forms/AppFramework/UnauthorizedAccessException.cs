using System;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// The exception that is thrown when user does not have permission to perform requested operation.
    /// </summary>
    public class UnauthorizedAccessException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnauthorizedAccessException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public UnauthorizedAccessException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnauthorizedAccessException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public UnauthorizedAccessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Derives from this module's UnauthorizedAccessException, not the System one. This lets
    /// OnAuthenticateRequest catch it and return the XML error to AJAX calls.
    /// </summary>
    public class AnonymousTokenExpiredException : UnauthorizedAccessException
    {
        /// <summary>
        /// The default message comes from runtime resources, which controls use to show the expiry
        /// notice.
        /// </summary>
        public AnonymousTokenExpiredException() : base(Resources.RuntimeMessages.AnonymousTokenExpired)
        {
        }

        public AnonymousTokenExpiredException(string message) : base(message)
        {
        }

        public AnonymousTokenExpiredException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
