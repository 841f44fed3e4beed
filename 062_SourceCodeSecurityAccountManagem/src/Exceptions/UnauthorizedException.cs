/*
 * Defines a serializable exception for an unauthorized operation, with only the standard message
 * and inner-exception constructors and no extra state.
 */
using System;
using System.Runtime.Serialization;

namespace SourceCode.Security.AccountManagement.Exceptions
{
	[Serializable()]
    public class UnauthorizedException : System.Exception
    {
        public UnauthorizedException() : base() { }
        public UnauthorizedException(string message) : base(message) { }
        public UnauthorizedException(string message, System.Exception inner) : base(message, inner) { }

        /// <summary>
        /// Needed so that deserialization can restore the exception's stored data.
        /// </summary>
        protected UnauthorizedException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
