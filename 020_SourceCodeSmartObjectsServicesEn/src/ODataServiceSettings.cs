/*
 * Holds the connection settings for an OData service, drawn from a ServiceConfiguration. The
 * public constructor checks and normalizes the service URL, and credentials are resolved lazily on
 * first use. The protected copy constructor lets derived settings share that same state without
 * checking the URL again. The single metadata setting is read as a URL when it is a well-formed
 * absolute URI and as a file path otherwise, and request headers are applied to outgoing web
 * requests on demand.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.OData
{
    using SourceCode.SmartObjects.Services.Endpoints.Common;
    using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
    using SourceCode.SmartObjects.Services.Endpoints.OData.Extensions;
    using SourceCode.SmartObjects.Services.Endpoints.OData.Properties;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;

    /// <summary>
    /// ODataServiceSettings
    /// </summary>
    internal class ODataServiceSettings
    {
        #region not mutable members
        protected readonly Lazy<ICredentials> _credentials;
        protected readonly IEnumerable<HttpHeader> _httpRequestHeaders;
        protected readonly ServiceConfiguration _serviceConfiguration;
        #endregion

        internal ODataServiceSettings(ServiceConfiguration serviceConfiguration, IEnumerable<HttpHeader> httpRequestHeaders)
        {
            _serviceConfiguration = serviceConfiguration;
            // GetCredentials runs only when Credentials is first read. Its result is cached in
            // this Lazy, which copies made by the copy constructor share.
            _credentials = new Lazy<ICredentials>(() => serviceConfiguration.Parent.GetCredentials());
            _httpRequestHeaders = httpRequestHeaders;

            // The pattern fails for both null and non-string values, so the constructor throws
            // before any URI parsing.
            if (!(_serviceConfiguration[Resources.ODataServiceUrl] is string serviceUrl))
            { throw new Exception($"{Resources.ConfigValueIsNullMessage}: {Resources.ODataServiceUrl}."); }

            try
            {
                var uri = new Uri(serviceUrl);
                var lastSegment = uri.Segments.LastOrDefault();
                if (lastSegment != null && lastSegment.Equals("$metadata", StringComparison.OrdinalIgnoreCase))
                {
                    uri = new Uri(uri.AbsoluteUri.Remove(uri.AbsoluteUri.Length - lastSegment.Length));
                }

                ODataServiceUrl = uri;
            }
            catch (UriFormatException ex)
            {
                // A relative or malformed value such as "svc/odata" lands here. It is rethrown
                // with the parser message, the setting name and the raw value, and the original is
                // kept as the inner exception.
                throw new Exception(string.Format(CultureInfo.CurrentCulture, "{0}. {1} [{2}]", ex.Message, Resources.ODataServiceUrl, serviceUrl), ex);
            }
        }

        protected ODataServiceSettings(ODataServiceSettings odataServiceSettings)
        {
            // Copies references rather than values, so both objects read the same configuration
            // and header sequence.
            _credentials = odataServiceSettings._credentials;
            _httpRequestHeaders = odataServiceSettings._httpRequestHeaders;
            _serviceConfiguration = odataServiceSettings._serviceConfiguration;
            ODataServiceUrl = odataServiceSettings.ODataServiceUrl;
        }

        internal AuthenticationMode AuthenticationMode => _serviceConfiguration.ServiceAuthentication.AuthenticationMode;

        internal ICredentials Credentials => _credentials.Value;

        /// <summary>
        /// Gets The metadata file path.
        /// </summary>
        internal string MetadataFilePath
        {
            get
            {
                if (MetadataUrl != null)
                {
                    return null;
                }

                return _serviceConfiguration[Resources.Metadata_Url_Or_File_Path] as string;
            }
        }

        /// <summary>
        /// Gets The metadata URL.
        /// </summary>
        internal Uri MetadataUrl
        {
            get
            {
                // An empty string fails here, so MetadataUrl is null and MetadataFilePath returns
                // that empty string.
                if (_serviceConfiguration[Resources.Metadata_Url_Or_File_Path] is string metadataPathOrUrl
                    && !string.IsNullOrEmpty(metadataPathOrUrl)
                    && Uri.IsWellFormedUriString(metadataPathOrUrl, UriKind.Absolute))
                {
                    return new Uri(metadataPathOrUrl);
                }

                return null;
            }
        }

        internal string OAuthToken
        {
            get { return _serviceConfiguration.ServiceAuthentication.OAuthToken; }
        }

        /// <summary>
        /// Gets the URL for the OData service.
        /// </summary>
        internal Uri ODataServiceUrl
        {
            get;
            private set;
        }

        internal ServiceConfiguration ServiceConfiguration => _serviceConfiguration;

        /// <summary>
        /// This is the raw text, which may be null. The connector applies it as the context Timeout
        /// only when int.TryParse succeeds.
        /// </summary>
        internal string ODataTimeout => _serviceConfiguration[Resources.OData_Timeout] as string;

        internal void AddOrReplaceHeaders(WebRequest webRequest)
        {
            if (webRequest == null)
            {
                throw new ArgumentNullException("webRequest");
            }

            // Applies every configured header to the given request through the shared extension,
            // and the connector calls this for each outgoing request.
            webRequest.AddOrReplaceHeaders(_httpRequestHeaders);
        }
    }
}
