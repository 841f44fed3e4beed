using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Authentication;
using SourceCode.SharePoint15.Client.Shared.RegionalSettings;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;

namespace SourceCode.SharePoint15.Client
{
    /// <summary>
    ///     SharePoint service base structure.
    /// </summary>
    public class Context : IDisposable
    {
        #region PooledContextKey structure

        private struct PooledContextKey : IEquatable<PooledContextKey>
        {
            public readonly int HashCode;
            public readonly string SiteUrl;
            public readonly string Username;
            public readonly bool IsOffice365;
            public readonly string OAuthToken;

            public PooledContextKey(string siteUrl, string username, bool office365, string oAuthToken)
            {
                SiteUrl = siteUrl;
                Username = username;
                IsOffice365 = office365;
                OAuthToken = oAuthToken;

                // Null fields contribute -1, and the flag contributes -5 or 5. Multiplication
                // binds tighter than XOR, so each term is scaled before combining. The hash is
                // computed once because all fields are readonly.
                HashCode = (siteUrl == null ? -1 : StringComparer.OrdinalIgnoreCase.GetHashCode(siteUrl)) ^
                           (username == null ? -1 : StringComparer.OrdinalIgnoreCase.GetHashCode(username)) * 3 ^
                           (office365 ? -1 : 1) * 5 ^
                           (oAuthToken == null ? -1 : StringComparer.Ordinal.GetHashCode(oAuthToken)) * 7;
            }

            /// <summary>
            /// The password is not part of the key. A live entry for the same site, user, flag and
            /// token is reused by Acquire only when the same password is passed.
            /// </summary>
            public bool Equals(PooledContextKey other)
            {
                return IsOffice365 == other.IsOffice365 &&
                       StringComparer.OrdinalIgnoreCase.Equals(Username, other.Username) &&
                       StringComparer.OrdinalIgnoreCase.Equals(OAuthToken, other.OAuthToken) &&
                       StringComparer.OrdinalIgnoreCase.Equals(SiteUrl, other.SiteUrl);
            }

            public override bool Equals(object obj)
            {
                return obj is PooledContextKey && Equals((PooledContextKey)obj);
            }

            public override int GetHashCode()
            {
                return HashCode;
            }
        }

        #endregion

        #region PooledContext class

        private class PooledContext
        {
            public ErrorTrackingClientContext ClientContext;
            public Authenticate Auth = new Authenticate();
            public string SiteUrl;
            public bool Office365;
            public string Username = string.Empty;
            public SecureString Password;
            public int ServiceTimeout = int.MinValue;
            public string OAuthToken;
            public int SharePointTimeZoneId { get; set; }
            public bool IsDisposed;
            public int Users;

            public PooledContext(string siteUrl, string username, SecureString password, bool office365, string oAuthToken, int serviceTimeOut)
            {
                SiteUrl = siteUrl;
                Office365 = office365;
                Username = username;
                Password = password;
                ServiceTimeout = serviceTimeOut;
                OAuthToken = oAuthToken;

                // A username takes precedence over a token, and the current identity is used only
                // when both are empty. The cast throws if Auth returns any other context type.
                if (!String.IsNullOrEmpty(username))
                    ClientContext = (ErrorTrackingClientContext)Auth.GetAuthenticatedContext(siteUrl, Username, Password, Office365);
                else if (!String.IsNullOrEmpty(OAuthToken))
                    ClientContext = (ErrorTrackingClientContext)Auth.GetAuthenticatedContext(siteUrl, OAuthToken);
                else
                    ClientContext = (ErrorTrackingClientContext)Auth.GetAuthenticatedContext(siteUrl);

                SetBasicContextProperties(ServiceTimeout);
            }

            internal PooledContext()
            {
            }

            private void SetBasicContextProperties(int serviceTimeOut)
            {
                // Load only queues the web properties. Nothing is fetched until the next
                // ExecuteQuery on this context.
                ClientContext.RequestTimeout = ServiceTimeout;

                InstantiateBasicSiteAndWeb();
            }

            private void InstantiateBasicSiteAndWeb()
            {
                // This is done as the site and web object wont be fully instantiated on deserialising a serialised ClientContext.
                ClientContext.Load(ClientContext.Web, w => w.Url, w => w.Description, w => w.Id, w => w.Title, w => w.ServerRelativeUrl, w => w.UIVersion, w => w.RegionalSettings.TimeZone.Id, w => w.Language, w => w.CurrentUser.LoginName);
            }

            /// <summary>
            /// Determine if the ClientContext is for a SharePoint Online site or not
            /// </summary>
            /// <returns>True if the site is sharepoint online</returns>
            private bool IsSharePointOnline()
            {
                ClientAction adminSettingsInformation = new ClientActionInvokeStaticMethod(ClientContext, "{adfa7b3e-a27c-4288-9b6c-a8ea51bf082d}", "IsSharePointOnline", null);
                ClientResult<bool> tenantSettingsResult = new ClientResult<bool>();
                ClientContext.AddQuery(adminSettingsInformation);
                ClientContext.AddQueryIdAndResultObject(adminSettingsInformation.Id, tenantSettingsResult);

                try
                {
                    ClientContext.ExecuteQuery();
                    return tenantSettingsResult.Value;
                }
                catch (ServerException)
                {
                    // If the method could not be found then it's a traditional SharePoint sites
                    return false;
                }
            }

            ~PooledContext()
            {
                Dispose();
            }

            public void Dispose()
            {
                // The finalizer is suppressed before the guard, so explicit disposal always
                // cancels it, even if there is nothing to dispose.
                GC.SuppressFinalize(this);

                // Repeated calls do nothing. A context built by the internal constructors has
                // nothing disposed until its ClientContext is set.
                if (IsDisposed || ClientContext == null) return;

                IsDisposed = true;
                ClientContext.Dispose();
            }
        }

        #endregion

        #region PooledContextPool class

        private static class PooledContextPool
        {
            public const int PoolLifetime = 120 * 1000; // 120 seconds

            /// <summary>
            /// Each dictionary is either on this stack or in one thread's field, never both. That
            /// is why a plain Dictionary is used without locking.
            /// </summary>
            private static readonly ConcurrentStack<Dictionary<PooledContextKey, WeakReference<PooledContext>>> _threadPools = new ConcurrentStack<Dictionary<PooledContextKey, WeakReference<PooledContext>>>();

            [ThreadStatic]
            private static Dictionary<PooledContextKey, WeakReference<PooledContext>> _currentThreadPool = new Dictionary<PooledContextKey, WeakReference<PooledContext>>();

            public static bool UsePooledContexts { get; set; }

            public static bool Acquire(string siteUrl, string username, SecureString password, bool office365, string oAuthToken, int serviceTimeOut, out PooledContext result)
            {
                // If we have no thread affinity we have no authority over the lifetime of pooled objects
                bool authoritative = EnsureThreadPool();

                var poolKey = new PooledContextKey(siteUrl, username, office365, oAuthToken);

                // A pooled entry is reused only if it is still alive, was signed in with the same
                // password, was last used less than PoolLifetime ms ago by Environment.TickCount,
                // is not disposed and is not in an error state. For example, a last request at
                // tick 1,000,000 allows reuse until tick 1,119,999. Otherwise a new connection is
                // built and signed in.
                if (_currentThreadPool.TryGetValue(poolKey, out var weakRef) && weakRef.TryGetTarget(out result) &&
                    SourceCode.Web.Utilities.K2SecureString.Equals(result.Password, password) &&
                    result.ClientContext.LastRequest + PoolLifetime > Environment.TickCount &&
                    !result.IsDisposed &&
                    !result.ClientContext.IsInErrorState)
                {
                    Interlocked.Increment(ref result.Users);
                    return authoritative;
                }

                result = new PooledContext(siteUrl, username, password, office365, oAuthToken, serviceTimeOut);
                Interlocked.Increment(ref result.Users);
                // The pool holds weak references, so an entry lives only while some Context
                // references it. An entry replaced here is not disposed by the pool and is left to
                // its finalizer.
                _currentThreadPool[poolKey] = new WeakReference<PooledContext>(result);
                return authoritative;
            }

            public static void Release()
            {
                // Clearing the field detaches the dictionary from this thread. The next Acquire
                // here then takes one from the shared stack, which may hold another thread's
                // earlier entries.
                var releasedThreadPool = Interlocked.Exchange(ref _currentThreadPool, null);
                if (releasedThreadPool == null) return;

                // The keys are copied first because removing entries while enumerating Keys throws
                // InvalidOperationException.
                foreach (var pooledContextKey in releasedThreadPool.Keys.ToList())
                {
                    if (!releasedThreadPool[pooledContextKey].TryGetTarget(out var pooled) || Volatile.Read(ref pooled.Users) > 0)
                    {
                        releasedThreadPool.Remove(pooledContextKey);
                    }
                }

                // Dictionaries with no unused live entries are dropped rather than pushed back.
                if (releasedThreadPool.Count == 0) return;

                _threadPools.Push(releasedThreadPool);
            }
            public static void Release(string currentOAuthToken)
            {
                var releasedThreadPool = Interlocked.Exchange(ref _currentThreadPool, null);
                if (releasedThreadPool == null) return;

                foreach (var pooledContextKey in releasedThreadPool.Keys.ToList())
                {
                    // Remove pooled contexts that use the released OAuth token. Preventing errors when switching connections
                    if (pooledContextKey.OAuthToken != null && pooledContextKey.OAuthToken.Equals(currentOAuthToken))
                    {
                        // The comparison is ordinal and case-sensitive. A null currentOAuthToken
                        // matches no key, so only dead entries are removed then.
                        releasedThreadPool.Remove(pooledContextKey);
                        continue;
                    }

                    if (!releasedThreadPool[pooledContextKey].TryGetTarget(out var pooled) || Volatile.Read(ref pooled.Users) > 0)
                    {
                        releasedThreadPool.Remove(pooledContextKey);
                    }
                }

                // Unlike Release(), this pushes the dictionary even when it is left empty.
                _threadPools.Push(releasedThreadPool);
            }

            private static bool EnsureThreadPool()
            {
                // Only a call that finds no dictionary takes one and reports itself as the owner.
                // Later Contexts on the same thread share that dictionary without owning it.
                if (_currentThreadPool != null) return false;

                if (!_threadPools.TryPop(out _currentThreadPool))
                    _currentThreadPool = new Dictionary<PooledContextKey, WeakReference<PooledContext>>();

                return true;
            }
        }

        #endregion

        public static bool UsePooledContexts
        {
            get => PooledContextPool.UsePooledContexts;
            set => PooledContextPool.UsePooledContexts = value;
        }

        #region Instance code

        private PooledContext _pooledContext;
        private readonly string _siteUrl;
        private readonly string _username;
        private readonly string _oAuthToken;
        private readonly bool _office365;
        private readonly SecureString _password;
        private readonly int _serviceTimeOut;
        private bool _authoritative;
        private int _acquired;
        public string SiteUrl => _siteUrl;
        public bool Office365 => _office365;
        public string Username => _username;
        public SecureString Password => _password;
        public string OAuthToken => _oAuthToken;
        public int ServiceTimeOut => _serviceTimeOut;

        /// <summary>
        ///     Microsoft Sharepoint CSOM client context.
        /// </summary>
        public ClientContext ClientContext
        {
            get
            {
                // Every constructor sets _pooledContext, so this is reached only if it was
                // cleared.
                if (_pooledContext == null)
                    Init();

                return _pooledContext.ClientContext;
            }
        }

        /// <summary>
        ///     SharePoint timezone info
        /// </summary>
        public SharePointTimeZoneInfo SharePointTimeZoneInfo { get; set; }

        /// <summary>
        /// SharePoint web specific Url
        /// </summary>
        public string RootWebUrl { get; set; } = string.Empty;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Context" /> class.
        /// </summary>
        /// <param name="siteUrl">Sharepoint instance to connect to.</param>
        /// <param name="serviceTimeOut">Request timeout to abort a request to the SharePoint service.</param>
        public Context(string siteUrl, int serviceTimeOut)
        {
            _siteUrl = siteUrl;
            _serviceTimeOut = serviceTimeOut;
            Init();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Context" /> class.
        /// </summary>
        /// <param name="siteUrl">Sharepoint instance to connect to.</param>
        /// <param name="username">Username credentials to authenticate with.</param>
        /// <param name="password">Password credentials to authenticate with.</param>
        /// <param name="serviceTimeOut">Request timeout to abort a request to the SharePoint service.</param>
        public Context(string siteUrl, string username, SecureString password, int serviceTimeOut)
        {
            _siteUrl = siteUrl;
            _username = username;
            _password = password;
            _serviceTimeOut = serviceTimeOut;
            Init();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Context" /> class.
        /// </summary>
        /// <param name="siteUrl">Sharepoint instance to connect to.</param>
        /// <param name="username">Username credentials to authenticate with.</param>
        /// <param name="password">Password credentials to authenticate with.</param>
        /// <param name="office365">Office365 instance.</param>
        /// <param name="serviceTimeOut">Request timeout for the SharePoint service.</param>
        public Context(string siteUrl, string username, SecureString password, bool office365, int serviceTimeOut)
        {
            _siteUrl = siteUrl;
            _username = username;
            _password = password;
            _office365 = office365;
            _serviceTimeOut = serviceTimeOut;
            Init();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Context" /> class.
        /// </summary>
        /// <param name="siteUrl">Sharepoint instance to connect to.</param>
        /// <param name="oAuthToken">OAuth token credentials to authenticate with.</param>
        /// <param name="serviceTimeOut">Request timeout for the SharePoint service.</param>
        public Context(string siteUrl, string oAuthToken, int serviceTimeOut)
        {
            _siteUrl = siteUrl;
            _oAuthToken = oAuthToken;
            _serviceTimeOut = serviceTimeOut;
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Context" /> class.
        /// </summary>
        /// <param name="siteUrl">Sharepoint instance to connect to.</param>
        /// <param name="existingContext">The existing context where the credentials will be taken from to authenticate with.</param>
        public Context(string siteUrl, Context existingContext)
        {
            // The credentials are copied by reference, so both Contexts share the same
            // SecureString instance. A null existingContext throws here.
            _siteUrl = siteUrl;
            _username = existingContext._username;
            _oAuthToken = existingContext._oAuthToken;
            _office365 = existingContext._office365;
            _password = existingContext._password;
            _serviceTimeOut = existingContext._serviceTimeOut;
            Init();
        }

        internal Context(ErrorTrackingClientContext ctx)
        {
            // This context bypasses the pool, so _authoritative stays false and Dispose releases
            // nothing.
            _pooledContext = new PooledContext
            {
                ClientContext = ctx
            };
        }

        internal Context(ErrorTrackingClientContext ctx, string siteUrl = "", string oAuthToken = "", int serviceTimeOut = 0)
        {
            _pooledContext = new PooledContext
            {
                ClientContext = ctx
            };

            _siteUrl = siteUrl;
            _oAuthToken = oAuthToken;
            _serviceTimeOut = serviceTimeOut;
        }

        /// <summary>
        ///     Context Initialisation method. When using a oAuthToken, username will remain null.
        /// </summary>
        private void Init()
        {
            // This may return a connection created for an earlier Context with the same key on
            // this thread.
            _authoritative = PooledContextPool.Acquire(_siteUrl, _username, _password, _office365, _oAuthToken, _serviceTimeOut, out _pooledContext);
            _acquired = 1;

            SharePointTimeZoneInfo = new SharePointTimeZoneInfo(_pooledContext.SharePointTimeZoneId);
        }

        /// <summary>
        ///     Dispose pattern finalizer.
        /// </summary>
        ~Context()
        {
            Dispose(false, false);
        }

        /// <summary>
        ///     Dispose pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true, false);
        }

        /// <summary>
        /// Dispose pattern while providing the option to no only dispose the current context 
        /// but also flush the current thread pool
        /// </summary>
        /// <param name="forceReleaseCurrentThreadPool">flush the current thread pool parameter</param>
        public void Dispose(bool forceReleaseCurrentThreadPool)
        {
            Dispose(true, forceReleaseCurrentThreadPool);
        }

        private void Dispose(bool disposing, bool forceReleaseCurrentThreadPool)
        {
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }

            if (_pooledContext != null && Interlocked.Exchange(ref _acquired, 0) == 1)
                Interlocked.Decrement(ref _pooledContext.Users);

            // Only the Context that took the thread's dictionary releases it. Release works on the
            // calling thread's field and does not dispose the pooled connections.
            if (_authoritative)
            {

                if (forceReleaseCurrentThreadPool)
                    PooledContextPool.Release(this._oAuthToken);
                else
                    PooledContextPool.Release();
            }
        }

        #endregion
    }
}
