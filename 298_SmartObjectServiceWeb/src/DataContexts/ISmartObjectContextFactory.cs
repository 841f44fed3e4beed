using Microsoft.AspNet.OData.Query;
using Microsoft.OData.Edm;

namespace SmartObjectService.Web.DataContexts
{
    /// <summary>
    /// Interface ISmartObjectContextFactory.
    /// </summary>
    public interface ISmartObjectContextFactory
    {
        /// <summary>
        /// Creates the specified entity type.
        /// </summary>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="queryOptions">The query options.</param>
        /// <returns>ISmartObjectContext.</returns>
        ISmartObjectContext Create(IEdmEntityType entityType, ODataQueryOptions queryOptions);

        /// <summary>
        /// Creates the specified entity type.
        /// </summary>
        /// <param name="entityTypeName">Name of the entity type.</param>
        /// <param name="queryOptions">The query options.</param>
        /// <returns>ISmartObjectContext.</returns>
        ISmartObjectContext Create(string entityTypeName, ODataQueryOptions queryOptions);

        /// <summary>
        /// Creates the specified entity type.
        /// </summary>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="queryOptions">The query options.</param>
        /// <param name="smartObjectExecutionStrategy">The SmartObject execution strategy.</param>
        /// <returns>ISmartObjectContext.</returns>
        ISmartObjectContext Create(IEdmEntityType entityType, ODataQueryOptions queryOptions, ISmartObjectExecutionStrategy smartObjectExecutionStrategy);
    }
}
