namespace SourceCode.SharePoint15.Client
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Net;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.Taxonomy;

    using SourceCode.SharePoint15.Client.Properties;
    using SourceCode.SharePoint15.Client.Shared.RegionalSettings;

    /// <summary>
    /// We extend the Microsoft ClientContext class to put the context in an error state when a Server Exception occurs.
    /// </summary>
    /// <seealso cref="Microsoft.SharePoint.Client.ClientContext" />
    internal class ErrorTrackingClientContext : ClientContext
    {
        /// <summary>
        /// Server error type names that, on their own, do not put the context into the error state.
        /// </summary>
        private static readonly HashSet<string> _safeExceptions;
        /// <summary>
        /// Server error codes that, on their own, do not put the context into the error state.
        /// </summary>
        private static readonly HashSet<int> _safeErrorCodes;

        static ErrorTrackingClientContext()
        {
            // Ordinal comparison, so type names must match the server's casing exactly.
            _safeExceptions = new HashSet<string>(StringComparer.Ordinal)
            {
                "System.ArgumentException", // "Die Spalte 'UIVersionLabel_x0028_Edit_x0029_' ist nicht vorhanden. Sie können möglicherweise keine Sortierungaktionen ausführen, da die erforderliche Spalte nicht vorhanden ist. Bitte setzen Sie die SortBehavior-Eigenschaft des SPViewFields-Objekts auf SPSortBehavior.Empty, bevor Sie AggregationColumns, CamlQuery, Paging, PrimarySortColumn oder SecondarySortColumn verwenden."
            };

            _safeErrorCodes = new HashSet<int>
            {
                -2130575342
            };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorTrackingClientContext"/> class.
        /// </summary>
        /// <param name="webFullUrl">Full pathname of the web file.</param>
        public ErrorTrackingClientContext(string webFullUrl)
            : base(webFullUrl)
        {
            // Starts the tick count at construction so an unused context still has a last-activity
            // time.
            this.LastRequest = Environment.TickCount;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorTrackingClientContext"/> class.
        /// </summary>
        /// <param name="webFullUrl">Full pathname of the web file.</param>
        public ErrorTrackingClientContext(Uri webFullUrl)
            : base(webFullUrl)
        {
            this.LastRequest = Environment.TickCount;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object is in error state.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this object is in error state; otherwise, <c>false</c>.
        /// </value>
        public bool IsInErrorState { get; private set; }

        /// <summary>
        /// Gets or sets the last request.
        /// </summary>
        /// <value>
        /// The last request.
        /// </value>
        public long LastRequest { get; private set; }

        /// <summary>
        /// Executes query.
        /// </summary>
        public override void ExecuteQuery()
        {
            // The parameterless override always marks the context as failed on unexpected,
            // non-server, non-web exceptions.
            this.ExecuteQuery(true);
        }

        /// <summary>
        /// Executes query.
        /// </summary>
        /// <param name="placeContextInErrorStateOnFail">if set to <c>true</c> [place context in error state on fail].</param>
        public void ExecuteQuery(bool placeContextInErrorStateOnFail)
        {
            try
            {
                // Environment.TickCount is an int that wraps roughly every 24.9 days and can be
                // negative, so callers comparing LastRequest values must allow for that.
                this.LastRequest = Environment.TickCount;

                try
                {
                    // A server InvalidOperationException is retried exactly once; if the retry
                    // throws, that exception goes to the outer handlers as usual.
                    base.ExecuteQuery();
                }
                catch (ServerException ex) when (ex.ServerErrorTypeName.Equals("System.InvalidOperationException", StringComparison.OrdinalIgnoreCase))
                {
                    // If there is an error, it may be due to a regional setting update!
                    //  - Retry the request one final time to get an updated regional settings and ignore if error occurs again.
                    base.ExecuteQuery();
                }

                // Reading Web.RegionalSettings here throws if those properties were not loaded by
                // the caller; that exception is handled by the general catch below.
                SharePointRegionalSettings.SharePointTimeZoneInfo = new SharePointTimeZoneInfo(this.Web.RegionalSettings.TimeZone.Id);

                // Ignore requests that fail
                this.LastRequest = Environment.TickCount;
            }
            catch (ServerException ex)
            {
                // Once set, the error state stays set; a later safe or successful call never
                // clears it. Server errors bypass placeContextInErrorStateOnFail.
                this.IsInErrorState = this.IsInErrorState || (!_safeExceptions.Contains(ex.ServerErrorTypeName) && !_safeErrorCodes.Contains(ex.ServerErrorCode));

                if (!string.IsNullOrEmpty(ex.ServerErrorTraceCorrelationId))
                {
                    // Data.Add throws if the key already exists, for example when the same
                    // exception object is seen twice.
                    ex.Data.Add("SPRequestGuid", ex.ServerErrorTraceCorrelationId);
                }

                throw;
            }
            #pragma warning disable CA1031 // Do not catch general exception types
            catch (WebException exception)
            #pragma warning restore CA1031 // Do not catch general exception types
            {
                var spRequestGuid = new KeyValuePair<object, object>(null, null);
                var xMsDiagnostics = new KeyValuePair<object, object>(null, null);

                // Diagnostic headers are only copied when the header text mentions SPRequestGuid
                // in any casing.
                if (exception.Response != null && exception.Response.Headers.ToString().ToLowerInvariant().Contains("sprequestguid"))
                {
                    var xTraceId = exception.Response.Headers["x-ms-diagnostics"];
                    if (xTraceId != null)
                    {
                        xMsDiagnostics = new KeyValuePair<object, object>("x-ms-diagnostics", xTraceId);
                        exception.Data.Add(xMsDiagnostics.Key, xMsDiagnostics.Value);
                    }

                    var spRequestId = exception.Response.Headers["SPRequestGuid"];
                    if (spRequestId != null)
                    {
                        spRequestGuid = new KeyValuePair<object, object>("SPRequestGuid", spRequestId);
                        exception.Data.Add(spRequestGuid.Key, spRequestGuid.Value);
                    }
                }

                // A 404 is replaced by a new exception carrying the site-not-found message; the
                // original is not attached as inner exception, so only the copied header values
                // survive.
                if (exception.Response is HttpWebResponse webResponse && webResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    var rewrittenWebException = new WebException(Resources.error_SiteNotFound);

                    if (xMsDiagnostics.Value != null)
                    {
                        rewrittenWebException.Data.Add(xMsDiagnostics.Key, xMsDiagnostics.Value);
                    }

                    if (spRequestGuid.Value != null)
                    {
                        rewrittenWebException.Data.Add(spRequestGuid.Key, spRequestGuid.Value);
                    }

                    throw rewrittenWebException;
                }

                // Non-404 web errors are rethrown unchanged and do not change the error state.
                throw;
            }
            catch (Exception ex)
            {
                // When false, callers can let unexpected failures pass without disabling the
                // context.
                if (placeContextInErrorStateOnFail)
                {
                    this.IsInErrorState = true;
                }
                
                // IsPropertyAvailable avoids a further server round trip or a not-initialized
                // exception while already handling a failure.
                if (this.Web.IsPropertyAvailable("Language"))
                {
                    ex.Data.Add("Language", this.Web.Language);
                }

                throw;
            }
        }

        /// <summary>
        /// Called when [executing web request].
        /// </summary>
        /// <param name="args">The <see cref="WebRequestEventArgs"/> instance containing the event data.</param>
        protected override void OnExecutingWebRequest(WebRequestEventArgs args)
        {
            // Allow CALRELIO to be tracked as per ISV instructions: https://blogs.msdn.microsoft.com/sharepoint_strategery/2013/08/01/guidelines-and-best-practices-for-isvs-when-using-the-sharepoint-client-object-model/
            args.WebRequestExecutor.WebRequest.UserAgent = "ISV|CALRELIO|SP15CSOM/1.0";
            // The user agent is set before the base call so the base handlers and subscribers see
            // the final value.
            base.OnExecutingWebRequest(args);
        }
    }
}
