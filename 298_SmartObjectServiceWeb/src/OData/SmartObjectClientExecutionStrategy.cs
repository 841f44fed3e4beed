namespace SmartObjectService.Web.OData
{
    using System;
    using System.Security;
    using System.Linq;

    using Microsoft.AspNet.OData;
    using Microsoft.AspNet.OData.Query;
    using Microsoft.OData.Edm;

    using SmartObjectService.Web.DataContexts;
    using SmartObjectService.Web.Exceptions;
    using SmartObjectService.Web.Extensions;
    using SmartObjectService.Web.Models;

    using SourceCode.SmartObjects.Client;
    using SourceCode.Web.Api.Common.Extensions;
    using SourceCode.SmartObjects.Client.Filters;
    using System.Web.Http;
    using System.Web.Mvc;

    using Filter = SourceCode.SmartObjects.Client.Filters.Filter;
    using ValueExpression = SourceCode.SmartObjects.Client.Filters.ValueExpression;
    using PropertyExpression = SourceCode.SmartObjects.Client.Filters.PropertyExpression;

    /// <summary>
    /// Executes SmartObject methods against the SmartObject server.
    /// </summary>
    internal class SmartObjectClientExecutionStrategy : ISmartObjectExecutionStrategy
    {
        private readonly ClientServerExecutionFilter _filterOptions;
        private ISmartObjectServerContext _server;

        /// <summary>
        /// Creates a new instance of <see cref="SmartObjectClientExecutionStrategy"/>
        /// </summary>
        /// <param name="options">Odata options</param>
        public SmartObjectClientExecutionStrategy(ODataQueryOptions options)
        {
            // Web API resolver first, MVC resolver as fallback.
            _server = (GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectServerContext)) as ISmartObjectServerContext) ??
                System.Web.Mvc.DependencyResolverExtensions.GetService<ISmartObjectServerContext>(System.Web.Mvc.DependencyResolver.Current);
            // With null options no filter object is created, and _filterOptions stays null.
            if (options != null)
            {
                SmartObjectFilterMapper filterMapper = new SmartObjectFilterMapper(options);
                // The cast yields null if the mapper returns another filter type.
                _filterOptions = filterMapper.GetFilter() as ClientServerExecutionFilter;
            }
        }

        internal SmartObjectClientExecutionStrategy(ISmartObjectServerContext server, ClientServerExecutionFilter filterOptions)
        {
            _server = server;
            _filterOptions = filterOptions;
        }

        /// <summary>
        /// Executes the provided smart object's list method.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <returns>The smart objects returned by the method.</returns>
        public virtual QueryResult<SmartObjectFacade> ExecuteList(SmartObject smartObject)
        {
            //repurpose the method from subclasses, with override its default method logic
            return ExecuteList(smartObject, (IEdmEntityType)null);
        }

        public virtual QueryResult<SmartObjectFacade> ExecuteList(SmartObject smartObject, IEdmEntityType entityType, string providedMethodName = null)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }
            var listMethod = smartObject.GetListMethod(providedMethodName);
            // Overwrites any filter already on the method, including with null when the query has
            // no $filter.
            listMethod.Filter = _filterOptions.Filter;

            // refetch method name due to smartobject.getlistmethod to return the last concrete list method or first non-cached list method
            // this avoids forgeting method chosen, nothing is persitant between requests  
            var methodName = listMethod.Name;
            // The server executes whatever MethodToExecute names, so it must be set on each call.
            smartObject.MethodToExecute = methodName;

            //provides an order if user didnt already
            if (entityType != null && _filterOptions.Filter == null)
            {
                // Only the first declared key is used; with a composite key the other parts do not
                // affect order.
                string key = entityType.DeclaredKey.FirstOrDefault().Name;

                foreach (SmartProperty property in smartObject.Properties)
                {
                    if (property.Name.Equals(key))
                    {
                        if (!listMethod.ReturnProperties.Contains(property))
                        {
                            break;
                        }

                        listMethod.OrderBy.Add(listMethod.ReturnProperties[key], OrderByDirection.ASC);
                        break;
                    }
                }
            }

            try
            {
                // The whole filter object goes to the server, so the skip count travels with it.
                return _server.ExecuteList(smartObject, _filterOptions);
            }
            catch (SecurityException ex) when (ex.IsAuthorizationFailure())
            {
                throw ExceptionHelper.SmartObjectAuthorization(ex, smartObject, MethodType.list);
            }
        }

        /// <summary>
        /// Executes the provided smart object's default read method.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <param name="key">The provided entity key.</param>
        /// <param name="entityType">The target entity type.</param>
        /// <returns>The smart object returned by the method.</returns>
        public virtual SmartObjectFacade ExecuteRead(SmartObject smartObject, object key, IEdmEntityType entityType, string providedMethodName = null)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }
            if (entityType == null)
            {
                throw new ArgumentNullException("entityType");
            }

            var defaultReadMethod = smartObject.GetDefaultReadMethod(providedMethodName);
            smartObject.MethodToExecute = defaultReadMethod.Name;

            // Get the key name and format as SO field
            var property = entityType.DeclaredKey.FirstOrDefault();
            // An entity with no declared key cannot be read by key.
            if (property == null)
            {
                throw ExceptionHelper.MissingEntityKey(entityType);
            }
            // The OData key name is mapped to the SmartObject field name before matching input
            // properties.
            var keyName = property.Name.AsSmartObjectField();

            // If configured SO method "default" doesnt have input properties don't set
            if (defaultReadMethod.InputProperties != null &&
                defaultReadMethod.InputProperties.Contains(keyName) == false)
            {
                throw ExceptionHelper.PrimaryKeyMismatchInputProperty();
            }

            // Set the value of the key
            smartObject.SetInputPropertyValue(keyName, key);
            try
            {
                // Get the result
                SmartObject result = _server.ExecuteScalar(smartObject);

                // An empty result means no record matched the key, so the request is answered as
                // not found.
                if (result.IsEmpty)
                {
                    throw ExceptionHelper.EntityNotFound(result.Name);
                }

                // Wrap the resulting SO in its facade and return
                return SmartObjectFacade.Create(result);
            }
            catch (SecurityException ex) when (ex.IsAuthorizationFailure())
            {
                throw ExceptionHelper.SmartObjectAuthorization(ex, smartObject, MethodType.read);
            }
        }

        /// <summary>
        /// Executes the provided smart object's create method.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <param name="methodName">The name of the method to execute against the smart object.</param>
        /// <param name="entityObject">The changes to apply to the smart object.</param>
        /// <returns>The smart object returned by the method.</returns>
        public virtual SmartObjectFacade ExecuteCreate(SmartObject smartObject, string methodName, IEdmEntityObject entityObject)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            if (string.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentException($"{nameof(methodName)} not provided");
            }

            if (entityObject == null)
            {
                throw new ArgumentNullException("entityObject");
            }

            var method = smartObject.GetSmartMethod(methodName);
            smartObject.MethodToExecute = method.Name;

            // Assign values
            foreach (SmartProperty property in method.InputProperties)
            {
                object propertyValue;
                // Only properties the client actually changed are sent. Unsent inputs keep their
                // existing value, so omitted fields are not cleared. The cast fails for any other
                // IEdmEntityObject implementation.
                if (((EdmEntityObject)entityObject).GetChangedPropertyNames().Contains(property.Name) &&
                    entityObject.TryGetPropertyValue(property.Name, out propertyValue))
                {
                    smartObject.SetInputPropertyValue(property.Name, propertyValue);
                }
            }

            try
            {
                SmartObject result = _server.ExecuteScalar(smartObject);
                // An empty server result gives null, not an empty facade.
                return (result.IsEmpty) ? null : SmartObjectFacade.Create(result);
            }
            catch (SecurityException ex) when (ex.IsAuthorizationFailure())
            {
                throw ExceptionHelper.SmartObjectAuthorization(ex, smartObject, MethodType.create);
            }
        }

        /// <summary>
        /// Executes the provided smart object's save method.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <param name="methodName">The name of the method to execute against the smart object.</param>
        /// <param name="entityObject">The changes to apply to the smart object.</param>
        /// <returns>The smart object returned by the method.</returns>
        public virtual SmartObjectFacade ExecuteSave(SmartObject smartObject, string methodName, IEdmEntityObject entityObject)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            if (string.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentException($"{nameof(methodName)} not provided");
            }

            if (entityObject == null)
            {
                throw new ArgumentNullException("entityObject");
            }

            SmartMethod method = smartObject.GetSmartMethod(methodName);
            smartObject.MethodToExecute = method.Name;

            // Assign values
            foreach (SmartProperty property in method.InputProperties)
            {
                object propertyValue;
                // Same changed-only rule as create, so a partial update touches only fields sent
                // in the request.
                if (((EdmEntityObject)entityObject).GetChangedPropertyNames().Contains(property.Name) &&
                    entityObject.TryGetPropertyValue(property.Name, out propertyValue))
                {
                    smartObject.SetInputPropertyValue(property.Name, propertyValue);
                }
            }

            try
            {
                SmartObject result = _server.ExecuteScalar(smartObject);
                return (result.IsEmpty) ? null : SmartObjectFacade.Create(result);
            }
            catch (SecurityException ex) when (ex.IsAuthorizationFailure())
            {
                throw ExceptionHelper.SmartObjectAuthorization(ex, smartObject, MethodType.update);
            }
        }

        /// <summary>
        /// Executes the provided smart object's delete method.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <param name="methodName">The name of the method to execute against the smart object.</param>
        /// <param name="entityObject">The keys identifying the entity to delete.</param>
        public virtual void ExecuteDelete(SmartObject smartObject, string methodName, IEdmEntityObject entityObject)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            if (string.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentException($"{nameof(methodName)} not provided");
            }

            if (entityObject == null)
            {
                throw new ArgumentNullException("entityObject");
            }

            SmartMethod method = smartObject.GetSmartMethod(methodName);
            smartObject.MethodToExecute = method.Name;

            // Assign values
            foreach (SmartProperty property in method.InputProperties)
            {
                object propertyValue;
                // The key values for delete come from the changed properties, so keys must be
                // present in the entity object.
                if (((EdmEntityObject)entityObject).GetChangedPropertyNames().Contains(property.Name) &&
                    entityObject.TryGetPropertyValue(property.Name, out propertyValue))
                {
                    smartObject.SetInputPropertyValue(property.Name, propertyValue);
                }
            }

            try
            {
                // The result is discarded; a delete that matches nothing raises no error here.
                _server.ExecuteScalar(smartObject);
            }
            catch (SecurityException ex) when (ex.IsAuthorizationFailure())
            {
                throw ExceptionHelper.SmartObjectAuthorization(ex, smartObject, MethodType.delete);
            }
        }

        /// <summary>
        /// Gets a collection of objects based on an OData query.
        /// </summary>
        /// <param name="smartObject">The parent SmartObject containing the association.</param>
        /// <param name="keyName">>The name of the key field.</param>
        /// <param name="keyValue">The parent record's key value.</param>
        /// <returns>A collection of associated objects.</returns>
        public QueryResult<SmartObjectFacade> ExecuteAssociationList(SmartObject smartObject, string keyName, object keyValue)
        {
            throw new NotImplementedException("SmartObjectClientExecutionStrategy.ExecuteAssociationList");
        }

        /// <summary>
        /// Gets a related item based on a parent SmartObject key.
        /// </summary>
        /// <param name="smartObject">The parent SmartObject containing the association.</param>
        /// <param name="keyName">The name of the key field.</param>
        /// <param name="keyValue">The parent record's key value.</param>
        /// <param name="associatedSmartObjectName">The name of the child data entity.</param>
        /// <param name="associatedSelectorKeyName">The key field name to match in the filter.</param>
        /// <param name="associatedFilterKeyName">The key field value to find.</param>
        /// <returns>The smart object returned by the method.</returns>
        public SmartObjectFacade ExecuteAssociationRead(SmartObject smartObject, string keyName, object keyValue, string associatedSmartObjectName, string associatedSelectorKeyName, string associatedFilterKeyName)
        {
            throw new NotImplementedException("SmartObjectClientExecutionStrategy.ExecuteAssociationRead");
        }

        /// <summary>
        /// Gets the supported methods of a <see cref="SmartObject"/>.
        /// </summary>
        /// <param name="smartObject">The smart object to inspect.</param>
        /// <returns>An object-facade wrapping the <see cref="SmartObject"/>'s method list.</returns>
        public virtual SmartObjectMethodList GetMethodList(SmartObject smartObject)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }
            var smartObjectMethods = new SmartObjectMethodList();
            smartObjectMethods.SmartObjectMethods = new System.Collections.Generic.Dictionary<string, string>();
            smartObjectMethods.SmartObjectName = smartObject.Name;
            smartObjectMethods.SmartObjectDisplayName = smartObject.Metadata.DisplayName;

            foreach (SmartMethodBase method in smartObject.AllMethods)
            {
                // display name is returned vs method name since it is possible that we wont get unique names for each method ( e.g typed smartobject )
                smartObjectMethods.SmartObjectMethods.Add(method.Name, method.Metadata.DisplayName);
            }

            return smartObjectMethods;
        }
    }
}
