/*
 * Base exception for query filter failures; the unsupported-node and syntax subclasses derive from
 * it, and the protected constructor restores it during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace SmartObjectService.Web.Exceptions
{
    [Serializable]
    public class QueryFilterException : Exception
    {
        public QueryFilterException()
        {
        }

        protected QueryFilterException(string message) : base(message)
        {
        }

        public QueryFilterException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected QueryFilterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
