/*
 * Defines a serializable exception for a user that does not exist, with only the standard message
 * and inner-exception constructors and no extra state.
 */
using System;
using System.Runtime.Serialization;

namespace SourceCode.Security.AccountManagement.Exceptions
{
	[Serializable()]
    public class UserNotExistsException : System.Exception
    {
        public UserNotExistsException() : base() { }
        public UserNotExistsException(string message) : base(message) { }
        public UserNotExistsException(string message, System.Exception inner) : base(message, inner) { }

        /// <summary>
        /// Needed so that deserialization can restore the exception's stored data.
        /// </summary>
        protected UserNotExistsException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
