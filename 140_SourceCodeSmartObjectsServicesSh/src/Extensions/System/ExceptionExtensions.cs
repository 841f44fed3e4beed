/*
 * Decides whether an exception is worth retrying and reports a short reason. Known SharePoint
 * server error messages and configured transient HTTP status codes count as transient, and nothing
 * counts while transient retries are switched off.
 */
using System;
using System.Net;
using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Extensions.System
{
    public static class ExceptionExtensions
    {

        public static bool IsTransient(this Exception ex, out string reason, uint localeId = 0)
        {
            if (!TransientExceptionHandler.TransientRetriesEnabled)
            {
                reason = null;
                return false;
            }

            // Checks run on the innermost exception so wrapped client errors are still recognized.
            var unwrappedEx = ex.GetBaseException();

            switch (unwrappedEx)
            {
                case ServerException serverEx:
                    if (unwrappedEx.Message.ToLowerInvariant().Contains("descriptionresource")
                        || unwrappedEx.Message.ToLowerInvariant().Contains("creatablesinfo")
                        || unwrappedEx.Message.ToLowerInvariant().Contains("version")
                        || unwrappedEx.Message.ToLowerInvariant().Contains("getdlppolicytip")
                        )
                    {
                        reason = "SPClient 16 incompatibility with On-Prem";
                        return true;
                    }
                    if (unwrappedEx.Message.ToLower().Contains("too many resources"))
                    {
                        reason = "Too many reasources";
                        return true;
                    }
                    // The locale-specific 503 text is looked up only when a locale was supplied;
                    // zero skips this check.
                    if (localeId > 0)
                    {
                        var match503 = TransientExceptionHandler.Get503StringMatchForLocaleId(localeId);
                        if (match503 != null && unwrappedEx.Message.ToLower().Contains(match503))
                        {
                            reason = "Too many reasources";
                            return true;
                        }
                    }
                    break;
            }

            // Server errors that matched nothing above reach here; they are not web exceptions, so
            // they end as non-transient with a null reason.
            var wEx = unwrappedEx as WebException;
            var webResponse = wEx?.Response as HttpWebResponse;

            if (webResponse != null)
            {
                // The reason is the status enum name, for example 503 gives "ServiceUnavailable".
                // It is set even when the code turns out not to be transient.
                reason = webResponse.StatusCode.ToString();

                return TransientExceptionHandler.TransientHttpStatusCodes.Contains((int)webResponse.StatusCode);
            }

            reason = null;
            return false;
        }
    }
}
