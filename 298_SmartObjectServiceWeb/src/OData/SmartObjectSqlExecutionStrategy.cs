/*
 * Runs SmartObject list queries as SQL. Each list method builds a filter with
 * SmartObjectSqlQueryMapper.Create from the OData query options and the object, then passes it to
 * the server context's ExecuteSqlQuery. An authorization SecurityException is rethrown as a
 * SmartObject authorization error that names the filter's list method. The server context either
 * comes from the dependency resolvers or is passed in directly, and query options are set only by
 * the options constructor.
 */
using System;
using System.Linq;
using System.Security;
using System.Web.Http;
using System.Web.Mvc;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using Microsoft.OData.Edm;
using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Models;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common.Extensions;

namespace SmartObjectService.Web.OData
{
    internal class SmartObjectSqlExecutionStrategy : ISmartObjectExecutionStrategy
    {
        /// <summary>
        /// Null unless the options constructor set it, so every query reads it with ?. and then
        /// runs without a $top row limit.
        /// </summary>
        private readonly ODataQueryOptions _options = null;
        private ISmartObjectServerContext _server = null;

        /// <summary>
        /// Asks the Web API resolver first and uses MVC's resolver only when that gives null or an
        /// object that fails the as-cast.
        /// </summary>
        public SmartObjectSqlExecutionStrategy()
            : base()
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            _server = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectServerContext)) as ISmartObjectServerContext
                      ?? DependencyResolver.Current.GetService<ISmartObjectServerContext>();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the server context is resolved before the
        /// options are stored.
        /// </summary>
        public SmartObjectSqlExecutionStrategy(ODataQueryOptions options)
            : this()
        {
            _options = options;
        }

        /// <summary>
        /// Uses the given server context without asking either resolver; _options stays null, so
        /// queries from this instance have no row limit.
        /// </summary>
        internal SmartObjectSqlExecutionStrategy(ISmartObjectServerContext server)
        {
            _server = server;
        }
        public virtual QueryResult<SmartObjectFacade> ExecuteList(SmartObject smartObject)
        {
            // Passes a null entity type through to the mapper.
            return ExecuteList(smartObject, null);
        }

        public virtual QueryResult<SmartObjectFacade> ExecuteList(SmartObject smartObject, IEdmEntityType entityType, string providedMethodName = null)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException(nameof(smartObject));
            }

            // The filter is built before the try block so the catch clause can still read its list
            // method name.
            var filter = SmartObjectSqlQueryMapper.Create(_options, smartObject, entityType);
            try
            {
                // _options is null for an instance made without query options, so it is read
                // with ?. here, as in the association methods.
                return _options?.Top != null
                    ? _server.ExecuteSqlQuery(smartObject, filter, _options.Top.Value)
                    : _server.ExecuteSqlQuery(smartObject, filter);
            }
            catch (SecurityException thrownEx) when (thrownEx.IsAuthorizationFailure())
            {
                // Records the list method the filter chose on the SmartObject before wrapping, so
                // the authorization error can name that method.
                smartObject.MethodToExecute = filter?.ListMethodName;
                throw ExceptionHelper.SmartObjectAuthorization(
                    thrownEx,
                    smartObject,
                    MethodType.list);
            }
        }

        public virtual SmartObjectFacade ExecuteRead(SmartObject smartObject, object key, IEdmEntityType entityType, string providedMethodName = null)
        {
            throw new NotImplementedException($@"{nameof(SmartObjectSqlExecutionStrategy)}.{nameof(ExecuteRead)}()");
        }

        public virtual SmartObjectFacade ExecuteCreate(SmartObject smartObject, string methodName, IEdmEntityObject entityObject)
        {
            throw new NotImplementedException($@"{nameof(SmartObjectSqlExecutionStrategy)}.{nameof(ExecuteCreate)}()");
        }

        public virtual SmartObjectFacade ExecuteSave(SmartObject smartObject, string methodName, IEdmEntityObject entityObject)
        {
            throw new NotImplementedException($@"{nameof(SmartObjectSqlExecutionStrategy)}.{nameof(ExecuteSave)}()");
        }

        public virtual void ExecuteDelete(SmartObject smartObject, string methodName, IEdmEntityObject entityObject)
        {
            throw new NotImplementedException($@"{nameof(SmartObjectSqlExecutionStrategy)}.{nameof(ExecuteDelete)}()");
        }

        public virtual SmartObjectMethodList GetMethodList(SmartObject smartObject)
        {
            throw new NotImplementedException($@"{nameof(SmartObjectSqlExecutionStrategy)}.{nameof(GetMethodList)}()");
        }

        public QueryResult<SmartObjectFacade> ExecuteAssociationList(SmartObject smartObject, string keyName, object keyValue)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException(nameof(smartObject));
            }

            // Uses the key name and value to narrow the query to rows linked to one parent.
            var filter = SmartObjectSqlQueryMapper.Create(_options, smartObject, keyName, keyValue);
            try
            {
                // With $top=5 the server gets a limit of 5; without $top the overload with no
                // limit is called.
                return _options?.Top != null
                    ? _server.ExecuteSqlQuery(smartObject, filter, _options.Top.Value)
                    : _server.ExecuteSqlQuery(smartObject, filter);
            }
            catch (SecurityException thrownEx) when (thrownEx.IsAuthorizationFailure())
            {
                smartObject.MethodToExecute = filter?.ListMethodName;
                throw ExceptionHelper.SmartObjectAuthorization(
                    thrownEx,
                    smartObject,
                    MethodType.list);
            }
        }

        public SmartObjectFacade ExecuteAssociationRead(SmartObject smartObject, string keyName, object keyValue, string associatedSmartObjectName, string associatedSelectorKeyName, string associatedFilterKeyName)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException(nameof(smartObject));
            }

            // Also passes the associated object's name and its selector and filter key names so
            // the mapper can build the query.
            var filter = SmartObjectSqlQueryMapper.Create(_options, smartObject, keyName, keyValue, associatedSmartObjectName, associatedSelectorKeyName, associatedFilterKeyName);
            try
            {
                // A limit of 1 is enough because only the first associated row is returned.
                var associatedSmartObject = _server?.ExecuteSqlQuery(smartObject, filter, 1);
                // An empty result gives a new empty SmartObjectFacade instead of null; null comes
                // back only when the server context or its result is null.
                var result = associatedSmartObject?.Items.DefaultIfEmpty(new SmartObjectFacade()).FirstOrDefault();

                return result;
            }
            catch (SecurityException thrownEx) when (thrownEx.IsAuthorizationFailure())
            {
                smartObject.MethodToExecute = filter?.ListMethodName;
                // The error names both the list on this object and the read on the associated
                // object.
                throw ExceptionHelper.SmartObjectAuthorization(
                    thrownEx,
                    smartObject,
                    MethodType.list,
                    associatedSmartObjectName,
                    MethodType.read);
            }
        }
    }
}
