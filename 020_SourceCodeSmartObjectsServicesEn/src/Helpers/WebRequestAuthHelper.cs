/*
 * Adds an Authorization header to an outgoing web request from the service configuration's
 * authentication settings.
 */
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.OData.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Net;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Helpers
{
    public static class WebRequestAuthHelper
    {
        /// <summary>
        /// The header format comes from configuration and defaults to Bearer {0}. OAuth mode fills
        /// it with the token. In other modes only formats starting with Basic add a header. Exactly
        /// Basic {0} gets the Base64 of user:password, so user u with password p gives Basic dTpw;
        /// any other Basic format is sent unchanged. Static mode with an empty user name or
        /// password throws before encoding.
        /// </summary>
        internal static void AddAuthHeaders(
          WebRequest webRequest,
          ServiceConfiguration config)
        {
            string format = config[Resources.AuthorizationHeaderFormat] as string ?? "Bearer {0}";
            if (config.ServiceAuthentication.AuthenticationMode == AuthenticationMode.OAuth)
            {
                webRequest.AddOrReplaceHeader(new HttpHeader()
                {
                    Name = "Authorization",
                    Value = string.Format(format, config.ServiceAuthentication.OAuthToken)
                });
            }
            else
            {
                if (!format.StartsWith("Basic"))
                    return;
                if (format == "Basic {0}")
                {
                    if (config.ServiceAuthentication.AuthenticationMode == AuthenticationMode.Static && (config.ServiceAuthentication.UserName == string.Empty || config.ServiceAuthentication.Password == string.Empty))
                        throw new ArgumentException(Resources.MessageEmptyUsernamePasswordBasicStatic);
                    // Encoding.ASCII turns characters outside ASCII into '?' before the Base64
                    // step.
                    format = string.Format(format, Convert.ToBase64String(Encoding.ASCII.GetBytes(config.ServiceAuthentication.UserName + ":" + config.ServiceAuthentication.Password)));
                }
                webRequest.AddOrReplaceHeader(new HttpHeader()
                {
                    Name = "Authorization",
                    Value = format
                });
            }
        }
    }
}
