/*
 * Base for turning stored ODataQueryOptions into an execution filter. Subclasses implement
 * GetFilter and call AssertSyntax to reject malformed queries with a QueryFilterSyntaxException.
 */
using Microsoft.AspNet.OData.Query;

using SmartObjectService.Web.Exceptions;

namespace SmartObjectService.Web.OData
{
    using System.Web.Http;

    using SmartObjectService.Web.DataContexts;

    public abstract class QueryOptionsMapper
    {
        protected readonly ODataQueryOptions _queryOptions;
        public abstract ISmartObjectExecutionFilter GetFilter();

        protected QueryOptionsMapper(ODataQueryOptions options)
        {
            _queryOptions = options;
        }

        /// <summary>
        /// Throws only when condition is false, so callers pass the requirement that must hold.
        /// </summary>
        protected static void AssertSyntax(bool condition, string message)
        {
            if (!condition)
            {
                throw new QueryFilterSyntaxException(message);
            }
        }
    }
}
