/*
 * Checks whether an exception chain ends in a WebException whose HTTP response has a given status
 * code. The typed overloads convert the code to int and delegate to the int version.
 */
using System;
using System.Net;

namespace SourceCode.SmartObjects.Services.Exchange
{
    internal static class ExceptionHelper
    {
        internal static bool IsBaseWebExceptionStatusCode(Exception ex, HttpStatusCode httpStatusCodeExtended)
        {
            return IsBaseWebExceptionStatusCode(ex, (int)httpStatusCodeExtended);
        }

        internal static bool IsBaseWebExceptionStatusCode(Exception ex, System.Net.HttpStatusCode httpStatusCode)
        {
            return IsBaseWebExceptionStatusCode(ex, (int)httpStatusCode);
        }

        internal static bool IsBaseWebExceptionStatusCode(Exception ex, int httpStatusCode)
        {
            if (ex == null)
            {
                return false;
            }

            // Only the innermost exception is examined, so a WebException that itself wraps an
            // inner exception is not matched.
            var wsEx = ex.GetBaseException() as WebException;
            if (wsEx?.Response is HttpWebResponse response)
            {
                // A WebException without an HTTP response, such as a connection failure, returns
                // false.
                return (int)response.StatusCode == httpStatusCode;
            }

            return false;
        }
    }
}
