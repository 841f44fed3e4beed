/*
 * Reports a query node that cannot be handled, naming its node type and name. For example, a null
 * name gives "Query <type> not supported: UNKNOWN".
 */
using System;
using System.Runtime.Serialization;

namespace SmartObjectService.Web.Exceptions
{
    [Serializable]
    public class QueryFilterNotSupportedException : QueryFilterException
    {
        public QueryFilterNotSupportedException(QueryNodeType nodeType, string name) : base(
            $"Query {nodeType:G} not supported:{' '}{name ?? "UNKNOWN"}")
        {
        }


        protected QueryFilterNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
