/*
 * Builds SmartObjectContext instances for an EDM entity type. The server context comes from the
 * Web API dependency resolver, with the MVC resolver as fallback. A supplied execution strategy is
 * passed through; otherwise the context picks one from the query options.
 */
using System;
using System.Web.Http;
using System.Web.Http.OData.Query;
using System.Web.Mvc;
using Microsoft.Data.Edm;


namespace SmartObjectService.Web.DataContexts
{
    internal class SmartObjectContextFactory : ISmartObjectContextFactory
    {
        public ISmartObjectContext Create(IEdmEntityType entityType, ODataQueryOptions queryOptions)
        {
            if (entityType == null)
            {
                throw new ArgumentNullException(nameof(entityType));
            }

            // Passing null routes to the overload below, so the strategy is chosen from
            // queryOptions.
            return this.Create(entityType, queryOptions, null);
        }
        public ISmartObjectContext Create(IEdmEntityType entityType, ODataQueryOptions queryOptions, ISmartObjectExecutionStrategy smartObjectExecutionStrategy)
        {
            if (entityType == null)
            {
                throw new ArgumentNullException(nameof(entityType));
            }

            // If the Web API resolver returns null or a service of another type, the MVC resolver
            // is asked instead.
            var serverContext = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectServerContext)) as ISmartObjectServerContext
                ?? DependencyResolver.Current.GetService<ISmartObjectServerContext>();

            if (smartObjectExecutionStrategy == null)
            {
                return new SmartObjectContext(entityType,
                    queryOptions, serverContext);
            }

            return new SmartObjectContext(entityType, serverContext, smartObjectExecutionStrategy);
        }
    }
}
