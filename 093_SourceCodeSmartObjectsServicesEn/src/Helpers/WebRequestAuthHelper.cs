/*
 * Sets the Authorization header of an outgoing web request from the service configuration. The
 * header format comes from configuration and defaults to "Bearer {0}". OAuth mode fills the format
 * with the token, and a format starting with "Basic" produces a Basic header. In every other case
 * no header is added.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers
{
	using Common;
	using Extensions;
	using Management;
	using Microsoft.OData.Client;
	using ServiceSDK.Objects;
	using ServiceSDK.Types;
	using System;
	using System.Net;
	using System.Text;
	using Properties;

	public static class WebRequestAuthHelper
    {
        #region Methods

        internal static void AddAuthHeaders(WebRequest webRequest, ServiceConfiguration config)
        {
			// When the configured value is not a string, for example null, the Bearer format is
			// used.
			string authHeaderValue = config[Resources.AuthorizationHeaderFormat] as string ?? "Bearer {0}";
            if (config.ServiceAuthentication.AuthenticationMode == AuthenticationMode.OAuth)
            {
                webRequest.AddOrReplaceHeader(new HttpHeader
                {
                    Name = "Authorization",
					Value = string.Format(authHeaderValue, config.ServiceAuthentication.OAuthToken)
                });
            }

			// Basic
			else if(authHeaderValue.StartsWith("Basic"))
            {
	            // Only the exact format "Basic {0}" gets encoded credentials; any other Basic
	            // format is sent as written. Example: user "a" and password "b" encode "a:b" as
	            // "YTpi", giving "Basic YTpi".
	            if(authHeaderValue == "Basic {0}")
	            {
		            // Validate empty credentials
		            if(config.ServiceAuthentication.AuthenticationMode == AuthenticationMode.Static)
		            {
			            // Only Static mode checks the credentials, and only against string.Empty.
			            if(config.ServiceAuthentication.UserName == string.Empty || config.ServiceAuthentication.Password == string.Empty)
				            throw new ArgumentException(Resources.MessageEmptyUsernamePasswordBasicStatic);
		            }

		            // Format header value
					authHeaderValue = string.Format(authHeaderValue,
						Convert.ToBase64String(Encoding.ASCII.GetBytes(config.ServiceAuthentication.UserName + ':' + config.ServiceAuthentication.Password)));
	            }

                webRequest.AddOrReplaceHeader(new HttpHeader
                {
                    Name = "Authorization",
					Value = authHeaderValue
                });
            }
        }
        #endregion
    }
}
