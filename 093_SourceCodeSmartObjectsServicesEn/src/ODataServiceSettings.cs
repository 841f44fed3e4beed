/*
 * Holds the settings used to reach an OData service, taken from a service configuration: service
 * URL, authentication mode, OAuth token, credentials, metadata location, timeout and extra request
 * headers. The main constructor checks the service URL and strips a trailing $metadata segment, so
 * a missing or malformed URL fails when the settings are built rather than at request time. The
 * protected copy constructor lets derived settings share the same configuration, headers, URL and
 * lazily resolved credentials. Every other property reads the configuration again on each access.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Properties;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4
{
    internal class ODataServiceSettings
    {
        protected readonly Lazy<ICredentials> _credentials;
        protected readonly IEnumerable<HttpHeader> _httpRequestHeaders;
        protected readonly ServiceConfiguration _serviceConfiguration;

        internal ODataServiceSettings(ServiceConfiguration serviceConfiguration, IEnumerable<HttpHeader> httpRequestHeaders)
        {
            _serviceConfiguration = serviceConfiguration;
            // Credentials are resolved from the parent configuration on first access and then
            // cached. Copies made through the protected constructor share this same Lazy, so the
            // lookup happens at most once across them.
            _credentials = new Lazy<ICredentials>(() => serviceConfiguration.Parent.GetCredentials());
            _httpRequestHeaders = httpRequestHeaders;
            var serviceUrl = _serviceConfiguration[Resources.ODataServiceUrl] as string;
            // The `as string` cast means that a missing value and a non-string value both end in
            // this exception.
            if (serviceUrl == null)
                throw new Exception(string.Format(CultureInfo.CurrentCulture, "{0}: {1}.", Resources.ConfigValueIsNullMessage, Resources.ODataServiceUrl));
            try
            {
                var odataServiceUrl = new Uri(serviceUrl);
                var lastSegment = odataServiceUrl.Segments.LastOrDefault();
                if (lastSegment != null && lastSegment.Equals("$metadata", StringComparison.OrdinalIgnoreCase))
                {
                    //Added to remove "$metadata" form the uri; e.g. "http://odata.org/$metadata" => "http://odata.org/"
                    odataServiceUrl = new Uri(odataServiceUrl.AbsoluteUri.Remove(odataServiceUrl.AbsoluteUri.Length - lastSegment.Length));
                }
                ODataServiceUrl = odataServiceUrl;
            }
            catch (UriFormatException ex)
            {
                // Rethrows with the setting name and the raw value added, and keeps the parse
                // error as the inner exception.
                throw new Exception(string.Format(CultureInfo.CurrentCulture, "{0}. {1} [{2}]", ex.Message, Resources.ODataServiceUrl, serviceUrl), ex);
            }
        }

        protected ODataServiceSettings(ODataServiceSettings odataServiceSettings)
        {
            _credentials = odataServiceSettings._credentials;
            _httpRequestHeaders = odataServiceSettings._httpRequestHeaders;
            _serviceConfiguration = odataServiceSettings._serviceConfiguration;
            ODataServiceUrl = odataServiceSettings.ODataServiceUrl;
        }

        internal AuthenticationMode AuthenticationMode
        {
            get { return _serviceConfiguration.ServiceAuthentication.AuthenticationMode; }
        }

        internal ICredentials Credentials
        {
            get { return _credentials.Value; }
        }

        internal string MetadataFilePath
        {
            get
            {
                // When the configured value is a well-formed absolute URI, it counts as a metadata
                // URL, and the file path reads as null.
                if (MetadataUrl != null) return null;
                return _serviceConfiguration[Resources.Metadata_Url_Or_File_Path] as string;
            }
        }

        internal Uri MetadataUrl
        {
            get
            {
                var metadataUrlOrFilePath = _serviceConfiguration[Resources.Metadata_Url_Or_File_Path] as string;
                if (!string.IsNullOrEmpty(metadataUrlOrFilePath) && Uri.IsWellFormedUriString(metadataUrlOrFilePath, UriKind.Absolute))
                    return new Uri(metadataUrlOrFilePath);
                else return null;
            }
        }

        internal string OAuthToken
        {
            get { return _serviceConfiguration.ServiceAuthentication.OAuthToken; }
        }

        internal Uri ODataServiceUrl { get; private set; }

        internal ServiceConfiguration ServiceConfiguration
        {
            get { return _serviceConfiguration; }
        }

        /// <summary>
        /// Returned as the raw configured string; no parsing or default is applied here.
        /// </summary>
        internal string ODataTimeout { get { return _serviceConfiguration[Resources.OData_Timeout] as string; } }

        internal void AddOrReplaceHeaders(WebRequest webRequest)
        {
            if (webRequest == null) throw new ArgumentNullException("webRequest");
            // Applies the headers given at construction to each request passed in.
            webRequest.AddOrReplaceHeaders(_httpRequestHeaders);
        }
    }
}
