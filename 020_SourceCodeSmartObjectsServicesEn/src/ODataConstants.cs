/*
 * Shared string and numeric constants; being const, their values are copied into each using
 * assembly at compile time.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.OData
{
    internal static class ODataConstants
    {
        #region Fields

        internal const string BaseEntityType = "BaseEntityType";
        internal const string BindableEntityType = "BindableEntityType";
        internal const string Create = "Create";
        internal const string CreateLink = "CreateLink";
        /// <summary>
        /// Also the key ServiceInstanceExtensions looks for in a service object's ServiceProperties
        /// before adding a decimal maximum.
        /// </summary>
        internal const string DecimalMaxValue = "DecimalMaxValue";
        /// <summary>
        /// With 28 digits in total and 9 after the point, 19 digits are left for the integer part.
        /// </summary>
        internal const int DecimalPrecision = 28;
        internal const int DecimalScale = 9;
        /// <summary>
        /// Composite format string: string.Format with a token t yields "Bearer t".
        /// </summary>
        internal const string DefaultAuthorizationHeaderFormat = "Bearer {0}";
        internal const string Delete = "Delete";
        internal const string DeleteLink = "DeleteLink";
        /// <summary>
        /// EntitiesFolder and ServiceOperationsFolder are base names passed to
        /// GetUniqueServiceFolderName, not display names.
        /// </summary>
        internal const string EntitiesFolder = "EntitiesFolder";
        internal const string Execute = "Execute";
        internal const string HttpGET = "GET";
        internal const string HttpHeaderContentType = "Content-Type";
        /// <summary>
        /// HttpMethod and HttpMethodAnnotation share one value, so a stored name cannot show which
        /// constant wrote it.
        /// </summary>
        internal const string HttpMethod = "HttpMethod";
        internal const string HttpMethodAnnotation = "HttpMethod";
        internal const string HttpPOST = "POST";
        /// <summary>
        /// A full name=value pair, unlike MetadataUriExtension, which is the bare $metadata path
        /// segment.
        /// </summary>
        internal const string InlineCountAllPages = "$inlinecount=allpages";
        internal const string IsAlwaysBindableAnnotation = "IsAlwaysBindable";
        internal const string KeyName = "KeyName";
        internal const string keyReference = "keyReference";
        internal const string ListWithoutContent = "ListWithoutContent";
        internal const string Load = "Load";
        internal const string LoadWithoutContent = "LoadWithoutContent";
        internal const string MetadataUriExtension = "$metadata";
        internal const string ODataEndpointPropertyTypeName = "odataendpointpropertytype";
        internal const string ODataOperationName = "ODataOperationName";
        internal const string ODataServiceObjectTypeName = "ODataServiceObjectTypeName";
        internal const string ServiceOperationsFolder = "ServiceOperationsFolder";
        internal const string TextFileExtension = ".txt";
        internal const string Update = "Update";

        #endregion Fields
    }
}
