/*
 * Signals a malformed query filter, carrying only the given message; the protected constructor
 * supports deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace SmartObjectService.Web.Exceptions
{
    [Serializable]
    public class QueryFilterSyntaxException : QueryFilterException
    {
        public QueryFilterSyntaxException(string message) : base(message)
        {
        }

        protected QueryFilterSyntaxException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
