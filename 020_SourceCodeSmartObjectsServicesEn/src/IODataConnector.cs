/*
 * Declares the connector and query contracts the OData endpoint codes against. TypeExtensions
 * relies on IsODataEntity to decide which types and properties count as entities. Queries can be
 * made from a runtime Type or from a type argument, and the generic query gives its result members
 * the element type T.
 */
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.OData.Enums;
using SourceCode.SmartObjects.Services.Endpoints.OData.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using EndpointExtensionsTypeExtensions = SourceCode.SmartObjects.Services.Endpoints.Common.Extensions.TypeExtensions;
using MetadataExtensionsTypeExtensions = SourceCode.SmartObjects.Services.Endpoints.OData.Extensions.TypeExtensions;

namespace SourceCode.SmartObjects.Services.Endpoints.OData
{
    internal interface IODataConnector
    {
        IEnumerable<HttpHeader> HttpResponseHeaders { get; }

        /// <summary>
        /// Overload for when the entity type is only known at run time, as a Type value.
        /// </summary>
        IODataQuery CreateQuery(Type entityType);

        IODataQuery<T> CreateQuery<T>();

        string GetBase64EncodedMediaResourceContent(object entityInstance, string mimeType);

        string GetBase64EncodedNamedResourceContent(object entityInstance, string namedResourcePropertyName, string mimeType);

        string GetReadStreamUri(object entity);

        bool IsODataEntity(Type type);
    }

    internal interface IODataQuery
    {
        void AddQueryOptions(Dictionary<string, string> queryOptions);

        IODataQuery CreateNewQueryOfType(Type ofType);

        void Expand(string path);

        void FilterOnManyToAnotherRelationships(Method method, IEndpointFormatter endpointFormatter);

        IEnumerable GetAllResults();

        Type GetElementType();

        string GetEntitySetName();

        IODataQuery<TElementType> GetGenericQuery<TElementType>();

        Uri GetRequestUri();

        object GetSingleResult();

        long? GetTotalCount();

        void Select(string propertyName);

        void SelectMany(string propertyName);

        void SelectOneOrMany(string propertyName);

        void Where(string propertyName, object propertyValue);
    }

    /// <summary>
    /// The new keyword hides the base GetAllResults and GetSingleResult, so an implementation must
    /// supply both the untyped and typed versions. Which one runs depends on the static type of the
    /// reference used.
    /// </summary>
    internal interface IODataQuery<T> : IODataQuery
    {
        new IEnumerable<T> GetAllResults();

        new T GetSingleResult();
    }
}
