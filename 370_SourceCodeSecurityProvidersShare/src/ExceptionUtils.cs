/*
 * Turns any exception into a TargetInvocationException whose message is the generic resource
 * format filled with the provider name and a short cause. PrepareException searches the
 * inner-exception chain for a WebException and hands it to PrepareWebException, which maps HTTP
 * status codes to resource strings; the original exception is kept as the inner exception.
 */
using System;
using System.Net;
using System.Reflection;
using System.Text;
using SourceCode.Security.Providers.SharePoint.Properties;
namespace SourceCode.Security.Providers.SharePoint
{
    internal static class ExceptionUtils
    {
        /// <summary>
        /// Removes the unnessary SharePoint details and provides them in a simple Exception format, similar to the Generic Exception output.
        /// </summary>
        public static Exception PrepareException(this Exception ex, string providerName)
        {
            // Keeps the outermost exception so the wrapper carries the full original chain while
            // ex moves down it.
            Exception innerEx = ex;

            // The first WebException found wins; otherwise the loop stops at the deepest
            // exception, whose message is used below.
            while (true)
            {
                WebException webEx = ex as WebException;
                if (webEx != null)
                {
                    return PrepareWebException(webEx, providerName, innerEx);
                }
                if (ex.InnerException == null)
                {
                    break;
                }
                ex = ex.InnerException;
            }

            return new TargetInvocationException(String.Format(Resources.GenericException, providerName, ex.Message), innerEx);
        }

        private static Exception PrepareWebException(WebException ex, string providerName, Exception innerException)
        {
            string message = ex.Message;

            // Without an HTTP response, the WebException's own message is kept.
            HttpWebResponse res = ex.Response as HttpWebResponse;
            if (res != null)
            {
                message = null;
                try
                {
                    // The resource key is the enum member name, e.g. HttpStatusCode.NotFound gives
                    // "NotFound"; a missing key or failed lookup leaves message null or empty.
                    message = SimplifiedWebExceptions.ResourceManager.GetString(res.StatusCode.ToString());
                }
                catch { }
                // default message if the HttpStatusCode is not handled yet
                if (String.IsNullOrEmpty(message))
                {
                    message = String.Format(SimplifiedWebExceptions.Generic, res.StatusDescription);
                }
            }
            return new TargetInvocationException(String.Format(Resources.GenericException, providerName, message), innerException);
        }
    }
}
