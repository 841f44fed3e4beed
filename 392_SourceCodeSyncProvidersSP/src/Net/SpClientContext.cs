/*
 * Wraps the CSOM ClientContext behind ISpClientContext so callers work through the interface. Each
 * interface member is implemented explicitly and forwards to the matching base member, so these
 * members are reachable only through an interface reference. Objects and queries loaded through it
 * are fetched when ExecuteQuery runs, and ExecuteQuery blocks on the base asynchronous execution,
 * so a failure surfaces as the original exception rather than an AggregateException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using Microsoft.SharePoint.Client;

namespace SourceCode.Sync.Providers.SP.Net
{
    /// <summary>
    /// Wrapper for <see cref="T:Microsoft.SharePoint.Client.ClientContext"/>.
    /// Used for mocking purpose.
    /// </summary>
    internal sealed class SpClientContext : ClientContext, ISpClientContext
    {
        internal SpClientContext(string webFullUrl) : base(webFullUrl)
        {
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
        public void ExecuteQuery()
        {
            (this as ClientRuntimeContext).ExecuteQueryAsync().GetAwaiter().GetResult();
        }

        ICredentials ISpClientContext.Credentials
        {
            get { return Credentials; }
            set { Credentials = value; }
        }

        ClientAuthenticationMode ISpClientContext.AuthenticationMode
        {
            get { return AuthenticationMode; }
            set { AuthenticationMode = value; }
        }

        bool ISpClientContext.FormDigestHandlingEnabled
        {
            get { return FormDigestHandlingEnabled; }
            set { FormDigestHandlingEnabled = value; }
        }

        int ISpClientContext.RequestTimeout
        {
            get { return RequestTimeout; }
            set { RequestTimeout = value; }
        }

        Site ISpClientContext.Site
        {
            get { return Site; }
        }

        Web ISpClientContext.Web
        {
            get { return Web; }
        }

        Version ISpClientContext.ServerVersion
        {
            get { return ServerVersion; }
        }

        /// <summary>
        /// The retrievals limit which properties the server returns for the object.
        /// </summary>
        void ISpClientContext.Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals)
        {
            base.Load(clientObject, retrievals);
        }

        /// <summary>
        /// The returned sequence is filled by the next query execution, not by this call.
        /// </summary>
        IEnumerable<T> ISpClientContext.LoadQuery<T>(IQueryable<T> clientObjects)
        {
            return LoadQuery(clientObjects);
        }

        IEnumerable<T> ISpClientContext.LoadQuery<T>(ClientObjectCollection<T> clientObjects)
        {
            return LoadQuery(clientObjects);
        }

        /// <summary>
        /// Handlers added through the interface attach to the base event, which is how the bearer
        /// header from ReliableSpContext gets onto each request.
        /// </summary>
        event EventHandler<WebRequestEventArgs> ISpClientContext.ExecutingWebRequest
        {
            add { ExecutingWebRequest += value; }
            remove { ExecutingWebRequest -= value; }
        }
    }
}
