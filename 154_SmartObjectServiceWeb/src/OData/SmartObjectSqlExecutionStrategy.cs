using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Security;
using System.Web.Http;
using System.Web.Http.OData.Query;
using System.Web.Mvc;
using Microsoft.Data.Edm;
using Microsoft.Data.Edm.Library;
using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Models;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.SmartObjects.Client;

namespace SmartObjectService.Web.OData
{
    internal class SmartObjectSqlExecutionStrategy : ISmartObjectExecutionStrategy
    {
        private readonly ODataQueryOptions _options;
        private ISmartObjectServerContext _server;

        /// <summary>
        /// Prefers the Web API resolver and falls back to the MVC resolver when the former returns
        /// no server context.
        /// </summary>
        public SmartObjectSqlExecutionStrategy()
        {
            // unit test use has a way to inject data contexts
            _server = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectServerContext)) as ISmartObjectServerContext ?? System.Web.Mvc.DependencyResolver.Current.GetService<ISmartObjectServerContext>();
        }

        public SmartObjectSqlExecutionStrategy(ODataQueryOptions options)
            : this()
        {
            // Options may stay null here; ExecuteList reads _options.Top with ?., as the
            // association methods do.
            _options = options;
        }

        public virtual QueryResult<SmartObjectFacade> ExecuteList(SmartObject smartObject)
        {
            return ExecuteList(smartObject, null);
        }

        public virtual QueryResult<SmartObjectFacade> ExecuteList(SmartObject smartObject, IEdmEntityType entityType)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException(nameof(smartObject));
            }

            // The filter is built outside the try, so errors while building it are not mapped to
            // authorization exceptions.
            var filter = SmartObjectSqlQueryMapper.Create(this._options, smartObject, entityType);

            try
            {
                // Dynamically assigning 'top' (max) records we should fetch from static mapping to ensure some performance.
                return _options?.Top != null ? _server.ExecuteSqlQuery(smartObject, filter, _options.Top.Value) : _server.ExecuteSqlQuery(smartObject, filter);


            }
            catch (SecurityException ex) when (ex.IsAuthorizationFailure())
            {
                // NOTE: This overrides the SQL used to call the SO service for logging purposes
                smartObject.MethodToExecute = filter?.ListMethodName;

                // Only authorization failures are translated; other security exceptions propagate
                // unchanged.
                throw ExceptionHelper.SmartObjectAuthorization(ex, smartObject, MethodType.List);
            }
        }

        public virtual SmartObjectFacade ExecuteRead(SmartObject smartObject, object key, IEdmEntityType entityType)
        {
            throw new NotImplementedException($"{nameof(SmartObjectSqlExecutionStrategy)}.{nameof(ExecuteRead)}()");
        }

        public QueryResult<SmartObjectFacade> ExecuteAssociationList(SmartObject smartObject, string keyName, object keyValue)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException(nameof(smartObject));
            }

            // The association filter selects rows of this object whose keyName column equals
            // keyValue.
            var filter = SmartObjectSqlQueryMapper.Create(this._options, smartObject, keyName, keyValue);

            try
            {
                // Dynamically assigning 'top' (max) records we should fetch from static mapping to ensure performance.
                return _options?.Top != null ? _server.ExecuteSqlQuery(smartObject, filter, _options.Top.Value) : _server.ExecuteSqlQuery(smartObject, filter);
            }
            catch (SecurityException ex) when (ex.IsAuthorizationFailure())
            {
                // NOTE: This overrides the SQL used to call the SO service for logging purposes
                smartObject.MethodToExecute = filter?.ListMethodName;

                // Reported as a List failure because association lists run through the list
                // method.
                throw ExceptionHelper.SmartObjectAuthorization(ex, smartObject, MethodType.List);
            }
        }

        public SmartObjectFacade ExecuteAssociationRead(SmartObject smartObject, string keyName, object keyValue, string associatedSmartObjectName, string associatedSelectorKeyName, string associatedFilterKeyName)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException(nameof(smartObject));
            }

            var filter = SmartObjectSqlQueryMapper.Create(this._options, smartObject, keyName, keyValue, associatedSmartObjectName, associatedSelectorKeyName, associatedFilterKeyName);

            try
            {
                // Dynamically assigning 'top' (1) records we should fetch from static mapping to ensure some performance.
                var result = _server?.ExecuteSqlQuery(smartObject, filter, 1);

                // No matching row yields a new empty facade rather than null; null is returned
                // only when no server context was resolved.
                return result?.Items.DefaultIfEmpty(new SmartObjectFacade()).FirstOrDefault();
            }
            catch (SecurityException ex) when (ex.IsAuthorizationFailure())
            {
                // NOTE: This overrides the SQL used to call the SO service for logging purposes
                smartObject.MethodToExecute = filter?.ListMethodName;

                // n.b. Is listing the method used when attempting to read an association
                throw ExceptionHelper.SmartObjectAuthorization(ex, smartObject, MethodType.List, associatedSmartObjectName, MethodType.Read);
            }
        }
    }

    /// <summary>
    /// An SQL filter. This can be passed in as part of an <see cref="ISmartObjectExecutionStrategy"/>.
    /// </summary>
    public class SqlFilter : ISmartObjectExecutionFilter
    {
        /// <summary>
        /// Gets the SQL command to execute.
        /// </summary>
        public string CommandText { get; private set; }

        /// <summary>
        /// Gets the SQL parameters to use.
        /// </summary>
        /// <remarks>
        /// May match 1:1 with <see cref="CommandText"/> (if parameterized) or may be empty depending on how the SQL filter was generated.
        /// </remarks>
        public DbParameter[] DbParameters { get; private set; }

        /// <summary>
        /// The name of the list method that will be run against the SMO (ex: <c>GetProductByID</c>).
        /// </summary>
        public string ListMethodName { get; internal set; }

        /// <summary>
        /// Number of skipped records to pass into the OData XML for nextLink.
        /// </summary>
        public int SkippedRecords
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlFilter" /> class.
        /// </summary>
        /// <param name="cmdText">The command text.</param>
        public SqlFilter(string cmdText, DbParameter[] dbParameters)
        {
            // Both values are stored as given; a null parameter array is not replaced with an
            // empty one.
            this.CommandText = cmdText;
            this.DbParameters = dbParameters;
        }
    }
}
