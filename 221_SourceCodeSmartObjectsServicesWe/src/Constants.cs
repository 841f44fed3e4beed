/*
 * Holds the string constants shared across the broker: its name and display name, an API key
 * header name, setting keys for two base URLs, relative endpoint paths, and a service object name
 * prefix. Nested static classes group the broker configuration keys, generic method, parameter and
 * property names, and the standard method names.
 */
namespace SourceCode.SmartObjects.Services.WebApiSettings
{
    internal static class Constants
    {
        internal const string BrokerName = "WebAPISettings";
        internal const string BrokerDisplayName = "Web API Settings";

        internal const string WebApiHeaderKey = "X-Api-Key";

        /// <summary>
        /// Each value is the key text itself, identical to the constant's name, not a URL.
        /// </summary>
        internal const string WorkflowAPIBaseUrl = "WorkflowAPIBaseUrl";
        internal const string ODataMetadataUrl = "ODataMetadataUrl";

        /// <summary>
        /// Both are relative segments with no leading slash.
        /// </summary>
        internal const string ServiceRefreshRelativeEndpoint = "op/refresh";
        internal const string ODataMetadataRelativePath = "v3/$metadata";

        /// <summary>
        /// Ends with an underscore, so a name appended to it is separated from the prefix.
        /// </summary>
        internal const string BaseServiceObjectPrefix = "com_K2_System_WebAPI_ServiceObject_";

        internal static class BrokerConfigSection
        {
            public const string WorkflowRefreshEndpoint = "WorkflowRefreshEndpoint";
            public const string ODataRefreshEndpoint = "ODataRefreshEndpoint";
        }

        internal static class GenericMethodNames
        {
            public const string BulkCreate = "BulkCreate";
            public const string BulkDelete = "BulkDelete";
        }

        internal static class GenericParameterNames
        {
            public const string Json = "Json";
        }

        internal static class GenericPropertyNames
        {
            public const string LastModifiedProperty = "LastModified";
            public const string IsSuccessfulProperty = "IsSuccessful";
        }

        internal static class SmartBoxMethodNames
        {
            public const string Create = "Create";
            public const string Delete = "Delete";
            public const string Load = "Load";
            public const string Save = "Save";
            public const string GetList = "GetList";
        }
    }
}
