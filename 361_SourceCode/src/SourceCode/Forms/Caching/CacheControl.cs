/*
 * Receives cache-invalidation commands over HTTP, chosen by the "m" query value, and expires the
 * matching local caches; local change events from FormsManager and FormsClient expire the same
 * caches and then send the command to every peer. The remote flag passed to the OnUser* methods
 * separates the two paths, so a command received from a peer is never sent on again. Init must run
 * once to subscribe to the events, and EnsurePeerRegistration records this application's base URL
 * with the forms manager. Peer URLs are built lazily by EnsurePeerCache, stored in Cache and
 * reused by Broadcast, which sends fire-and-forget GET requests. Control-type changes can also
 * unload the AppDomain.
 */
namespace SourceCode.Forms.Caching
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Security.Principal;
    using System.Threading;
    using System.Web;
    using System.Xml;
    using SourceCode.Forms.Client;
    using SourceCode.Forms.Management;
    using SourceCode.Forms.Utilities;

    /// <summary>
    /// CacheControl class.
    /// </summary>
    /// <seealso cref="System.Web.IHttpHandler" />
    public class CacheControl : IHttpHandler
    {
        /// <summary>
        /// The default time in milliseconds (ms) to wait before unloading the app domain after a change has been requested.
        /// </summary>
        private const int DEFAULT_APP_UNLOAD_WAIT_TIME = 10 * 1000;  // wait 10 seconds after a change request before unloading the app domain

        /// <summary>
        /// Interlocked guard (0 or 1) so that only one thread at a time subscribes to events in
        /// Init; _isInitialized is the fast check done first.
        /// </summary>
        private static int _isInitializing;

        private static bool _isInitialized;

        /// <summary>
        /// Interlocked guard (0 or 1) used by EnsurePeerRegistration; concurrent callers skip
        /// registration instead of waiting.
        /// </summary>
        private static int _isPeerRegistering;

        private static bool _isPeerRegistered;

        /// <summary>
        /// Peer handler URLs ending in "/CacheControl.ashx", built by EnsurePeerCache and
        /// enumerated by Broadcast.
        /// </summary>
        private static List<string> _peers;

        /// <summary>
        /// Lock taken by EnsurePeerCache so that only one thread rebuilds the peer list.
        /// </summary>
        private static readonly object Sync;

        /// <summary>
        /// When true, Broadcast clears the request proxy so peer calls go directly; it is read from
        /// configuration and defaults to true.
        /// </summary>
        public static bool _ignoreProxy;

        /// <summary>
        /// Value is set when the AppDomain gets unloaded.
        /// </summary>
        private static int _isAppDomainUnloading;

        /// <summary>
        /// Set to false for the rest of the AppDomain's life after the first exception in
        /// UnloadAppDomain.
        /// </summary>
        private static bool _unloadAppDomainEnabled = true;

        /// <summary>
        /// -1 means the configured wait has not been read yet; GetAppDomainUnloadWaitTime fills it
        /// on first use.
        /// </summary>
        private static int _appDomainUnloadWaitTime = -1;

        /// <summary>
        /// Path of the warmup page; EnsurePeerRegistration skips requests whose file path ends with
        /// it.
        /// </summary>
        private static string _warmupPageUrl;

        /// <summary>
        /// Start of the current translation-clear window; MinValue lets the first request always
        /// pass.
        /// </summary>
        private static DateTime _lastTranslationCacheClear = DateTime.MinValue;

        private static readonly object _translationCacheLock = new();

        /// <summary>
        /// Requests to clear translations that arrive closer together than this are logged and
        /// dropped, e.g. one 20 seconds after the last.
        /// </summary>
        private const int MINIMUM_TRANSLATION_CACHE_WAIT_SECONDS = 30;

        /// <summary>
        /// Replaceable through SetCacheUtility; only the remote translations command uses it.
        /// </summary>
        private static ICacheUtility _cacheUtility = new CacheWrapper();

        static CacheControl()
        {
            Sync = new object();
            // The value is lowercased because XmlConvert.ToBoolean accepts only lowercase
            // "true"/"false" or "1"/"0"; any other value throws here, and the type then fails to
            // initialize.
            _ignoreProxy = XmlConvert.ToBoolean((System.Configuration.ConfigurationManager.AppSettings["Forms.CacheControl.IgnoreProxy"] ?? "true").ToLowerInvariant());
            _warmupPageUrl = System.Configuration.ConfigurationManager.AppSettings["WarmupPageUrl"] ?? "~/Warmup.aspx";
            // The "~" is replaced by the app's virtual path, e.g. "/Runtime" gives
            // "/Runtime/Warmup.aspx"; for a root app it becomes empty, giving "/Warmup.aspx"
            // rather than "//Warmup.aspx".
            _warmupPageUrl = _warmupPageUrl.Replace("~", HttpRuntime.AppDomainAppVirtualPath == "/" ? "" : HttpRuntime.AppDomainAppVirtualPath);
        }

        /// <summary>
        /// Gets a value indicating whether the instance can be reused.
        /// </summary>
        /// <returns>
        /// True if the instance can be reused; otherwise false.
        /// </returns>
        public bool IsReusable => true;

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="context">The context.</param>
        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;
            response.ContentType = "text/plain";
            try
            {
                // A missing "m" becomes "NONE", which reaches the default case and ends as a 500
                // response.
                string message = request["m"] ?? "NONE";
                switch (message.ToUpperInvariant())
                {
                    case "UV":       // User Version
                        // remote is true so nothing is sent on to peers; "occ" accepts "1", as
                        // sent by Broadcast in "m=UV&occ=1".
                        OnUserVersionChanged(true, XmlConvert.ToBoolean((request["occ"] ?? "false").ToLowerInvariant()));
                        break;
                    case "US":       // User Setting
                        // "u" carries the user FQN that OnUserSettingChanged URL-encoded on the
                        // sending side.
                        OnUserSettingChanged(request["u"], true);
                        break;
                    case "CT":       // Clear Control Types
                        ClearControlTypeCache();
                        break;
                    case "CCT":       // Clear Control Types Custom Control Change
                        ClearControlTypeCache(true);
                        break;
                    case "SMO":      // Smart Objects
                        OnSmartObjectsChanged();
                        break;
                    case "CLEAR":    // Clears all
                        Clear();
                        break;
                    case "OCC":      // Output Cache Clear
                        ClearOutputCache();
                        break;
                    case "TRS":
                    case "TRANSLATIONS":
                        // A command flagged as remote came from a peer, so the locale, event and
                        // controller entries are expired locally through _cacheUtility. Otherwise
                        // the throttled ClearTranslationCache asks the forms manager to clear and
                        // to notify peers.
                        if (IsRemote(request))
                        {
                            // With changeType null, OnUserVersionChanged never triggers a
                            // translation clear of its own.
                            OnUserVersionChanged(true, true, null);
                            _cacheUtility.ExpireDefaultLocale();
                            _cacheUtility.ExpireSupportedLocales();
                            _cacheUtility.ExpireUserLocales();
                            _cacheUtility.ExpireSystemFallbackLocale();
                            _cacheUtility.ExpireEvents();
                            _cacheUtility.ExpireControllers();
                        }
                        else
                        {
                            ClearTranslationCache(true);
                        }

                        break;

                    case "FTR":
                    case "FEATURES":
                        // Feature flags are reloaded first; the user-version step with onDelete
                        // set then clears output, client and management caches, so none of them
                        // keep results built from the old features.
                        ClearFeatureCache();
                        OnUserVersionChanged(true, true);
                        break;

                    default:
                        // Unknown codes throw so that the catch below answers 500 "Error".
                        throw new NotSupportedException(message);
                }

                // "Complete" is written only after the command ran without throwing.
                response.Write("Complete");
            }
            catch (Exception ex)
            {
                // Any failure is logged, the partial body is discarded and the caller receives
                // status 500 with "Error".
                Logging.Instance.LogException(ex, "CacheControl.ProcessRequest");
                response.ClearContent();
                response.StatusCode = 500;
                response.Write("Error");
            }
        }

        private static bool IsRemote(HttpRequest request)
        {
            // An absent "remote" parameter is treated as false; a value XmlConvert cannot parse
            // throws and yields a 500.
            var remote = XmlConvert.ToBoolean((request["remote"] ?? "false").ToLowerInvariant());
            return remote;
        }

        private static void ClearTranslationCache(bool notifyPeers)
        {
            lock (_translationCacheLock)
            {
                // Measured from the last accepted request, e.g. 45 seconds passes the check and 10
                // seconds does not.
                var totalSeconds = (DateTime.Now - _lastTranslationCacheClear).TotalSeconds;

                if (totalSeconds >= MINIMUM_TRANSLATION_CACHE_WAIT_SECONDS)
                {
                    // The timestamp is set before the manager call, so a call that throws still
                    // uses up the 30-second window.
                    _lastTranslationCacheClear = DateTime.Now;
                    ConnectionClass.GetFormsManager().ClearTranslationCaches(notifyPeers);
                }
                else
                {
                    Logging.Instance.LogMessage($"Translation cache was requested '{totalSeconds}' seconds ago, wait at least '{MINIMUM_TRANSLATION_CACHE_WAIT_SECONDS}' seconds between requests.");
                }
            }
        }

        /// <summary>
        /// Clears the feature cache.
        /// </summary>
        private static void ClearFeatureCache()
        {
            // The client's cache is cleared before ManagementFeatures is rebuilt from
            // EnabledFeatures, so the rebuild reads the refreshed features.
            Features.ClearCache(ConnectionClass.GetFormsClient());
            ManagementFeatures.EnsureFeatures(Features.EnabledFeatures);
        }

        /// <summary>
        /// Subscribes to Forms Client/Manager events.
        /// </summary>
        internal static void Init()
        {
            // A caller that loses the CompareExchange returns at once, possibly before the
            // handlers are attached. If attaching throws, _isInitialized stays false and a later
            // call tries again.
            if (!_isInitialized && Interlocked.CompareExchange(ref _isInitializing, 1, 0) == 0)
            {
                try
                {
                    FormsManager.UserVersionChanged += OnFormsManagerUserVersionChanged;
                    FormsManager.UserSettingChanged += OnFormsManagerUserSettingChanged;
                    FormsClient.UserSettingChanged += OnFormsClientUserSettingChanged;
                    _isInitialized = true;
                }
                finally
                {
                    // Released in finally so that a failed attempt does not block later calls.
                    Interlocked.Exchange(ref _isInitializing, 0);
                }
            }
        }

        /// <summary>
        /// Makes sure the web address of the current AppDomain is registered as a peer for cache updates.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> (specifies the web application for the request being registered).</param>
        internal static void EnsurePeerRegistration(HttpContext context)
        {
            // Once registration succeeds, every later request skips all of this.
            if (!_isPeerRegistered && context.Request.ApplicationPath != null)
            {
                // do not impersonate when in the warmup page so the password isn't cached with the peer registration
                if (context.Request.FilePath == null || !context.Request.FilePath.EndsWith(_warmupPageUrl, StringComparison.OrdinalIgnoreCase))
                {
                    // Only one thread registers at a time; the others return without waiting.
                    if (Interlocked.CompareExchange(ref _isPeerRegistering, 1, 0) == 0)
                    {
                        // An anonymous request on a non-app-pool connection switches the shared
                        // ConnectAsAppPool flag on for the SetPeer call, and the finally block
                        // switches it back.
                        bool resetConnectAsAppPool = (!ConnectionClass.ConnectAsAppPool) && (context.User == null || context.User.Identity == null || !context.User.Identity.IsAuthenticated);
                        try
                        {
                            if (resetConnectAsAppPool)
                            {
                                ConnectionClass.ConnectAsAppPool = true;
                            }

                            var uri = new Uri(context.Request.Url, context.Request.ApplicationPath);
                            var peer = uri.ToString();
                            ConnectionClass.GetFormsManager().SetPeer(peer);
                            // Set only after SetPeer succeeds; a failure is logged and the next
                            // request tries again.
                            _isPeerRegistered = true;
                        }
                        catch (Exception ex)
                        {
                            Logging.Instance.LogException(ex, "CacheControl.EnsurePeerRegistration");
                        }
                        finally
                        {
                            Interlocked.Exchange(ref _isPeerRegistering, 0);
                            if (resetConnectAsAppPool)
                            {
                                ConnectionClass.ConnectAsAppPool = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ensures that the peer cache for this AppDomain is initialized.
        /// </summary>
        private static void EnsurePeerCache()
        {
            // Rebuilds when this AppDomain has no list yet or when the cached entry is gone; the
            // check is repeated under the lock so that waiting threads don't rebuild again.
            List<string> cachedPeers = Cache.GetPeers();
            if (_peers == null || cachedPeers == null)
            {
                lock (Sync)
                {
                    cachedPeers = Cache.GetPeers();
                    if (_peers == null || cachedPeers == null)
                    {
                        try
                        {
                            string config = System.Configuration.ConfigurationManager.AppSettings["Forms.Caching.Peers"];
                            if (!string.IsNullOrEmpty(config))
                            {
                                _peers = new List<string>(config.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
                            }
                            else
                            {
                                _peers = ConnectionClass.GetFormsManager().GetPeers();
                            }

                            if (_peers.Count > 0)
                            {
                                string appVirtualPath = HttpRuntime.AppDomainAppVirtualPath;
                                // Without a virtual path no peer can be filtered, so the whole
                                // list is dropped and Broadcast sends nothing.
                                if (string.IsNullOrEmpty(appVirtualPath))
                                {
                                    _peers.Clear();
                                }
                                else
                                {
                                    for (int i = 0; i < _peers.Count; i++)
                                    {
                                        string peer = _peers[i];

                                        if (!string.IsNullOrEmpty(peer) && !peer.StartsWith(appVirtualPath, StringComparison.OrdinalIgnoreCase))
                                        {
                                            _peers[i] = peer.TrimEnd('/') + "/CacheControl.ashx";
                                        }
                                        else
                                        {
                                            // The index is moved back so that the element shifted
                                            // into slot i is still checked.
                                            _peers.RemoveAt(i--);
                                        }
                                    }
                                }
                            }

                            // Storing the list in Cache lets a later expiry of that entry trigger
                            // a rebuild on the next broadcast.
                            Cache.SetPeers(_peers);
                        }
                        catch (Exception ex)
                        {
                            Logging.Instance.WriteToLog(LoggingCategoryType.CacheUpdate, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Failed to initialize CacheControl: {0}", ex), LogType.Error);
                            // Rethrown after logging, so Broadcast and the change handler that
                            // called it fail as well.
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears all cache.
        /// </summary>
        private static void Clear()
        {
            // Clears locally only; it never broadcasts. The translation clear is throttled and
            // does not notify peers.
            Cache.Clear();
            ClearOutputCache();
            SourceCode.Forms.Client.Caching.Cache.Clear();
            SourceCode.Forms.Management.Caching.Cache.Clear();
            Cache.ExpireSmartObjects();
            ClearTranslationCache(false);
        }

        /// <summary>
        /// The user setting changed.
        /// </summary>
        /// <param name="userFqn">The user FQN.</param>
        /// <param name="remote">if set to <c>true</c> [remote].</param>
        private static void OnUserSettingChanged(string userFqn, bool remote)
        {
            SourceCode.Forms.Client.Caching.Cache.ExpireUserSettings(userFqn);
            SourceCode.Forms.Management.Caching.Cache.ExpireUserSettings(userFqn);
            Cache.ExpirePersistedFilters(userFqn);
            Cache.ExpirePersistedParameters(userFqn);
            // Only local events are sent on; a current HttpContext is needed here for UrlEncode.
            if (!remote)
            {
                Broadcast(string.Format(CultureInfo.InvariantCulture, "m=US&u={0}", HttpContext.Current.Server.UrlEncode(userFqn)));
            }
        }

        /// <summary>
        /// The user version changed.
        /// </summary>
        /// <param name="remote">if set to <c>true</c> [remote].</param>
        /// <param name="onDelete">if set to <c>true</c> [on delete].</param>
        /// <param name="changeType">The change type.</param>
        private static void OnUserVersionChanged(bool remote, bool onDelete, FormsManager.ChangeType? changeType = null)
        {
            UserVersionCache.Expire();
            SourceCode.Forms.AppFramework.AnonymousAuthorizationModule.AnonymousSMOs.Clear();

            // A delete also removes cached form and view pages and all client and management
            // caches, not only user-version data.
            if (onDelete)
            {
                ClearOutputCache();
                SourceCode.Forms.Client.Caching.Cache.Clear();
                SourceCode.Forms.Management.Caching.Cache.Clear();
            }

            if (!remote)
            {
                // "occ=1" makes each peer run the same delete clearing.
                Broadcast(onDelete ? "m=UV&occ=1" : "m=UV");

                if (ManagementFeatures.UserTranslationEnabled())
                {
                    // Translations are cleared only for local events, only when user translation
                    // is enabled, and only for these change types; a null changeType matches none
                    // of them.
                    if (changeType is FormsManager.ChangeType.TranslationAdd or
                        FormsManager.ChangeType.Delete or
                        FormsManager.ChangeType.TranslationChange or
                        FormsManager.ChangeType.TranslationDelete)
                    {
                        ClearTranslationCache(false);
                    }
                }
            }
        }

        /// <summary>
        /// The smart objects changed.
        /// </summary>
        private static void OnSmartObjectsChanged()
        {
            Cache.ExpireSmartObjects();
            ClearOutputCache();
        }

        /// <summary>
        /// Clears the output cache.
        /// </summary>
        private static void ClearOutputCache()
        {
            // A root app gives "", so the keys become "/Runtime/View.aspx" rather than
            // "//Runtime/View.aspx".
            var appPath = HttpRuntime.AppDomainAppVirtualPath == "/" ? "" : HttpRuntime.AppDomainAppVirtualPath;

            HttpResponse.RemoveOutputCacheItem(appPath + "/Runtime/View.aspx");
            HttpResponse.RemoveOutputCacheItem(appPath + "/Runtime/Form.aspx");
        }

        /// <summary>
        /// Clears the control type cache.
        /// </summary>
        private static void ClearControlTypeCache()
        {
            ClearControlTypeCache(false);
        }

        /// <summary>
        /// Clears the control type cache and unloads the AppDomain unless a custom control was changed.
        /// </summary>
        private static void ClearControlTypeCache(bool isCustomControl)
        {
            SourceCode.Forms.Client.Caching.Cache.ClearControlTypes();
            SourceCode.Forms.Management.Caching.Cache.ClearControlTypes();

            // A custom-control change clears the control-type caches but keeps the AppDomain
            // running.
            if (isCustomControl)
                return;

            UnloadAppDomain();
        }

        /// <summary>
        /// Unloads the AppDomain.
        /// </summary>
        private static void UnloadAppDomain()
        {
            // Only one thread attempts the unload; concurrent callers return at once.
            if (Interlocked.CompareExchange(ref _isAppDomainUnloading, 1, 0) == 0)
            {
                try
                {
                    // only unload appdomain if application was started longer than n seconds ago
                    double appTime = (DateTime.UtcNow - global::SourceCode.Forms.Global.ApplicationStarted).TotalMilliseconds;
                    // An unload happens only when the app has run at least the wait time, e.g.
                    // 4000 ms since start against the 10000 ms default skips it.
                    if (_unloadAppDomainEnabled && appTime >= GetAppDomainUnloadWaitTime())
                    {
                        // Impersonating IntPtr.Zero reverts to the process identity for the
                        // duration of the unload call.
                        using (WindowsIdentity.Impersonate(IntPtr.Zero))
                        {
                            HttpRuntime.UnloadAppDomain();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After a failure, later control-type changes never try to unload again.
                    _unloadAppDomainEnabled = false;
                    Logging.Instance.LogException(ex);
                }
                finally
                {
                    Interlocked.Exchange(ref _isAppDomainUnloading, 0);
                }
            }
        }

        /// <summary>
        /// Determines the time in milliseconds (ms) to wait before unloading the AppDomain.
        /// </summary>
        /// <returns>the time in milliseconds (ms) to wait before unloading the AppDomain</returns>
        private static int GetAppDomainUnloadWaitTime()
        {
            // The setting is read once and then reused; a negative configured value keeps the
            // sentinel check true and is read again on every call.
            if (_appDomainUnloadWaitTime < 0)
            {
                string appSetting = System.Configuration.ConfigurationManager.AppSettings["AppDomainUnloadWaitTime"];
                if (!string.IsNullOrEmpty(appSetting) && int.TryParse(appSetting, out int unloadWaitTime))
                {
                    _appDomainUnloadWaitTime = unloadWaitTime;
                }
                else
                {
                    _appDomainUnloadWaitTime = DEFAULT_APP_UNLOAD_WAIT_TIME;
                }
            }

            return _appDomainUnloadWaitTime;
        }

        /// <summary>
        /// Broadcasts a cache event to the peers.
        /// </summary>
        /// <param name="command">The command to send.</param>
        private static void Broadcast(string command)
        {
            // Errors while building the list propagate from here to the caller.
            EnsurePeerCache();
            // send message to peers
            foreach (string peer in _peers)
            {
                try
                {
                    var uri = new Uri(string.Format(CultureInfo.InvariantCulture, "{0}?{1}&_t={2}", peer, command, DateTime.UtcNow.Ticks), UriKind.RelativeOrAbsolute);
                    if (!uri.IsAbsoluteUri)
                    {
                        // A relative peer is resolved against the scheme and host of the current
                        // request, which needs a current HttpContext.
                        uri = new Uri(new Uri(HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority)), uri);
                    }

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                    request.Method = "GET";
                    if (_ignoreProxy)
                    {
                        request.Proxy = null;
                    }

                    request.AutomaticDecompression = DecompressionMethods.GZip;
                    // The call is asynchronous and is not awaited; DoRemoteCacheUpdate logs its
                    // outcome, and a failure to start is logged without stopping the loop over the
                    // remaining peers.
                    request.BeginGetResponse(DoRemoteCacheUpdate, request);
                }
                catch (Exception ex)
                {
                    Logging.Instance.WriteToLog(
                        LoggingCategoryType.CacheUpdate,
                        string.Format(CultureInfo.InvariantCulture, Properties.Resources.ErrorRemoteCacheUpdateFailedToStart, peer, Environment.NewLine + ex),
                        LogType.Warning);
                }
            }
        }

        /// <summary>
        /// Completes the remote cache update request.
        /// </summary>
        /// <param name="result">The result.</param>
        private static void DoRemoteCacheUpdate(IAsyncResult result)
        {
            WebRequest request = null;
            try
            {
                // AsyncState is the request passed to BeginGetResponse in Broadcast.
                request = result.AsyncState as WebRequest;
                // With HttpWebRequest, error statuses normally surface as a WebException here and
                // are logged by the outer catch.
                HttpWebResponse webResponse = request.EndGetResponse(result) as HttpWebResponse;
                try
                {
                    HttpStatusCode responseCode = webResponse.StatusCode;
                    string status = webResponse.StatusDescription;
                    string content = null;
                    try
                    {
                        using (System.IO.StreamReader reader = new(webResponse.GetResponseStream()))
                        {
                            content = reader.ReadToEnd();
                        }
                    }
                    catch
                    {
                        // An unreadable body is logged as empty rather than hiding the status
                        // code.
                        content = string.Empty;
                    }

                    // Any status other than 200 is logged as a warning with its description and
                    // body.
                    if (responseCode != System.Net.HttpStatusCode.OK)
                    {
                        Logging.Instance.WriteToLog(
                            LoggingCategoryType.CacheUpdate,
                            string.Format(CultureInfo.InvariantCulture, Properties.Resources.ErrorRemoteCacheUpdateFailed, responseCode, status, content),
                            LogType.Warning);
                    }
                }
                finally
                {
                    // The response is disposed whether or not reading and logging succeeded.
                    if (webResponse is not null)
                    {
                        webResponse.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                string attemptedUrl = string.Empty;
                // request stays null when AsyncState was not a WebRequest, and the log then shows
                // an empty URL.
                if (request != null)
                {
                    attemptedUrl = request.RequestUri.ToString();
                }

                Logging.Instance.WriteToLog(
                    LoggingCategoryType.CacheUpdate,
                    string.Format(CultureInfo.InvariantCulture, Properties.Resources.ErrorRemoteCacheUpdateFailedToComplete, attemptedUrl, ex),
                    LogType.Warning);
            }
        }

        /// <summary>
        /// When the Forms Manager user setting changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The Forms Manager user setting changed event arguments.</param>
        public static void OnFormsManagerUserSettingChanged(object sender, FormsManager.UserSettingChangedEventArgs e)
        {
            // A local event: caches are expired and the change is sent to peers.
            OnUserSettingChanged(e.UserFqn, false);
        }

        /// <summary>
        /// When the Forms Client user settings changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The Forms Client user setting changed event arguments.</param>
        public static void OnFormsClientUserSettingChanged(object sender, FormsClient.UserSettingChangedEventArgs e)
        {
            // Same handling as the manager event, so a change from either source reaches the
            // peers.
            OnUserSettingChanged(e.UserFqn, false);
        }

        /// <summary>
        /// When the forms manager user version changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The Forms Manager user version changed event arguments.</param>
        public static void OnFormsManagerUserVersionChanged(object sender, FormsManager.UserVersionChangedEventArgs e)
        {
            // Only a Delete change type triggers the delete clearing; the type is also passed
            // along for the translation check.
            OnUserVersionChanged(false, e.ChangeType == FormsManager.ChangeType.Delete, e.ChangeType);
        }

        /// <summary>
        /// Set a custom cache utility.
        /// </summary>
        /// <param name="custom"></param>
        public static void SetCacheUtility(ICacheUtility custom)
        {
            // Replaces the utility used by all later remote translation commands; no null check is
            // made here.
            _cacheUtility = custom;
        }
    }
}
