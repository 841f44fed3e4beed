using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;

namespace SourceCode.Forms.Caching
{
    /// <summary>
    /// Cache.SmartObject
    /// </summary>
    internal static partial class Cache
    {
        #region SmartObject instances

        /// <summary>
        /// Tries to get a cached SmartObject instance.
        /// </summary>
        /// <param name="guid">SmartObject guid.</param>
        /// <returns>SmartObject instance.</returns>
        public static SmartObject GetSmartObjectInstance(Guid guid)
        {
            // An empty Guid is rejected here because the private GetSmartObject overload treats
            // Guid.Empty as "look up by name".
            ThrowHelper.CheckEmpty("guid", guid);

            if (SmartObjectCacheConfiguration.Enabled)
            {
                Stack<SmartObject> stack;

                lock (_smartObjectInstancePools)
                {
                    // Only the dictionary lookup is done under the pool lock. Each stack is locked
                    // separately so that threads working on different SmartObjects do not block
                    // each other.
                    _smartObjectInstancePools.TryGetValue(guid, out stack);
                }

                SmartObject instance = null;

                if ((stack != null) && (stack.Count > 0))
                {
                    lock (stack)
                    {
                        // The count is checked again under the stack lock because another thread
                        // may have emptied the stack since the unlocked check.
                        if (stack.Count > 0)
                        {
                            instance = stack.Pop();
                        }
                    }
                }

                if (instance == null)
                {
                    // When the pool is empty, a deep clone is taken from the definition cache. The
                    // result is null if that SmartObject has not been cached.
                    instance = GetSmartObject(guid);
                }

                return instance;
            }

            // When caching is disabled, the caller receives null and has to load the SmartObject
            // itself.
            return null;
        }

        /// <summary>
        /// Returns a SmartObject instance to the pool.
        /// </summary>
        /// <param name="instance">SmartObject instance.</param>
        public static void PutSmartObjectInstance(SmartObject instance)
        {
            ThrowHelper.CheckNull("instance", instance);

            if (SmartObjectCacheConfiguration.Enabled)
            {
                // The instance is reset before pooling so the next caller does not see values from
                // a previous use.
                instance.Reset();

                Guid guid = instance.Guid;
                Stack<SmartObject> stack;

                lock (_smartObjectInstancePools)
                {
                    if (!_smartObjectInstancePools.TryGetValue(guid, out stack))
                    {
                        // 25 is only the initial capacity. The stack grows without a limit.
                        stack = new Stack<SmartObject>(25);
                        _smartObjectInstancePools[guid] = stack;
                    }
                }

                lock (stack)
                {
                    // Pushing the same instance twice would hand it to two callers at once, so a
                    // duplicate is logged and not added.
                    if (stack.Contains(instance))
                    {
                        string message = "PutSmartObjectInstance(SmartObject instance): SmartObject instance already exists on pool stack.";

                        SourceCode.Forms.Utilities.Logging.Instance.WriteToLog(SourceCode.Forms.Utilities.LoggingCategoryType.Processing, () => message, SourceCode.Forms.Utilities.LogType.Error);
                    }
                    else
                    {
                        stack.Push(instance);
                    }
                }
            }
        }
        #endregion SmartObject instances

        #region SmartObject

        /// <summary>
        /// Gets a SmartObject instance from the cache.
        /// If the SmartObject does not exist, this will return null.
        /// </summary>
        /// <param name="guid">Guid of the SmartObject instance being requested.</param>
        /// <returns>SmartObject instance.</returns>
        public static SmartObject GetSmartObject(Guid guid)
        {
            if (SmartObjectCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull("guid", guid);

                return GetSmartObject(guid, null);
            }

            return null;
        }

        /// <summary>
        /// Gets a SmartObject instance from the cache.
        /// If the SmartObject does not exist, this will return null.
        /// </summary>
        /// <param name="name">Name of the SmartObject instance being requested.</param>
        /// <returns>SmartObject instance.</returns>
        public static SmartObject GetSmartObject(string name)
        {
            if (SmartObjectCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull("name", name);

                // Guid.Empty signals the private overload to look up by name.
                return GetSmartObject(Guid.Empty, name);
            }

            return null;
        }

        /// <summary>
        /// Gets a SmartObject instance from the cache.
        /// If the SmartObject does not exist, this will return null.
        /// Either Guid or Name may be used.
        /// </summary>
        /// <param name="guid">Guid of the SmartObject instance being requested.</param>
        /// <param name="name">Name of the SmartObject instance being requested.</param>
        /// <returns>SmartObject instance.</returns>
        private static SmartObject GetSmartObject(Guid guid, string name)
        {
            if (SmartObjectCacheConfiguration.Enabled)
            {
                int serverVersion = SmartObjectServerVersion.Item;

                // A version of 0 means the 60 second version entry has expired. The
                // CompareExchange lets exactly one thread refresh it, while other threads continue
                // using the current cache contents.
                if (serverVersion == 0 && Interlocked.CompareExchange(ref _updatingSmartObjectServerVersion, 1, 0) == 0)
                {
                    try
                    {
                        serverVersion = Cache.GetSmartObjectServerVersion();

                        // A null last version (first call or after Clear), or a changed checksum,
                        // empties the definition caches and the instance pools.
                        if ((_lastSmartObjectServerVersion == null) || (_lastSmartObjectServerVersion != serverVersion))
                        {
                            // Cache values have changed, we need to clear the cache.
                            Cache.ExpireSmartObjects();

                            _lastSmartObjectServerVersion = serverVersion;
                        }

                        SmartObjectServerVersion.Item = serverVersion;
                    }
                    finally
                    {
                        // The flag is reset in finally so that a failed server call does not block
                        // every later refresh.
                        Interlocked.Exchange(ref _updatingSmartObjectServerVersion, 0);
                    }
                }

                SmartObject so = null;

                if (guid != Guid.Empty)
                {
                    so = SmartObjects[guid];
                }
                else if (!string.IsNullOrEmpty(name))
                {
                    so = SmartObjectsByName[name];
                }

                if (so != null)
                {
                    // A deep clone is returned so that callers can modify it without changing the
                    // cached definition.
                    return (so as BaseContainer).DeepClone() as SmartObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds or updates the SmartObject in the cache.
        /// </summary>
        /// <param name="value">SmartObject to be cached.</param>
        public static void SetSmartObject(SmartObject value)
        {
            if (SmartObjectCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull("value", value);

                // One clone is stored under both the Guid and the name, so both lookups return
                // copies of the same cached object.
                SmartObject so = (value as BaseContainer).DeepClone() as SmartObject;
                SmartObjects[value.Guid] = so;
                SmartObjectsByName[value.Name] = so;
            }
        }
        #endregion SmartObject

        #region Empty SmartObject

        /// <summary>
        /// Expires all SmartObject items.
        /// </summary>
        public static void ExpireSmartObjects()
        {
            if (SmartObjectCacheConfiguration.Enabled)
            {
                SmartObjects.Clear();
                SmartObjectsByName.Clear();

                lock (_smartObjectInstancePools)
                {
                    // The pools are cleared as well, because pooled instances belong to the
                    // definitions that were just dropped.
                    _smartObjectInstancePools.Clear();
                }
            }
        }

        /// <summary>
        /// Expires the SmartObject with the given id.
        /// </summary>
        /// <param name="guid">Guid of the SmartObject to expire.</param>
        public static void ExpireSmartObject(Guid guid)
        {
            if (SmartObjectCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull("guid", guid);

                SmartObject so = SmartObjects[guid];

                // The name entry can only be removed when the Guid entry still exists, because the
                // name comes from it.
                if (so != null)
                {
                    SmartObjects.Remove(guid);
                    SmartObjectsByName.Remove(so.Name);
                }

                lock (_smartObjectInstancePools)
                {
                    // The pool is removed even when no definition was cached for this Guid.
                    _smartObjectInstancePools.Remove(guid);
                }
            }
        }

        /// <summary>
        /// Expires the SmartObjects with the given id's.
        /// </summary>
        /// <param name="guids">Guid's of the SmartObjects to expire.</param>
        public static void ExpireSmartObjects(Guid[] guids)
        {
            if (SmartObjectCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull("guids", guids);

                // The pool lock is held across the whole loop, so pooling for every SmartObject
                // waits until all the given Guids are expired.
                lock (_smartObjectInstancePools)
                {
                    foreach (Guid guid in guids)
                    {
                        SmartObject so = SmartObjects[guid];

                        if (so != null)
                        {
                            SmartObjects.Remove(guid);
                            SmartObjectsByName.Remove(so.Name);
                        }

                        _smartObjectInstancePools.Remove(guid);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the checksum representing all of the current SmartObjects on the server.
        /// This can be used in combination with client side caching to determine if anything on the SmartObject server has been modified, since the last request for SmartObjects.
        /// </summary>
        /// <returns>Server checksum.</returns>
        public static int GetSmartObjectServerVersion()
        {
            // The checksum is compared with the last seen value in GetSmartObject to decide
            // whether the cache must be emptied.
            return ConnectionClass.GetSmartObjectManager().GetCheckSum();
        }
        #endregion Empty SmartObject

        #region EnvironmentField Access
        /// <summary>
        /// Gets all EnvironmentFields
        /// </summary>
        /// <returns>EnvironmentFieldCollection instance.</returns>
        public static EnvironmentSettings.Client.EnvironmentFieldCollection GetEnvironmentFields()
        {
            // No parameters are given, so the key is the configuration's fixed text plus any
            // culture suffix.
            return Cache.CacheGet(EnvironmentFieldConfiguration, new object[] { }) as EnvironmentSettings.Client.EnvironmentFieldCollection;
        }

        /// <summary>
        /// Sets EnvironmentFields
        /// </summary>
        /// <param name="environmentFields">Environment Fields instance to set.</param>
        public static void SetEnvironmentFields(EnvironmentSettings.Client.EnvironmentFieldCollection environmentFields)
        {
            // Because Add does not overwrite, a newer collection is ignored until the five minute
            // entry expires.
            Cache.CacheSet(EnvironmentFieldConfiguration, Cache.CacheKey(EnvironmentFieldConfiguration, new object[] { }), environmentFields);
        }
        #endregion EnvironmentField Access

        #region Peer Access

        /// <summary>
        /// Gets Peers
        /// </summary>
        /// <returns>Peers instance.</returns>
        public static List<string> GetPeers()
        {
            return Cache.CacheGet(PeerConfiguration, new object[] { }) as List<string>;
        }

        /// <summary>
        /// Sets Peers
        /// </summary>
        /// <param name="peers">Peers instance to set.</param>
        public static void SetPeers(List<string> peers)
        {
            // Like the environment fields, peers live under one fixed key for five minutes.
            Cache.CacheSet(PeerConfiguration, Cache.CacheKey(PeerConfiguration, new object[] { }), peers);
        }

        #endregion Peer Access

        #region Translation

        /// <summary>
        /// Gets all Translation
        /// </summary>
        /// <param name="locale">Locale</param>
        /// <returns>Translation instance.</returns>
        public static Dictionary<string, string> GetTranslations(string locale)
        {
            // The locale is part of the key, so each locale has its own dictionary.
            return Cache.CacheGet(TranslationConfiguration, new object[] { locale }) as Dictionary<string, string>;
        }

        /// <summary>
        /// Sets Translations
        /// </summary>
        /// <param name="locale">Locale</param>
        /// <param name="value">Translations to set.</param>
        public static void SetTranslations(string locale, Dictionary<string, string> value)
        {
            Cache.CacheSet(TranslationConfiguration, Cache.CacheKey(TranslationConfiguration, new object[] { locale }), value);
        }
        #endregion Translation

        #region DesignerRights

        /// <summary>
        /// Determines if the specified user is authorized for the designer.
        /// </summary>
        /// <param name="userFQN">A <see cref="string"/> representing the user FQN.</param>
        /// <returns>A <see cref="bool"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// userFQN is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// userFQN is a zero (0) length string, Guid.Empty or String.Empty.
        /// </exception>
        public static bool IsUserAuthorizedForTheDesigner(string userFQN)
        {
            bool result = false;

            if (DesignerRightsCacheConfiguration.Enabled)
            {
                // The argument is validated only on the cached path. When caching is disabled, the
                // value goes straight to the authorization call.
                ThrowHelper.CheckNullOrEmpty("userFQN", userFQN);

                // A single lock on the configuration object serializes all users' checks,
                // including the remote call on a miss. This prevents two threads from querying the
                // same user at once.
                lock (DesignerRightsCacheConfiguration)
                {
                    bool? value = DesignerRights[userFQN];

                    // A null value means "not cached". Both true and false results are stored for
                    // five seconds.
                    if (!value.HasValue)
                    {
                        result = IsUserAuthorizedForTheDesignerNonCachedCheck(userFQN);
                        DesignerRights[userFQN] = result;
                    }
                    else
                    {
                        result = value.Value;
                    }
                }
            }
            else
            {
                result = IsUserAuthorizedForTheDesignerNonCachedCheck(userFQN);
            }

            return result;
        }

        /// <summary>
        /// Determines if the specified user is authorized for the designer.
        /// </summary>
        /// <param name="userFQN">A <see cref="string"/> representing the user FQN.</param>
        /// <returns>A <see cref="bool"/> instance.</returns>
        private static bool IsUserAuthorizedForTheDesignerNonCachedCheck(string userFQN)
        {
            // This asks the authorization client whether the user holds the given right on the
            // fixed design-site class id.
            return ConnectionClass.GetAuthorizationClient().IsAuthorizedForObject(userFQN, IdentityType.User, _designSiteClassId, 33554432L);
        }
        #endregion DesignerRights

        #region various

        /// <summary>
        /// Gets cached url if any.
        /// </summary>
        /// <returns>URL if any. Null if value not cached.</returns>
        public static string GetConfiguredRuntimeUrl()
        {
            string url = _runtimeUrl;

            if (string.IsNullOrEmpty(url))
            {
                // Lookup order: the static field, then the "Form.RuntimeUrl" app setting, then the
                // HTTP cache, then the environment fields. Only the app setting value is kept in
                // the static field for the life of the process.
                url = System.Configuration.ConfigurationManager.AppSettings["Form.RuntimeUrl"];

                if (!string.IsNullOrEmpty(url))
                {
                    _runtimeUrl = url;
                }
                else
                {
                    if (RuntimeUrlCacheConfiguration.Enabled)
                    {
                        // The no-parameter CacheGet builds the key through CacheKey. The read
                        // therefore includes the culture suffix when Localize is set.
                        url = CacheGet(RuntimeUrlCacheConfiguration) as string;
                    }

                    // An empty result is not cached, so the environment fields are queried again
                    // on every call until a URL is found.
                    if (string.IsNullOrEmpty(url))
                    {
                        url = GetRuntimeUrlFromEnvironmentField();

                        if (!string.IsNullOrEmpty(url))
                        {
                            // With two arguments, this binds to the params overload, which builds
                            // the key with CacheKey, as the read above does.
                            CacheSet(RuntimeUrlCacheConfiguration, url);
                        }
                    }
                }
            }

            return url;
        }

        /// <summary>
        /// Gets cached urls if any.
        /// </summary>
        /// <returns>URLs if any. Null if value not caches.</returns>
        public static string[] GetConfiguredRuntimeUrls()
        {
            string[] urls = _runtimeUrls;

            if (urls == null)
            {
                string urlsSingle = System.Configuration.ConfigurationManager.AppSettings["Form.RuntimeUrls"];

                if (urlsSingle != null)
                {
                    // Both ',' and ';' separate entries and empty entries are dropped. For
                    // example, "a,b;;c" gives three URLs, and ",;" gives an empty array, which is
                    // still stored.
                    urls = urlsSingle.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                }

                if (urls != null)
                {
                    _runtimeUrls = urls;
                }
                else
                {
                    if (RuntimeUrlCacheConfiguration.Enabled)
                    {
                        // This reads the same key the single-URL method uses. A string stored
                        // there yields null here, which falls through to the environment fields.
                        urls = CacheGet(RuntimeUrlCacheConfiguration) as string[];
                    }

                    if (urls == null)
                    {
                        urls = GetRuntimeUrlsFromEnvironmentFields();

                        // The environment lookup never returns null, so even an empty array is
                        // cached.
                        if (urls != null)
                        {
                            CacheSet(RuntimeUrlCacheConfiguration, urls);
                        }
                    }
                }
            }

            return urls;
        }

        /// <summary>
        /// Gets the designer url, from the current request, to be used in the runtime.
        /// </summary>
        /// <returns>URL.</returns>
        public static string GetDesignerRuntimeUrl()
        {
            HttpRequest request = HttpContext.Current.Request;

            if (request.Url.Port == 80 || request.Url.Port == 443)
            {
                // The URL is built from the current request and is not stored, so the host
                // one request used does not affect any other request.
                return request.Url.Scheme + "://" + request.Url.Host + request.ApplicationPath.TrimEnd(new char[] { '/' });
            }

            return request.Url.Scheme + "://" + request.Url.Host + ":" + request.Url.Port.ToString() + request.ApplicationPath.TrimEnd(new char[] { '/' });
        }

        /// <summary>
        /// Gets runtime url from EnvironmentField.
        /// </summary>
        /// <returns>URL.</returns>
        private static string GetRuntimeUrlFromEnvironmentField()
        {
            string value = null;

            using (EnvironmentSettings.Client.EnvironmentSettingsManager esm = ConnectionClass.GetEnvironmentSettingsManagerInstance())
            {
                EnvironmentSettings.Client.EnvironmentInstance ei = esm.CurrentEnvironment;
                EnvironmentSettings.Client.EnvironmentField fields = null;

                if (ei != null)
                {
                    EnvironmentSettings.Client.EnvironmentFieldCollection ef = ei.EnvironmentFields;

                    // Fields of the runtime URL type are collected. The first field marked as
                    // default wins; otherwise the first matching field is used.
                    if (ef.Count > 0)
                    {
                        List<EnvironmentSettings.Client.EnvironmentField> urlFields = new List<EnvironmentSettings.Client.EnvironmentField>();

                        foreach (EnvironmentSettings.Client.EnvironmentField item in ef)
                        {
                            if (item.FieldTypeId.Equals("EC07ABC1-259D-40CE-9485-04EEB3E5DCF0", StringComparison.OrdinalIgnoreCase))
                            {
                                urlFields.Add(item);

                                if (item.IsDefaultField)
                                {
                                    fields = item;
                                    break;
                                }
                            }
                        }

                        if ((fields == null) && (urlFields.Count > 0))
                        {
                            fields = urlFields[0];
                        }
                    }
                }

                if (fields != null)
                {
                    value = fields.Value;
                }
            }

            return value;
        }

        /// <summary>
        /// Gets runtime urls from EnvironmentField.
        /// </summary>
        /// <returns>URLs.</returns>
        private static string[] GetRuntimeUrlsFromEnvironmentFields()
        {
            List<string> urls = new List<string>();

            using (EnvironmentSettings.Client.EnvironmentSettingsManager esm = ConnectionClass.GetEnvironmentSettingsManagerInstance())
            {
                EnvironmentSettings.Client.EnvironmentInstance ei = esm.CurrentEnvironment;
                if (ei != null)
                {
                    foreach (EnvironmentSettings.Client.EnvironmentField item in ei.EnvironmentFields)
                    {
                        // Every field of the runtime URL type is returned in enumeration order,
                        // including empty values.
                        if (item.FieldTypeId.Equals("EC07ABC1-259D-40CE-9485-04EEB3E5DCF0", StringComparison.OrdinalIgnoreCase))
                        {
                            urls.Add(item.Value);
                        }
                    }
                }
            }

            return urls.ToArray();
        }

        /// <summary>
        /// Null becomes the empty string and the result is upper-cased invariantly, for example
        /// "user1" becomes "USER1". This makes user keys case-insensitive.
        /// </summary>
        private static string GetNullAndCaseInsensitiveValue(string value)
        {
            return (value == null ? string.Empty : value).ToUpperInvariant();
        }
        #endregion Cache.Misc
    }
}
