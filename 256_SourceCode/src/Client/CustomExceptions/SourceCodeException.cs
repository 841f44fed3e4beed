/*
 * Serializable exception for client errors, with the three usual constructors: empty, message
 * only, and message with inner exception.
 */
using System;

namespace SourceCode.Client.CustomExceptions
{
    [Serializable]
    public class SourceCodeException : Exception
    {
        public SourceCodeException() { }
        public SourceCodeException(string messageFormat) : base(messageFormat) { }
        public SourceCodeException(string messageFormat, Exception exception) : base(messageFormat, exception) { }
    }
}
