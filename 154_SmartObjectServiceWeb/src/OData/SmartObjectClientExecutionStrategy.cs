using System;
using System.Linq;
using System.Security;
using System.Web.Http;
using System.Web.Http.OData.Query;
using System.Web.Mvc;
using Microsoft.Data.Edm;
using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Models;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common.Extensions;

namespace SmartObjectService.Web.OData
{
    /// <summary>
    /// Translates OData query options into a server filter once, in the constructor, and reuses
    /// that filter for every list execution made by this instance.
    /// </summary>
    internal class SmartObjectClientExecutionStrategy : ISmartObjectExecutionStrategy
    {
        #region Constructors

        /// <summary>
        /// Constructs a SmartObject execution strategy using OData Query Options in context
        /// </summary>
        /// <param name="options">The context of a query that can include paging, filtering and with such that
        /// will need to be translated</param>
        public SmartObjectClientExecutionStrategy(ODataQueryOptions options)
        {
            // The server context is resolved through Web API first and through MVC when Web API
            // yields nothing.
            _server = GlobalConfiguration.Configuration.DependencyResolver.
                                                         GetService(typeof (ISmartObjectServerContext)) as ISmartObjectServerContext ??
                                                         DependencyResolver.Current.GetService<ISmartObjectServerContext>();

            var filterMapper = new SmartObjectFilterMapper(options);
            // GetFilter always returns a ClientServerExecutionFilter, so this cast is not null.
            // Its Filter is null when the query carries no $filter.
            _filterOptions = filterMapper.GetFilter() as ClientServerExecutionFilter;

        }

        #endregion

        #region Data Members
        private readonly ClientServerExecutionFilter _filterOptions;
        private ISmartObjectServerContext _server;
        #endregion

        #region Interface Implementation
        /// <summary>
        /// Executes the method on the Smart Object and return a 
        /// list of Smart Object Records.
        /// </summary>
        /// <param name="smartObject">The Smart Object containing the method to execute</param>
        /// <returns>A QueryResult instance containing the Smart Objects in an enumerable collection</returns>
        public virtual QueryResult<SmartObjectFacade> ExecuteList(SmartObject smartObject)
        {
            return ExecuteList(smartObject, null);
        }

        /// <summary>
        /// Executes the method on the Smart Object and return a 
        /// list of Smart Object Records.
        /// </summary>
        /// <param name="smartObject">The Smart Object containing the method to execute</param>
        /// <param name="entityType">The entity type of the Smart Object</param>
        /// <returns>A QueryResult instance containing the Smart Objects in an enumerable collection</returns>
        public virtual QueryResult<SmartObjectFacade> ExecuteList(SmartObject smartObject, IEdmEntityType entityType)
        {
            if (smartObject == null)
                throw new ArgumentNullException("smartObject");

            var method = smartObject.GetListMethod();
            // The translated filter is attached to the list method itself, so the server applies
            // it; a null value means no filtering.
            method.Filter = _filterOptions.Filter;
            
            string methodName = method.Name;
            smartObject.MethodToExecute = methodName;


            // If an entity type is passed in and no filter is set, order the results by the entity key
            if ((null != entityType) && (null == _filterOptions.Filter))
            {
                // Only the first declared key is used. FirstOrDefault would give null for an
                // entity type with no key, and reading Name would then throw.
                string keyName = entityType.DeclaredKey.FirstOrDefault().Name;

                // Find the key property and order by it when it is returned
                foreach (var prop in smartObject.Properties)
                {
                    if (prop.Name.Equals(keyName))
                    {
                        // Ordering is added only when the key is a returned property; otherwise
                        // the results keep the server's order.
                        if (!method.ReturnProperties.Contains(prop))
                            break;
                        else
                        {
                            method.OrderBy.Add(method.ReturnProperties[keyName], OrderByDirection.Ascending);
                            break;
                        }
                    }                    
                }
            }

            try
            {
                // The filter object also carries SkippedRecords, so the server can apply $skip.
                return _server.ExecuteList(smartObject, _filterOptions);
            }
            catch (SecurityException ex)
            when (ex.IsAuthorizationFailure())
            {
                // Only authorization failures are rewrapped with the object and List context;
                // other security errors pass through unchanged.
                throw ExceptionHelper.SmartObjectAuthorization(ex, smartObject, MethodType.List);
            }
        }

        /// <summary>
        /// Executes the read method on the Smart Object and return a 
        /// single Smart Object Record usually one that is strictly typed.
        /// </summary>
        /// <param name="smartObject">The Smart Object to read</param>
        /// <param name="key">The key to filter the read operation to</param>
        /// <param name="entityType">The entity type of the smart object</param>
        /// <returns>A Smart Object record containing the Smart Object record with the matching key</returns>
        public virtual SmartObjectFacade ExecuteRead(SmartObject smartObject, object key, IEdmEntityType entityType)
        {
            if (smartObject == null)
                throw new ArgumentNullException("smartObject");
            if (entityType == null)
                throw new ArgumentNullException("entityType");

            SmartMethod method = smartObject.GetDefaultReadMethod();
            smartObject.MethodToExecute = method.Name;

            IEdmStructuralProperty keyProperty = entityType.DeclaredKey.FirstOrDefault();
            if (keyProperty == null)
                throw ExceptionHelper.MissingEntityKey(entityType);
            
            // The EDM key name is converted to its SmartObject field name before it is matched
            // against input properties.
            string keyName = keyProperty.Name.AsSmartObjectField();

            
            // A method with no input property collection skips this check, and the key is still
            // set.
            if ((null != method.InputProperties) &&
                (!method.InputProperties.Contains(keyName)))
                throw ExceptionHelper.PrimaryKeyMismatchInputProperty();

            smartObject.SetInputPropertyValue(keyName, key);

            try
            {
                // The server context is resolved again on each call instead of using a stored
                // field.
                var serverExec = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectServerContext)) as ISmartObjectServerContext ??
                                 DependencyResolver.Current.GetService<ISmartObjectServerContext>();

                var result = serverExec.ExecuteScalar(smartObject);
                // An empty result is reported as not found rather than returned as an empty
                // facade.
                if (result.IsEmpty)
                    throw ExceptionHelper.EntityNotFound(result.Name);

                return SmartObjectFacade.Create(result);
            }
            catch (SecurityException ex)
                when (ex.IsAuthorizationFailure())
            {
                throw ExceptionHelper.SmartObjectAuthorization(ex, smartObject, MethodType.Read);
            }
        }

        #endregion
    }
}
