using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using Microsoft.SharePoint.Client;

namespace SourceCode.Sync.Providers.SP.Net
{
    /// <summary>
    /// The client context of a site, as the reliable context drives it: its site and web, the
    /// loads it queues and the query that sends them.
    /// </summary>
    internal interface ISpClientContext : IDisposable
    {
        ICredentials Credentials { get; set; }

        ClientAuthenticationMode AuthenticationMode { get; set; }

        bool FormDigestHandlingEnabled { get; set; }

        int RequestTimeout { get; set; }

        Site Site { get; }

        Web Web { get; }

        Version ServerVersion { get; }

        void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject;

        IEnumerable<T> LoadQuery<T>(IQueryable<T> clientObjects) where T : ClientObject;

        IEnumerable<T> LoadQuery<T>(ClientObjectCollection<T> clientObjects) where T : ClientObject;

        void ExecuteQuery();

        event EventHandler<WebRequestEventArgs> ExecutingWebRequest;
    }
}
