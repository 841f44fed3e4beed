/*
 * Turns exceptions into JSON error strings. BuildErrorFromException goes to the innermost
 * exception and serializes it as an Error. BuildOAuthErrorFromException returns an OAuthError
 * carrying a resource message and a URL when the authentication exception's custom data begins
 * with "http"; otherwise it falls back to the generic builder.
 */
using Newtonsoft.Json;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.HostClientAPI;
using SourceCode.Hosting.Exceptions;
using SourceCode.WebDesigner.Config.Properties;
using System;


namespace SourceCode.WebDesigner.Config.CtxPlugin
{
    public class CtxPluginException
    {
        public string BuildErrorFromException(Exception exception)
        {
            // Recursion follows InnerException to the deepest exception, so only that one is
            // reported: a wrapper around an IOException yields the IOException's details.
            if (exception.InnerException != null)
            {
                return BuildErrorFromException(exception.InnerException);
            }

            // error holds ToString(), which includes the type and stack trace; exceptionMessage
            // holds only Message.
            var error = new Error
            {
                error = exception.ToString(),
                exceptionMessage = exception.Message
            };
            return JsonConvert.SerializeObject(error);
        }

        public string BuildOAuthErrorFromException(SourceCode.Hosting.Exceptions.AuthenticationException authE)
        {
            if (authE.CustomData != null)
            {
                if (authE.CustomData.ToString().StartsWith("http", StringComparison.OrdinalIgnoreCase) || authE.CustomData.ToString().StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    string url = authE.CustomData;
                    if (!string.IsNullOrEmpty(url))
                    {
                        var error = new OAuthError();
                        error.error = Resources.AuthError;
                        error.url = url;
                        return JsonConvert.SerializeObject(error);
                    }
                    else
                    {
                        return BuildErrorFromException(authE);
                    }
                }
            }
            // Null or non-URL custom data ends up in the generic Error shape.
            return BuildErrorFromException(authE);
        }
    }
    public class Error
    {
        public string error { get; set; }
        public string exceptionMessage { get; set; }
    }

    public class OAuthError : Error
    {
        public string url { get; set; }
    }

}
