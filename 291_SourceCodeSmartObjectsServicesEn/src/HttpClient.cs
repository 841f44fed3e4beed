/*
 * Fetches the resource at a URI as a stream and applies the service's authentication settings to
 * the request. The constructor builds one WebRequest from the location. GetResponseStream
 * configures that request for the chosen authentication mode and sends it. If the server answers
 * with a Basic authentication challenge, GetResponse sends a fresh request that carries a Basic
 * header built from the static user name and password.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Principal;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    internal class HttpClient
    {
        private readonly WebRequest _request;        

        public HttpClient(string location)
        {            
            // Throws for a null, relative or malformed location, before any request exists.
            var uri = new Uri(location);
            _request = WebRequest.Create(uri);
        }

        public Stream GetResponseStream(ServiceAuthentication authenticationSettings, bool authenticate)
        {
            // File URIs create a FileWebRequest, which takes no authentication, so every auth mode
            // is skipped for them; so it is when the instance reads its descriptor anonymously.
            if (authenticate && !(_request is FileWebRequest))
            {
                // Modes not listed, such as Static, leave the request unchanged here. Static
                // credentials are used only in the Basic retry.
                switch (authenticationSettings.AuthenticationMode)
                {
                    case AuthenticationMode.OAuth:
                        // The header value comes from the broker's prefix, used as a format string
                        // with the OAuth token substituted into it.
                        _request.Headers.Add(HttpRequestHeader.Authorization, string.Format(CultureInfo.InvariantCulture, Broker.GetAuthorizationHeaderPrefix(authenticationSettings.Parent), authenticationSettings.OAuthToken));
                        break;
                    case AuthenticationMode.Impersonate:
                        _request.Credentials = CredentialCache.DefaultCredentials;
                        _request.PreAuthenticate = true;
                        break;
                    case AuthenticationMode.ServiceAccount:
                        // The service account credentials come from the grandparent of the
                        // authentication settings.
                        _request.Credentials = authenticationSettings.Parent.Parent.GetCredentials();
                        _request.ImpersonationLevel = TokenImpersonationLevel.Impersonation;
                        _request.PreAuthenticate = true;
                        break;
                    case AuthenticationMode.SSO:
                        // SSO throws before any request is sent.
                        throw new NotImplementedException(Resources.Exception_SSONotSupported);
                }
            }

            // A null response yields a null stream rather than an exception.
            return GetResponse(authenticationSettings)?.GetResponseStream();
        }

        private WebResponse GetResponse(ServiceAuthentication authentication)
        {
            try
            {
                return _request.GetResponse();
            }
            catch (WebException ex) when (ex.Response.IsRequestingBasicAuthentication())
            {
                // Only Static mode has a user name and password to answer a Basic challenge. Any
                // other mode is wrapped in RestServiceException.
                if (authentication.AuthenticationMode != AuthenticationMode.Static)
                {
                    throw new RestServiceException(Resources.Exception_BasicAuthenticationRequiresStaticCredentials, ex);
                }

                // A new request on the same URI. It carries only the Basic header, not the
                // credentials or headers set on the first request.
                var basicRequest = WebRequest.Create(_request.RequestUri);
                // For user "a" and password "b", the header is "Basic YTpi", which is Base64 of
                // "a:b". ASCII encoding turns any non-ASCII character into '?'.
                basicRequest.Headers.Add(HttpRequestHeader.Authorization, "Basic" + ' ' + (Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(authentication.UserName + ':' + authentication.Password))));
                
                // Failures of this retry are not caught here.
                return basicRequest.GetResponse();
            }
        }
    }
}
