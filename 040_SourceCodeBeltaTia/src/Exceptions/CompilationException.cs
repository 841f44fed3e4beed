/*
 * Defines an exception type that adds nothing to Exception: its four constructors pass straight to
 * the base, and the protected SerializationInfo constructor lets a serialized instance be
 * restored.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace SourceCode.BeltaTia.Exceptions
{
    [Serializable]
    public class CompilationException : Exception
    {
        public CompilationException()
        {
        }

        public CompilationException(string message) : base(message)
        {
        }

        public CompilationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected CompilationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
