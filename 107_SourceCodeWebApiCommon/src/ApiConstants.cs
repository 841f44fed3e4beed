using System;
using System.Net;
using SourceCode.Workflow.Design;

namespace SourceCode.Web.Api.Common
{
    /// <summary>
    /// Constants for use in the API
    /// </summary>
    public static class ApiConstants
    {
        /// <summary>
        /// Constants for use with AppSettings
        /// </summary>
        public static class AppSettings
        {
            /// <summary>
            /// The label to use as a fallback when showing claims in security browser. (default: 'CALRELIO')
            /// </summary>
            public const string SecurityLabelFallback = "DefaultSecurityLabelFallback";

            /// <summary>
            /// Whether to challenge 401 Forbidden responses to use Basic (&gt;= R3 only). (default: <code>false</code>)<para />
            /// Can be overridden using the 'X-Use-Basic-Challenge' Http request header.
            /// </summary>
            public const string UseBasicChallenge = "UseBasicAuthChallenge";
            /// <summary>
            /// The OAuth audience URI to use for validating the OAuth token.
            /// </summary>
            public const string Audience = "Audience";
            /// <summary>
            /// Whether to allow Windows (Negotiate/NTLM) authentication to be used.
            /// </summary>
            public const string UseWindowsAuth = "UseWindowsAuthentication";
            /// <summary>
            /// Whether to allow Basic authentication to be used.
            /// </summary>
            public const string UseBasicAuth = "UseBasicAuthentication";
            /// <summary>
            /// Whether to allow OAuth2 authentication to be used.
            /// </summary>
            public const string UseOAuth2Auth = "UseOAuth2Authentication";
            /// <summary>
            /// Whether to allow API key authentication to be used.
            /// </summary>
            public const string UseApiKeyAuth = "UseApiKeyAuthentication";
            /// <summary>
            /// The client ID.
            /// </summary>
            public const string ClientID = "ClientID";
            /// <summary>
            /// How often (in seconds) to check if settings need refreshing.
            /// </summary>
            public const string RefreshIntervalSeconds = "RefreshIntervalSeconds";
        }

        /// <summary>
        /// Constant names for caching the Settings Fetched.
        /// </summary>
        public struct CacheKeys
        {
            /// <summary>
            /// The Key for caching LastSync
            /// </summary>
            public const string LastSync = "LastSync";

            /// <summary>
            /// The Key for caching SyncResult
            /// </summary>
            public const string SyncResult = "SyncResult";

            /// <summary>
            /// The Key for caching Settings
            /// </summary>
            public const string Settings = "Settings";

            /// <summary>
            /// The Key for caching Cors Settings
            /// </summary>
            public const string Cors = "CORS";

            /// <summary>
            /// The Key for caching OAuth Resources
            /// </summary>
            public const string OAuth = "OAuth";

            /// <summary>
            /// The Key for caching SmartObjects
            /// </summary>
            public const string SmartObjects = "SmartObjects";

            /// <summary>
            /// The Key for caching the SmartObjects checksum
            /// </summary>
            public const string SmartObjectsChecksum = "SmartObjectsChecksum";

            /// <summary>
            /// The Key for caching the new or modified SmartObjects
            /// </summary>
            public const string AddModSmartObjects = "AddModSmartObjects";

            /// <summary>
            /// The Key for caching the deleted SmartObjects
            /// </summary>
            public const string DeletedSmartObjects = "DeletedSmartObjects";
        }

        /// <summary>
        /// Constants related to SmartObjects
        /// </summary>
        public static class SmartObjects
        {
            /// <summary>
            /// The Name of the Allowed Origins SmartObject
            /// </summary>
            public const string AllowedOrigins = "com_K2_API_SmartObject_CORSSettings";

            /// <summary>
            /// The Name of the Settings SmartObject
            /// </summary>
            public const string Settings = "com_K2_API_SmartObject_Settings";

            /// <summary>
            /// The Name of the Token SmartObject
            /// </summary>
            public const string Token = "com_K2_API_Common_SmartObject_Token";

            /// <summary>
            /// the Token field number for comparisons
            /// </summary>
            public const int TokenFieldNumber = 0;
        }

        /// <summary>
        /// Constants for working with Swagger extensions.
        /// </summary>
        public static class SwaggerExtensions
        {
            /// <summary>
            /// Mine.
            /// </summary>
            public static class CALRELIO
            {
                /// <summary>
                /// Metadata element.
                /// </summary>
                public const string Metadata = "x-k2-metadata";
            }

            /// <summary>
            /// Microsoft's.
            /// </summary>
            /// <remarks>see http://docs.microsoft.com/en-us/connectors/custom-connectors/paconn-cli-swagger#use-the-extensions</remarks>
            public static class MSFlow
            {
                /// <summary>
                /// Visibility extension.
                /// </summary>
                public const string Visibility = "x-ms-visibility";
                /// <summary>
                /// Summary extension.
                /// </summary>
                public const string Summary = "x-ms-summary";

            }
        }

        /// <summary>
        /// The worklist platform that should be used in the API.
        /// </summary>
        public static readonly string WorklistPlatform = ClientEventItem.WorklistPlatform.ASP.ToString("G");

        /// <summary>
        /// Names used when this API opens its connection to the host server.
        /// </summary>
        public static class WorkflowApi
        {
            /// <summary>
            /// Application Name to use for host server connection string
            /// </summary>
            public const string ApplicationName = "CALRELIO API Workflow";
        }

        /// <summary>
        /// The name of the 'List' method.
        /// </summary>
        public const string GetListMethod = "GetList";
        /// <summary>
        /// The name of the 'Validate' method.
        /// </summary>
        public const string ValidateMethod = "Validate";

        /// <summary>
        /// The name of the 'Name' property.
        /// </summary>
        public const string SettingNameField = "Name";
        /// <summary>
        /// The name of the 'Value' property.
        /// </summary>
        public const string SettingValueField = "Value";
        /// <summary>
        /// Name of the token property, paired with the Token SmartObject and its TokenFieldNumber.
        /// </summary>
        public const string TokenField = "Token";

        /// <summary>
        ///  HTTP header to send for 'Basic' authorization challenge.
        /// </summary>
        public const string BasicAuthorizationResponseHeader = @"realm=""""";

        /// <summary>
        /// Error source string to help differentiate between ASP.NET Web API JSON parser errors that may originate in the .NET stack rather than the API itself.
        /// </summary>
        public const string JsonParserErrorSource = "Newtonsoft.Json";

        /// <summary>
        /// Invalid date message.
        /// </summary>
        public const string InvalidISO8601Format = @"{0} should be in ""yyyy-mm-ddT00:00:00Z"" format.";
        /// <summary>
        /// '<c>dataFields</c>' element.
        /// </summary>
        public const string DataFields = "dataFields";
        /// <summary>
        /// '<c>xmlFields</c>' element.
        /// </summary>
        public const string XmlFields = "xmlFields";
        /// <summary>
        /// '<c>itemReferences</c>' element.
        /// </summary>
        public const string ItemReferences = "itemReferences";

        /// <summary>
        /// Used when a type or member cannot be determined.
        /// </summary>
        public const string UnknownTypeOrMember = "UNKNOWN";
        /// <summary>
        /// Message for failed authorization attempt.
        /// </summary>
        public const string AuthorizationFailedMessage = "Authorization Failed";

        /// <summary>
        /// Controller type name suffix.
        /// </summary>
        public const string ControllerSuffix = "Controller";

        /// <summary>
        /// Configuration settings key for CORS origins to allow.
        /// </summary>
        public const string OriginsKey = "CorsOrigins";

        /// <summary>
        /// Security label fallback if LOAD or Authentication steps fail.
        /// </summary>
        public const string DefaultSecurityLabelFallback = "CALRELIO";

        /// <summary>
        /// HTTP Header key that contains the API Key for authentication
        /// </summary>
        public const string WebApiHeaderKey = "X-Api-Key";

        /// <summary>
        /// A list of HTTP Headers that should be considered sensitive and not be included in logging
        /// </summary>
        public static readonly string[] BlackListHeadersFromLogs =
        {
            "Authorization",
            "Cookie",
            "Cookies",
            "Set-Cookie",
            "Set-Cookies",
            "X-Api-Key"
        };

        /// <summary>
        /// API Endpoint Suffix for the refresh endpoint
        /// </summary>
        public const string RefreshEndpoint = "op/refresh";
    }

    /// <summary>
    /// API Exception type
    /// </summary>
    [Serializable]
    public class ApiException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ApiException()
        {
            // The parameterless constructor has no message but still reports 500, so an
            // ApiException never carries the default status of zero.
            HttpStatusCode = HttpStatusCode.InternalServerError;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        public ApiException(string message) : this(message, HttpStatusCode.InternalServerError)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception. The caller of this constructor is required to ensure that this string has been localized for the current system culture.</param>
        /// <param name="httpStatusCode">The HttpStatusCode to use for this exception</param>
        public ApiException(string message, HttpStatusCode httpStatusCode) : base(message)
        {
            // Every message-taking constructor funnels into one of the two that set the status, so
            // the status is always set at construction; it stays settable afterwards.
            HttpStatusCode = httpStatusCode;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        ///<param name="info">The object that holds the serialized object data.</param>
        ///<param name="context">The contextual information about the source or destination.</param>
        protected ApiException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // Reads the value written under the same key by GetObjectData; the two key strings
            // must stay identical or deserialization throws.
            HttpStatusCode = (HttpStatusCode) info.GetValue("HttpStatusCode", typeof(HttpStatusCode));
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception. The caller of this constructor is required to ensure that this string has been localized for the current system culture.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the <paramref name="innerException" /> parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public ApiException(string message, Exception innerException)
            : this(message, HttpStatusCode.InternalServerError, innerException)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception. The caller of this constructor is required to ensure that this string has been localized for the current system culture.</param>
        /// <param name="httpStatusCode">The HttpStatusCode to use for this exception</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the <paramref name="innerException" /> parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public ApiException(string message, HttpStatusCode httpStatusCode, Exception innerException)
            : base(message, innerException)

        {
            // Same rule as the two-argument form: the status travels with the inner exception
            // rather than being taken from it.
            HttpStatusCode = httpStatusCode;
        }

        /// <summary>
        /// HTTP Status Code the exception represents.
        /// </summary>
        public HttpStatusCode HttpStatusCode { get; set; }

        /// <summary>
        /// The status code is not part of the base Exception data, so it is added here before the
        /// base serializes its own fields.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // A null info would otherwise fail inside AddValue with a less helpful
            // NullReferenceException.
            Requires.NotNull(info, nameof(info));

            // Key must match the one read in the serialization constructor.
            info.AddValue("HttpStatusCode", HttpStatusCode);

            // The base call comes last but order does not matter to the reader, which looks values
            // up by name.
            base.GetObjectData(info, context);
        }
    }
}
