/*
 * Serves read-only OData GET requests over entity sets backed by SmartObjects. Get handles the
 * bare entity-set path, and the key-typed actions forward to GetSingleEntity, GetAssociatedList or
 * GetAssociatedItem for a keyed entity or a navigation from it. Each path first runs
 * ParseODataQueryOptions, which validates the query, rewrites $format into the Accept header and
 * stores any select/expand clause. It then builds an ISmartObjectContext from
 * WebApiConfig.SmartObjectFactory, executes it and wraps the results as IEdm entity objects.
 * Failures are mapped to HTTP errors through ExceptionHelper, and Post, Put and Delete answer 501
 * Not Implemented.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Http;
using System.Web.Http.Dependencies;
using System.Web.Http.OData;
using System.Web.Http.OData.Extensions;
using System.Web.Http.OData.Query;
using System.Web.Http.OData.Routing;
using Microsoft.Data.Edm;
using Microsoft.Data.OData;
using Microsoft.Data.OData.Query.SemanticAst;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Models;
using SmartObjectService.Web.OData;
using SmartObjectService.Web.Properties;
using SourceCode.Hosting.Exceptions;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Services.WebApi.Extensions;
using ODataPath = System.Web.Http.OData.Routing.ODataPath;
using UrlHelperExtensions = System.Web.Http.OData.Extensions.UrlHelperExtensions;

namespace SmartObjectService.Web.Controllers
{
  using DataContexts;

  /// <summary>
  /// <see cref="ODataController"/> that handles requests to arbitrary SmartObjects defined in CALRELIO SmartObject Services.
  /// </summary>
  public class SmartObjectsServiceController : ODataController
  {
    /// <summary>
    /// Each public action name below is one of these prefixes followed by the key's CLR type name,
    /// for example GetEntityBy plus Int64.
    /// </summary>
    public const string EntityActionPrefix = "GetEntityBy";
    public const string AssociatedListActionPrefix = "GetAssociatedListForEntityBy";
    public const string AssociatedItemActionPrefix = "GetAssociatedItemForEntityBy";

    /// <summary>
    /// A query option outside this set, such as $inlinecount, makes queryOptions.Validate throw,
    /// and the catch-all in each action reports it through ExceptionHelper.Unhandled.
    /// </summary>
    private readonly ODataValidationSettings _settings = new ODataValidationSettings
    {
      AllowedQueryOptions = AllowedQueryOptions.Expand | AllowedQueryOptions.Filter | AllowedQueryOptions.OrderBy | AllowedQueryOptions.Select | AllowedQueryOptions.Skip | AllowedQueryOptions.Top | AllowedQueryOptions.Format
    };

    /// <summary>
    /// Gets the entities along with any associated <see cref="NavigationPathSegment"/> segments that are included in the <see cref="HttpRequestMessage"/> URI.
    /// </summary>
    /// <returns>
    /// A collection of all <see cref="IEdmEntityObject"/> entities.
    /// </returns>
    public IEnumerable<IEdmEntityObject> Get()
    {
      try
      {
        HttpRequestMessageProperties properties = Request.ODataProperties();
        ODataPath path = properties.Path;

        // Only the bare entity-set path is served here; any other path shape is reported as an
        // action not found.
        if (!path.Is(Constants.EntitySetPathTemplate))
        {
          throw ExceptionHelper.ActionNotFound(path);
        }

        if (!(path.EdmType is IEdmCollectionType collectionType))
        {
          throw ExceptionHelper.InvalidCollectionType(Request);
        }

        // Parsing must come before the factory call, because the factory receives the validated
        // options and the request's Accept header has been rewritten by then.
        ODataQueryOptions queryOptions = ParseODataQueryOptions(properties, collectionType);

        // The context is disposed when this block exits, after SetNextLink has read its paging
        // figures.
        using (ISmartObjectContext context = WebApiConfig.SmartObjectFactory.Create(path.EntitySet.ElementType, queryOptions))
        {
          IEnumerable<SmartObjectFacade> items = context.ExecuteList();

          using (new WebMetrics($"{nameof(SmartObjectsServiceController)}.{nameof(Get)}.CreateODataCollection"))
          {
            IEnumerable<IEdmEntityObject> list = collectionType.Create(items, queryOptions);
            // SetNextLink reads RecordsToSkip and TotalCount from the context, so it has to run
            // while the context is still open; it does nothing when paging is disabled in
            // settings.
            properties.SetNextLink(context, Url);

            return list;
          }
        }
      }
      catch (AuthenticationException ex)
      {
        throw ExceptionHelper.ODataAuthException(Request, ex);
      }
      catch (HttpResponseException)
      {
        // HTTP errors already built by ExceptionHelper inside the try pass through unchanged;
        // without this clause the catch-all below would wrap them again.
        throw;
      }
      catch (SmartObjectException ex)
      {
        // Only Get maps SmartObjectException to its own error; the other read paths send it to the
        // catch-all.
        throw ExceptionHelper.SmartObjectError(Request, ex);
      }
      catch (Exception ex)
      {
        throw ExceptionHelper.Unhandled(Request, ex);
      }
    }

    /// <summary>
    /// Each key-typed entry point boxes its key and hands it to a shared helper, which reads
    /// everything else from the request's OData path.
    /// </summary>
    public IEdmEntityObject GetEntityByInt64([FromODataUri]long key)
    {
      return GetSingleEntity(key);
    }

    public IEdmEntityObject GetEntityByString([FromODataUri]string key)
    {
      return GetSingleEntity(key);
    }

    public IEdmEntityObject GetEntityByGuid([FromODataUri]Guid key)
    {
      return GetSingleEntity(key);
    }

    public IEnumerable<IEdmEntityObject> GetAssociatedListForEntityByInt64([FromODataUri]long key)
    {
      return GetAssociatedList(key);
    }

    public IEnumerable<IEdmEntityObject> GetAssociatedListForEntityByGuid([FromODataUri]Guid key)
    {
      return GetAssociatedList(key);
    }

    /// <summary>
    /// Associated items accept only Int64 or Guid keys; associated lists also accept String,
    /// through the overload declared after GetAssociatedItem.
    /// </summary>
    public IEdmEntityObject GetAssociatedItemForEntityByInt64([FromODataUri]long key)
    {
      return GetAssociatedItem(key);
    }

    public IEdmEntityObject GetAssociatedItemForEntityByGuid([FromODataUri]Guid key)
    {
      return GetAssociatedItem(key);
    }

    private IEdmEntityObject GetAssociatedItem(object keyValue)
    {
      try
      {
        HttpRequestMessageProperties properties = Request.ODataProperties();
        ODataPath path = properties.Path;
        ODataQueryOptions queryOptions = ParseODataQueryOptions(properties, path.EdmType);

        if (!(path.EdmType is IEdmEntityType entityType))
        {
          // The literal "NULL" is passed as the entity name when the path does not resolve to an
          // entity type.
          throw ExceptionHelper.EntityNotFound("NULL");
        }

        NavigationInfo navInfo = ParseNavigationInfo(path);

        using (ISmartObjectContext context = WebApiConfig.SmartObjectFactory.Create(entityType, queryOptions, new SmartObjectSqlExecutionStrategy(queryOptions)))
        {
          // When the navigation declares a foreign key, that key is used on each side; otherwise
          // the partner's or the entity's primary key is used.
          SmartObjectFacade result = context.ExecuteAssociationRead(navInfo.PartnerForeignKey ?? navInfo.PartnerPrimaryKey, keyValue, navInfo.EntityName, navInfo.ForeignKeyName ?? navInfo.PrimaryKeyName, navInfo.PrimaryKeyName);

          // An association lookup that finds no row is reported as not found, named after the
          // target entity type.
          if (result == null)
          {
            throw ExceptionHelper.EntityNotFound(entityType.Name);
          }

          return entityType.Create(result);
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
      catch (Exception ex)
      {
        throw ExceptionHelper.Unhandled(Request, ex);
      }
    }

    public IEnumerable<IEdmEntityObject> GetAssociatedListForEntityByString([FromODataUri]string key)
    {
      return GetAssociatedList(key);
    }

    private IEnumerable<IEdmEntityObject> GetAssociatedList(object keyValue)
    {
      try
      {
        HttpRequestMessageProperties properties = Request.ODataProperties();
        ODataPath path = properties.Path;

        if (!(path.EdmType is IEdmCollectionType collectionType))
        {
          throw ExceptionHelper.InvalidCollectionType(Request);
        }

        // Only collections of entity types can be listed; any other element type is reported by
        // its full name.
        if (!(collectionType.ElementType.Definition is IEdmEntityType entityType))
        {
          throw ExceptionHelper.UnrecognizedEntityType(collectionType.ElementType.FullName());
        }

        ODataQueryOptions queryOptions = ParseODataQueryOptions(properties, collectionType);
        NavigationInfo navInfo = ParseNavigationInfo(path);

        using (ISmartObjectContext context = WebApiConfig.SmartObjectFactory.Create(entityType, queryOptions, new SmartObjectSqlExecutionStrategy(queryOptions)))
        {
          // Rows are selected by matching the partner foreign key against the key taken from the
          // URI.
          IEnumerable<SmartObjectFacade> resultList = context.ExecuteAssociationList(navInfo.PartnerForeignKey, keyValue);
          properties.SetNextLink(context, Url);

          // Unlike Get, the query options are not passed to Create here.
          return collectionType.Create(resultList);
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
      catch (Exception ex)
      {
        throw ExceptionHelper.Unhandled(Request, ex);
      }
    }

    private IEdmEntityObject GetSingleEntity(object keyValue)
    {
      try
      {
        HttpRequestMessageProperties properties = Request.ODataProperties();
        ODataPath path = properties.Path;
        ODataQueryOptions queryOptions = ParseODataQueryOptions(properties, path.EdmType);

        // Keyed reads reject any non-blank $filter; for example Set(5)?$filter=Name eq 'x' fails,
        // while an empty $filter= passes.
        if (!string.IsNullOrWhiteSpace(queryOptions.Filter?.RawValue))
        {
          throw ExceptionHelper.BadRequest(Resources.Error_ReadDoesNotSupportFilter, Request);
        }

        // The element type comes from the entity set rather than from path.EdmType.
        IEdmEntityType entityType = path.EntitySet.ElementType;

        using (ISmartObjectContext context = WebApiConfig.SmartObjectFactory.Create(entityType, queryOptions))
        {
          SmartObjectFacade result = context.ExecuteRead(keyValue);

          if (result == null)
          {
            throw ExceptionHelper.EntityNotFound(entityType.Name);
          }

          return entityType.Create(result);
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
      catch (Exception ex)
      {
        throw ExceptionHelper.Unhandled(Request, ex);
      }
    }

    private ODataQueryOptions ParseODataQueryOptions(HttpRequestMessageProperties oDataProperties, IEdmCollectionType collectionType)
    {
      // Query options are built against the collection's element definition, so $select and
      // $filter resolve against the entity's properties.
      return ParseODataQueryOptions(oDataProperties, collectionType.ElementType.Definition);
    }

    private ODataQueryOptions ParseODataQueryOptions(HttpRequestMessageProperties oDataProperties, IEdmType elementType)
    {
      using (new WebMetrics<SmartObjectsServiceController>(nameof(ParseODataQueryOptions)))
      {
        ODataQueryOptions queryOptions = new ODataQueryOptions(new ODataQueryContext(oDataProperties.Model, elementType), Request);
        // Validation runs before SetODataFormat, so a disallowed option fails before the headers
        // are touched.
        queryOptions.Validate(_settings);
        // Rewrites the Accept header from $format, and throws if the value is anything other than
        // json or atom.
        Request.SetODataFormat();

        if (queryOptions.SelectExpand != null)
        {
          // The parsed $select/$expand clause is stored on the request's OData properties, so
          // later stages of the request can shape the response with it.
          oDataProperties.SelectExpandClause = queryOptions.SelectExpand.SelectExpandClause;
        }

        return queryOptions;
      }
    }

    private NavigationInfo ParseNavigationInfo(ODataPath path)
    {
      // For a path such as Set(5)/Nav, segment 0 is the entity set, 1 the key and 2 the
      // navigation. A non-navigation third segment gives null here, and a shorter path makes the
      // indexer throw.
      NavigationInfo navInfo = (path.Segments[2] as NavigationPathSegment)?.NavigationProperty.GetNavigationInfo();

      if (navInfo == null)
      {
        throw ExceptionHelper.UnableToParseNavigationProperty();
      }

      return navInfo;
    }

    /// <summary>
    /// This method is not supported.
    /// 
    /// Added as an argument of convenience when tested.
    /// </summary>
    public void Post([FromBody]string value)
    {
      // Post, Put and Delete always answer 501 Not Implemented.
      throw new HttpResponseException(HttpStatusCode.NotImplemented);
    }

    /// <summary>
    /// This method is not supported.
    /// 
    /// Added as an argument of convenience when tested.
    /// </summary>
    public void Put(int id, [FromBody]string value)
    {
      throw new HttpResponseException(HttpStatusCode.NotImplemented);
    }

    /// <summary>
    /// This method is not supported.
    /// 
    /// Added as an argument of convenience when tested.
    /// </summary>
    public void Delete(int id)
    {
      throw new HttpResponseException(HttpStatusCode.NotImplemented);
    }
  }
}
