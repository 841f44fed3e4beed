/*
 * Holds a SharePoint client context together with the site URL, cancellation token and retry
 * count, and is built through one of three constructors. The base constructor validates the
 * arguments and creates the context with its request timeout. The access-token and credentials
 * constructors chain to it and then set up authentication on that same context. ExecuteQuery
 * checks for cancellation and then runs the context's retrying execution, and Dispose releases the
 * context.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using Microsoft.SharePoint.Client;
using SourceCode.Sync.Providers.SP.Extensions;

namespace SourceCode.Sync.Providers.SP.Net
{
    internal sealed class ReliableSpContext : IReliableSpContext
    {
        private readonly IReliableSpContext _instance;

        internal ReliableSpContext(string webFullUrl, CancellationToken cancellationToken, int callTimeout, int retryCount)
        {
            if (string.IsNullOrEmpty(webFullUrl))
            {
                throw new ArgumentNullException(nameof(webFullUrl));
            }

            // Zero or negative timeouts and retry counts are rejected, so every constructed
            // instance has a positive timeout and retry count.
            if (callTimeout <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(callTimeout));
            }

            if (retryCount <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(retryCount));
            }

            WebFullUrl = webFullUrl;
            CancellationToken = cancellationToken;
            RetryCount = retryCount;
            SpClientContext = new SpClientContext(webFullUrl) { RequestTimeout = callTimeout };

            // _instance points at this object, so writes through it in the chained constructors
            // land on the same properties and context.
            _instance = this;
        }

        internal ReliableSpContext(string webFullUrl, string accessToken, CancellationToken cancellationToken, int callTimeout, int retryCount)
            : this(webFullUrl, cancellationToken, callTimeout, retryCount)
        {
            if (string.IsNullOrEmpty(webFullUrl))
            {
                throw new ArgumentNullException(nameof(webFullUrl));
            }

            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentNullException(nameof(accessToken));
            }

            if (callTimeout <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(callTimeout));
            }

            AccessToken = accessToken;
            _instance.AccessToken = accessToken;
            // With a bearer token, the context sends no built-in authentication and does not fetch
            // a form digest; the header set below carries the identity instead.
            SpClientContext.AuthenticationMode = ClientAuthenticationMode.Anonymous;
            SpClientContext.FormDigestHandlingEnabled = false;

            // The handler runs before every request the context sends and captures the
            // constructor's accessToken, so assigning AccessToken later does not change the
            // header.
            SpClientContext.ExecutingWebRequest += (sender, webRequestEventArgs) =>
            {
                webRequestEventArgs.WebRequest.Headers["Authorization"] = "Bearer " + accessToken;
            };

            _instance.SpClientContext = SpClientContext;
        }

        internal ReliableSpContext(string webFullUrl, ICredentials credentials, CancellationToken cancellationToken, int callTimeout, int retryCount)
            : this(webFullUrl, cancellationToken, callTimeout, retryCount)
        {
            if (string.IsNullOrEmpty(webFullUrl))
            {
                throw new ArgumentNullException(nameof(webFullUrl));
            }

            if (callTimeout <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(callTimeout));
            }

            // Credentials may be null here; nothing in this constructor checks them.
            _instance.SpClientContext.Credentials = credentials;
        }

        /// <summary>
        /// Executes the query with retries incase of an exception.
        /// </summary>
        /// <param name="queryDetails">Details of the user/group query.</param>
        public void ExecuteQuery(QueryDetails queryDetails)
        {
            // Cancellation is checked once, before the request is sent; a token cancelled while
            // the query is running is not observed here.
            CancellationToken.ThrowIfCancellationRequested();

            _instance.SpClientContext.ExecuteQueryWithIncrementalRetry(queryDetails, 3, 100);
        }

        /// <inheritdoc />
        public string AccessToken { get; set; }

        /// <inheritdoc />
        internal string WebFullUrl { get; }

        /// <inheritdoc />
        internal CancellationToken CancellationToken { get; }

        /// <inheritdoc />
        public int RetryCount { get; }

        /// <summary>
        /// Gets the SharePoint client context for the web.
        /// </summary>
        /// <value>The context for the web.</value>
        public ISpClientContext SpClientContext { get; set; }

        #region Disposing

        /// <inheritdoc />
        public void Dispose()
        {
            // Do not change this code. Put clean-up code in Dispose(disposing) method
            Dispose(true);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // Only the disposing path releases anything, and the client context is the one
            // resource this class holds.
            if (disposing)
            {
                SpClientContext?.Dispose();
            }
        }

        #endregion
    }
}
