/*
 * Exception thrown by the filter node setters when an operand has the wrong ExpressionType; it
 * offers the standard exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace SourceCode.Forms.Runtime.Filters
{
    [Serializable]
   public class FilterException : Exception
    {
        public FilterException()
        {
        }

        public FilterException(string message) : base(message)
        {
        }

        public FilterException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Used when a serialized instance is rebuilt.
        /// </summary>
        protected FilterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
