/*
 * Declares the contracts the OData endpoint works through. IODataConnector builds queries and
 * reads media and named-resource content. IODataQuery wraps one query that callers shape with
 * select, where, expand and query options, and then run for all results, a single result or a
 * total count. ODataConstants holds the shared names, setting keys and numeric limits used by the
 * broker and the extensions.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Microsoft.OData.Client;
using Microsoft.OData.Edm;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Enums;
using Microsoft.OData;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects.General;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Common;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4
{
    internal interface IODataConnector
    {
        IODataQuery CreateQuery(Type entityType);

        IODataQuery<T> CreateQuery<T>();

        string GetBase64EncodedMediaResourceContent(object entityInstance, string mimeType);

        string GetBase64EncodedNamedResourceContent(object entityInstance, string namedResourcePropertyName,
                                                           string mimeType);

        string GetReadStreamUri(object entity);

        /// <summary>
        /// This is the test TypeExtensions relies on for its entity, navigation-property and
        /// base-type decisions.
        /// </summary>
        bool IsODataEntity(Type type);

        IEnumerable<HttpHeader> HttpResponseHeaders { get; }
    }

    internal static class ODataConstants
    {
        /// <summary>
        /// The {0} slot takes the token. Broker's configuration default for the authorization
        /// header format is this same string.
        /// </summary>
        internal const string DefaultAuthorizationHeaderFormat = "Bearer {0}";
        internal const string BaseEntityType = "BaseEntityType";
        internal const string BindableEntityType = "BindableEntityType";
        internal const string Create = "Create";
        internal const string CreateLink = "CreateLink";
        internal const string DecimalMaxValue = "DecimalMaxValue";
        /// <summary>
        /// Broker passes precision 28 and scale 9 to Service.AddDecimalMaxValue during
        /// DescribeSchema.
        /// </summary>
        internal const int DecimalPrecision = 28;
        internal const int DecimalScale = 9;
        internal const string Delete = "Delete";
        internal const string DeleteLink = "DeleteLink";
        internal const string EntitiesFolder = "EntitiesFolder";
        internal const string EnumTypesFolder = "EnumTypesFolder";
        internal const string Execute = "Execute";
        internal const string HttpGET = "GET";
        internal const string HttpHeaderContentType = "Content-Type";
        internal const string HttpMethod = "HttpMethod";
        /// <summary>
        /// HttpMethod and HttpMethodAnnotation share the value "HttpMethod", so either name reads
        /// the same key.
        /// </summary>
        internal const string HttpMethodAnnotation = "HttpMethod";
        internal const string HttpPOST = "POST";
        internal const string InlineCountAllPages = "$inlinecount=allpages";
        internal const string IsAlwaysBindableAnnotation = "IsAlwaysBindable";
        internal const string KeyName = "KeyName";
        internal const string keyReference = "keyReference";
        internal const string ListWithoutContent = "ListWithoutContent";
        internal const string Load = "Load";
        internal const string LoadWithoutContent = "LoadWithoutContent";
        /// <summary>
        /// The OData path segment that addresses a service's metadata document.
        /// </summary>
        internal const string MetadataUriExtension = "$metadata";
        internal const string ODataEndpointPropertyTypeName = "odataendpointpropertytype";
        internal const string ODataOperationName = "ODataOperationName";
        internal const string ODataServiceObjectTypeName = "ODataServiceObjectTypeName";
        internal const string ServiceOperationsFolder = "ServiceOperationsFolder";
        internal const string TextFileExtension = ".txt";
        internal const string Update = "Update";
    }

    internal interface IODataQuery
    {
        IODataQuery CreateNewQueryOfType(Type ofType);
        void FilterOnManyToAnotherRelationships(Method method, IEndpointFormatter endpointFormatter);
        void AddQueryOptions(Dictionary<string, string> queryOptions);
        void SelectOneOrMany(string propertyName);
        void SelectMany(string propertyName);
        void Select(string propertyName);
        void Where(string propertyName, object propertyValue);
        void Expand(string path);
        IODataQuery<TElementType> GetGenericQuery<TElementType>();
        System.Type GetElementType();
        Uri GetRequestUri();

        IEnumerable GetAllResults();

        object GetSingleResult();

        /// <summary>
        /// The nullable result lets an absent count be told apart from a count of zero.
        /// </summary>
        long? GetTotalCount();

        string GetEntitySetName();

    }

    /// <summary>
    /// The typed query hides the non-generic GetAllResults and GetSingleResult with versions that
    /// return T. A caller holding IODataQuery&lt;T&gt; gets typed results, while the base interface
    /// still serves untyped ones.
    /// </summary>
    internal interface IODataQuery<T> : IODataQuery
    {
        IEnumerable<T> GetAllResults();

        T GetSingleResult();
    }
}
