/*
 * Serves OData requests for SmartObjects. Each action reads the OData path and query options from
 * the request, builds a data context through WebApiConfig.SmartObjectFactory, and runs one
 * operation on it: list, read, create, save, delete, association read or list, or method list. It
 * then turns the returned facade into EDM entity objects. The typed key actions (Int64, String,
 * Guid) box their key and forward it to shared private helpers. An optional "method" query value
 * picks the SmartObject method. Every try block maps failures the same way and disposes the
 * context through using.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;
using Microsoft.AspNet.OData.Routing;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Newtonsoft.Json;
using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Models;
using SmartObjectService.Web.OData;
using SmartObjectService.Web.Properties;
using SourceCode.Hosting.Exceptions;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common.Logging;
using ODataPath = Microsoft.AspNet.OData.Routing.ODataPath;

namespace SmartObjectService.Web.Controllers
{
	public class SmartObjectsServiceController : ODataController
	{
		/// <summary>
		/// Query-string key for the method to run. With ?method=A&amp;method=B, FirstOrDefault
		/// picks A. With no such key, null reaches the context.
		/// </summary>
		private const string MethodToken = "method";

		/// <summary>
		/// Options outside this set, such as $count, make Validate throw in ParseODataQueryOptions.
		/// The last catch then turns that into an unhandled-error response.
		/// </summary>
		private readonly ODataValidationSettings _settings = new ODataValidationSettings
															 {
																 AllowedQueryOptions = AllowedQueryOptions.Top | AllowedQueryOptions.Skip | AllowedQueryOptions.OrderBy | AllowedQueryOptions.Select | AllowedQueryOptions.Filter | AllowedQueryOptions.Expand | AllowedQueryOptions.Format
															 };

		/// <summary>
		/// Each prefix plus a key type name gives an action name below, e.g. GetEntityBy + Guid =
		/// GetEntityByGuid.
		/// </summary>
		public const string EntityActionPrefix = "GetEntityBy";
		public const string AssociatedListActionPrefix = "GetAssociatedListForEntityBy";
		public const string AssociatedItemActionPrefix = "GetAssociatedItemForEntityBy";

		/// <summary>
		/// Lists a whole entity set. Paths that do not match Constants.EntitySetPathTemplate are
		/// rejected as action-not-found.
		/// </summary>
		public IEnumerable<IEdmEntityObject> Get()
		{
			try
			{
				var oDataProperties = Request.ODataProperties();
				var path = oDataProperties.Path;
				if (!path.Is(Constants.EntitySetPathTemplate))
					throw ExceptionHelper.ActionNotFound(path);

				// Direct cast, so a non-collection EdmType raises InvalidCastException, handled by
				// the general catch.
				var entityCollectionType = (IEdmCollectionType)path.EdmType;
				var entityType = entityCollectionType.ElementType.AsEntity();
				if (entityCollectionType == null)
					throw ExceptionHelper.InvalidCollectionType(Request);

				// Also stores the $select/$expand clause on the request properties as a side
				// effect.
				var oDataQuery = ParseODataQueryOptions(oDataProperties, entityCollectionType);
				var methodName = Request.GetQueryNameValuePairs()
										.Where(nv => nv.Key == MethodToken)
										.Select(nv => nv.Value)
										.FirstOrDefault();

				using (var context = WebApiConfig.SmartObjectFactory.Create((IEdmEntityType)(EdmEntityType)entityType.Definition, oDataQuery))
				{
					var facade = context.ExecuteList(methodName);
					IEnumerable<IEdmEntityObject> result;
					// The timing scope covers only building the collection and the next link, not
					// ExecuteList.
					using (new WebMetrics($"{nameof(SmartObjectsServiceController)}.{nameof(Get)}.CreateODataCollection"))
					{
						result = entityCollectionType.Create(facade, oDataQuery);
						// Runs after ExecuteList so the next link is derived from the context as
						// it stands after the query.
						oDataProperties.SetNextLink(context, Url);
					}

					return result;
				}
			}
			catch (AuthenticationException ex)
			{
				throw ExceptionHelper.ODataAuthException(Request, ex);
			}
			catch (HttpResponseException)
			{
				throw;
			}
			catch (SmartObjectException ex)
			{
				throw ExceptionHelper.SmartObjectError(Request, ex);
			}
			catch (Exception ex)
			{
				throw ExceptionHelper.Unhandled(Request, ex);
			}
		}

		public IEdmEntityObject GetEntityByInt64([FromODataUri]Int64 key)
		{
			return GetSingleEntity(key);
		}

		public IEdmEntityObject GetEntityByString([FromODataUri]String key)
		{
			return GetSingleEntity(key);
		}

		public IEdmEntityObject GetEntityByGuid([FromODataUri]Guid key)
		{
			return GetSingleEntity(key);
		}

		public IEnumerable<IEdmEntityObject> GetAssociatedListForEntityByInt64([FromODataUri]Int64 key)
		{
			return GetAssociatedList(key);
		}

		public IEnumerable<IEdmEntityObject> GetAssociatedListForEntityByGuid([FromODataUri]Guid key)
		{
			return GetAssociatedList(key);
		}

		public IEdmEntityObject GetAssociatedItemForEntityByInt64([FromODataUri]Int64 key)
		{
			return GetAssociatedItem(key);
		}

		public IEdmEntityObject GetAssociatedItemForEntityByGuid([FromODataUri]Guid key)
		{
			return GetAssociatedItem(key);
		}

		/// <summary>
		/// Reads the single entity reached through a navigation property from the entity whose key
		/// is keyValue.
		/// </summary>
		private IEdmEntityObject GetAssociatedItem(object keyValue)
		{
			try
			{
				var oDataProperties = Request.ODataProperties();
				var path = oDataProperties.Path;

				// Query options are parsed before the type check, so an invalid query fails first.
				var oDataQuery = ParseODataQueryOptions(oDataProperties, path.EdmType);
				if (!(path.EdmType is IEdmEntityType entityType))
					throw ExceptionHelper.EntityNotFound("NULL");

				var navigationInfo = ParseNavigationInfo(path);

				// Association reads use the SQL execution strategy. Get, GetSingleEntity and the
				// write actions use the factory overload without one.
				var strategy = new SmartObjectSqlExecutionStrategy(oDataQuery);
				using (var context = WebApiConfig.SmartObjectFactory.Create(entityType, oDataQuery, strategy))
				{
					// Argument order follows ExecuteAssociationRead: key name, key value,
					// associated SmartObject name, selector key, filter key. A null
					// PartnerForeignKey falls back to PartnerPrimaryKey, and a null ForeignKeyName
					// falls back to PrimaryKeyName.
					var facade = context.ExecuteAssociationRead(navigationInfo.PartnerForeignKey ?? navigationInfo.PartnerPrimaryKey,
																keyValue,
																navigationInfo.EntityName,
																navigationInfo.ForeignKeyName ?? navigationInfo.PrimaryKeyName,
																navigationInfo.PrimaryKeyName);
					// A null facade means no associated row and becomes not-found, not an empty
					// object.
					if (facade == null)
						throw ExceptionHelper.EntityNotFound(entityType.Name);

					return entityType.Create(facade);
				}
			}
			catch (AuthenticationException ex)
			{
				throw ExceptionHelper.ODataAuthException(Request, ex);
			}
			catch (HttpResponseException)
			{
				throw;
			}
			catch (SmartObjectException ex)
			{
				throw ExceptionHelper.SmartObjectError(Request, ex);
			}
			catch (Exception ex)
			{
				throw ExceptionHelper.Unhandled(Request, ex);
			}
		}

		public IEnumerable<IEdmEntityObject> GetAssociatedListForEntityByString([FromODataUri]String key)
		{
			return GetAssociatedList(key);
		}

		/// <summary>
		/// Lists the child entities reached through a collection-valued navigation property from
		/// the entity with key keyValue.
		/// </summary>
		private IEnumerable<IEdmEntityObject> GetAssociatedList(object keyValue)
		{
			try
			{
				var oDataProperties = Request.ODataProperties();
				var path = oDataProperties.Path;
				if (!(path.EdmType is IEdmCollectionType entityCollectionType))
					throw ExceptionHelper.InvalidCollectionType(Request);

				// The collection's element must be an entity type. Otherwise the full type name is
				// reported as unrecognized.
				if (!(entityCollectionType.ElementType.Definition is IEdmEntityType entityType))
					throw ExceptionHelper.UnrecognizedEntityType(entityCollectionType.ElementType.FullName());

				var oDataQuery = ParseODataQueryOptions(oDataProperties, entityCollectionType);

				var navigationInfo = ParseNavigationInfo(path);

				var strategy = new SmartObjectSqlExecutionStrategy(oDataQuery);
				using (var context = WebApiConfig.SmartObjectFactory.Create(entityType, oDataQuery, strategy))
				{
					// Unlike GetAssociatedItem, there is no fallback here: only PartnerForeignKey
					// is passed as the key name.
					var facade = context.ExecuteAssociationList(navigationInfo.PartnerForeignKey, keyValue);
					oDataProperties.SetNextLink(context, Url);

					return entityCollectionType.Create(facade);
				}
			}
			catch (AuthenticationException ex)
			{
				throw ExceptionHelper.ODataAuthException(Request, ex);
			}
			catch (HttpResponseException)
			{
				throw;
			}
			catch (SmartObjectException ex)
			{
				throw ExceptionHelper.SmartObjectError(Request, ex);
			}
			catch (Exception ex)
			{
				throw ExceptionHelper.Unhandled(Request, ex);
			}
		}

		/// <summary>
		/// Reads one entity by key, optionally through a named method.
		/// </summary>
		private IEdmEntityObject GetSingleEntity(object keyValue)
		{
			try
			{
				var oDataProperties = Request.ODataProperties();
				var path = oDataProperties.Path;
				var oDataQuery = ParseODataQueryOptions(oDataProperties, path.EdmType);

				var filterText = oDataQuery.Filter?.RawValue;
				var methodName = Request.GetQueryNameValuePairs()
										.Where(nv => nv.Key == MethodToken)
										.Select(nv => nv.Value)
										.FirstOrDefault();

				// A non-blank $filter is refused with a bad request. An empty or whitespace
				// $filter passes.
				if (!String.IsNullOrWhiteSpace(filterText))
				{
					throw ExceptionHelper.BadRequest(Resources.Error_ReadDoesNotSupportFilter, Request);
				}

				var entityType = (EdmEntityType) path.EdmType;
				using (var context = WebApiConfig.SmartObjectFactory.Create(entityType, oDataQuery))
				{
					// A null facade means no entity with that key and becomes a not-found error.
					var facade = context.ExecuteRead(keyValue, methodName);
					if (facade == null)
						throw ExceptionHelper.EntityNotFound(entityType.Name);

					return entityType.Create(facade);
				}
			}
			catch (AuthenticationException ex)
			{
				throw ExceptionHelper.ODataAuthException(Request, ex);
			}
			catch (HttpResponseException)
			{
				throw;
			}
			catch (SmartObjectException ex)
			{
				throw ExceptionHelper.SmartObjectError(Request, ex);
			}
			catch (Exception ex)
			{
				throw ExceptionHelper.Unhandled(Request, ex);
			}
		}

		/// <summary>
		/// Collection overload that parses against the element type's definition.
		/// </summary>
		private ODataQueryOptions ParseODataQueryOptions(HttpRequestMessageProperties oDataProperties, IEdmCollectionType collectionType)
		{
			return ParseODataQueryOptions(oDataProperties, collectionType.ElementType.Definition);
		}

		private ODataQueryOptions ParseODataQueryOptions(HttpRequestMessageProperties oDataProperties, IEdmType elementType)
		{
			using (new WebMetrics<SmartObjectsServiceController>(nameof(ParseODataQueryOptions)))
			{
				// Builds the options against the request's EDM model and path, then validates them
				// against _settings before anything else runs.
				var odataQuery = new ODataQueryOptions(new ODataQueryContext(Request.GetModel(), elementType, oDataProperties.Path), Request);
				odataQuery.Validate(_settings);

				Request.SetODataFormat();

				// Storing the clause on the request properties lets later serialization of this
				// request see the parsed $select/$expand.
				if (odataQuery.SelectExpand != null)
					oDataProperties.SelectExpandClause = odataQuery.SelectExpand.SelectExpandClause;

				return odataQuery;
			}
		}

		/// <summary>
		/// Index 2 assumes a path shaped entity set / key / navigation, e.g. Orders(5)/Customer
		/// gives segments [Orders, 5, Customer]. A null info becomes
		/// UnableToParseNavigationProperty.
		/// </summary>
		private NavigationInfo ParseNavigationInfo(ODataPath path)
		{
			var navigationProperty = ((path.Segments[2] as NavigationPropertySegment)?.NavigationProperty);
			var info = navigationProperty.GetNavigationInfo();
			if (info == null)
				throw ExceptionHelper.UnableToParseNavigationProperty();

			return info;
		}

		/// <summary>
		/// Creates an entity from the request body. Unlike Put and Delete, there is no entity-set
		/// path check here.
		/// </summary>
		public IEdmEntityObject Post([FromBody]IEdmEntityObject entityObject)
		{
			try
			{
				var path = Request.ODataProperties().Path;

				if (entityObject == null)
					throw ExceptionHelper.BadRequest(Resources.Error_Missing_Body, Request);

				var methodName = Request.GetQueryNameValuePairs()
										.Where(nv => nv.Key == MethodToken)
										.Select(nv => nv.Value)
										.FirstOrDefault();

				var entityType = (EdmEntityType) (path.EdmType.AsElementType());
				// Writes pass a null query, so no OData query options apply.
				using (var context = WebApiConfig.SmartObjectFactory.Create(entityType, null))
				{
					var facade = context.ExecuteCreate(methodName, entityObject);
					// A null facade yields an empty entity of the same type, not an error.
					if (facade == null)
						return new EdmEntityObject(entityType);

					return entityType.Create(facade);
				}
			}
			catch (AuthenticationException ex)
			{
				throw ExceptionHelper.ODataAuthException(Request, ex);
			}
			catch (HttpResponseException)
			{
				throw;
			}
			catch (SmartObjectException ex)
			{
				throw ExceptionHelper.SmartObjectError(Request, ex);
			}
			catch (Exception ex)
			{
				throw ExceptionHelper.Unhandled(Request, ex);
			}
		}

		/// <summary>
		/// Saves the body entity on an entity-set path. A null facade returns an empty entity, as
		/// in Post.
		/// </summary>
		public IEdmEntityObject Put([FromBody]IEdmEntityObject entityObject)
		{
			try
			{
				var path = Request.ODataProperties().Path;
				if (!path.Is(Constants.EntitySetPathTemplate))
					throw ExceptionHelper.ActionNotFound(path);

				if (entityObject == null)
					throw ExceptionHelper.BadRequest(Resources.Error_Missing_Body, Request);

				var methodName = Request.GetQueryNameValuePairs()
										.Where(nv => nv.Key == MethodToken)
										.Select(nv => nv.Value)
										.FirstOrDefault();

				var entityType = (EdmEntityType) (path.EdmType.AsElementType());
				using (var context = WebApiConfig.SmartObjectFactory.Create(entityType, null))
				{
					var facade = context.ExecuteSave(methodName, entityObject);
					if (facade == null)
						return new EdmEntityObject(entityType);

					return entityType.Create(facade);
				}
			}
			catch (AuthenticationException ex)
			{
				throw ExceptionHelper.ODataAuthException(Request, ex);
			}
			catch (HttpResponseException)
			{
				throw;
			}
			catch (SmartObjectException ex)
			{
				throw ExceptionHelper.SmartObjectError(Request, ex);
			}
			catch (Exception ex)
			{
				throw ExceptionHelper.Unhandled(Request, ex);
			}
		}

		/// <summary>
		/// Deletes using the entity in the body and returns nothing on success.
		/// </summary>
		public void Delete([FromBody]IEdmEntityObject entityObject)
		{
			try
			{
				var path = Request.ODataProperties().Path;
				if (!path.Is(Constants.EntitySetPathTemplate))
					throw ExceptionHelper.ActionNotFound(path);

				if (entityObject == null)
					throw ExceptionHelper.BadRequest(Resources.Error_Missing_Body, Request);

				var methodName = Request.GetQueryNameValuePairs()
										.Where(nv => nv.Key == MethodToken)
										.Select(nv => nv.Value)
										.FirstOrDefault();

				var entityType = (EdmEntityType) (path.EdmType.AsElementType());
				using (var context = WebApiConfig.SmartObjectFactory.Create(entityType, null))
				{
					context.ExecuteDelete(methodName, entityObject);
				}
			}
			catch (AuthenticationException ex)
			{
				throw ExceptionHelper.ODataAuthException(Request, ex);
			}
			catch (HttpResponseException)
			{
				throw;
			}
			catch (SmartObjectException ex)
			{
				throw ExceptionHelper.SmartObjectError(Request, ex);
			}
			catch (Exception ex)
			{
				throw ExceptionHelper.Unhandled(Request, ex);
			}
		}

		/// <summary>
		/// Returns the SmartObject methods for the entity set named by the EntitySet function
		/// parameter.
		/// </summary>
		public IHttpActionResult GetMethodList()
		{
			try
			{
				var segment = Request.ODataProperties().Path.Segments[0] as OperationImportSegment;
				// The parameter name is matched case-insensitively, so entitySet and ENTITYSET
				// both match.
				var entitySetParameter = segment.Parameters.FirstOrDefault(p => p.Name.ToLower() == "entityset");

				if (entitySetParameter == null)
					throw ExceptionHelper.BadRequest(String.Format(Resources.Error_Missing_Or_Invalid_Parameter, "EntitySet"), Request);

				// The value must be a non-blank string constant. Anything else gives the same
				// bad-request error as a missing parameter.
				var consVal = entitySetParameter.Value as ConstantNode;
				var entitySetName = consVal.Value as String;

				if (String.IsNullOrWhiteSpace(entitySetName))
					throw ExceptionHelper.BadRequest(String.Format(Resources.Error_Missing_Or_Invalid_Parameter, "EntitySet"), Request);

				var importSegment = Request.ODataProperties().Path.Segments[0] as OperationImportSegment;
				// The entity set is looked up in the container of the MethodList operation import.
				// A name not found there gives a bad request.
				var entitySet = importSegment.OperationImports.FirstOrDefault(a => a.Name == "MethodList").Container.FindEntitySet(entitySetName);

				if (entitySet == null)
					throw ExceptionHelper.BadRequest(Resources.exOData_EntitySetNotFound, Request);

				using (var context = WebApiConfig.SmartObjectFactory.Create(entitySet.EntityType(), null))
				{
					// The method list is serialized to a JSON string first, so Ok carries that
					// text as its content.
					return Ok(JsonConvert.SerializeObject(context.GetMethodList()));
				}
			}
			catch (AuthenticationException ex)
			{
				throw ExceptionHelper.ODataAuthException(Request, ex);
			}
			catch (HttpResponseException)
			{
				throw;
			}
			catch (SmartObjectException ex)
			{
				throw ExceptionHelper.SmartObjectError(Request, ex);
			}
			catch (Exception ex)
			{
				throw ExceptionHelper.Unhandled(Request, ex);
			}
		}
	}
}
