/*
 * Sets up and runs the shared server-side and HTTP caching for forms data. The static constructor
 * builds one CacheConfiguration per kind of cached data, plus typed Cache wrappers for SmartObject
 * definitions, the SmartObject server version, designer rights and translations. Cache keys come
 * from CacheKey, which fills a configuration's key format and may add a culture suffix. CacheGet,
 * CacheSet and CacheRemove read, write and remove entries in HttpRuntime.Cache, and do nothing
 * when the configuration is disabled. A reader must build its key exactly as the writer did or it
 * will always miss. Clear resets the in-process values, empties the whole runtime cache and resets
 * bundling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.Caching;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;

namespace SourceCode.Forms.Caching
{
    /// <summary>
    /// Cache
    /// </summary>
    internal static partial class Cache
    {
        /// <summary>
        /// RuntimeUrl
        /// </summary>
        private static string _runtimeUrl;

        /// <summary>
        /// RuntimeUrl
        /// </summary>
        private static string[] _runtimeUrls;

        /// <summary>
        /// LastSmartObjectServerVersion
        /// </summary>
        private static int? _lastSmartObjectServerVersion;

        /// <summary>
        /// UpdatingSmartObjectServerVersion
        /// </summary>
        private static int _updatingSmartObjectServerVersion;

        /// <summary>
        /// SmartObjectInstancePools
        /// </summary>
        private static Dictionary<Guid, Stack<SmartObject>> _smartObjectInstancePools = new Dictionary<Guid, Stack<SmartObject>>();

        /// <summary>
        /// NoInitialExpiration
        /// </summary>
        internal static readonly TimeSpan NoInitialExpiration = TimeSpan.Zero;

        /// <summary>
        /// NoSlidingExpiration
        /// </summary>
        internal static readonly TimeSpan NoSlidingExpiration = TimeSpan.Zero;

        /// <summary>
        /// NoAbsoluteExpiration
        /// </summary>
        internal static readonly DateTime NoAbsoluteExpiration = DateTime.MaxValue;

        /// <summary>
        /// DesignSiteClassId
        /// </summary>
        private static readonly Guid _designSiteClassId = Guid.Parse("c556038e-abf5-45ef-b255-07a000c7135e");

        /// <summary>
        /// Initializes static members of the <see cref="Cache"/> class.
        /// </summary>
        static Cache()
        {
            // Default Configurations
            TraceEnabled = CacheConfiguration.GetBoolean("Forms.Web.Cache.TraceEnabled", false);
            // The configured number is treated as seconds, so the default argument of 300 gives a
            // five-minute duration.
            RemoveExpiredDuration = TimeSpan.FromSeconds(CacheConfiguration.GetInt32("Forms.Cache.RemoveExpiredPeriod", 300));

            // Runtime Url Configuration
            RuntimeUrlCacheConfiguration = new CacheConfiguration(
                "Forms.RTUrl",
                "Forms.Runtime.BaseUrl.Cache",
                true,
                TimeSpan.FromMinutes(60),
                NoSlidingExpiration,
                CacheItemPriority.High,
                HttpCacheability.ServerAndPrivate,
                true,
                TraceEnabled,
                false);

            // Persisted Parameters Configuration
            PersistedParametersConfiguration = new CacheConfiguration(
                "PParameters_{0}",
                "Forms.Runtime.PersistedParameters.Cache",
                true,
                TimeSpan.FromSeconds(3600),
                NoSlidingExpiration,
                CacheItemPriority.BelowNormal,
                HttpCacheability.NoCache,
                true,
                TraceEnabled,
                true);

            // Persisted Filters Configuration
            PersistedFiltersConfiguration = new CacheConfiguration(
                "PFilters_{0}",
                "Forms.Runtime.PersistedFilters.Cache",
                true,
                TimeSpan.FromSeconds(3600),
                NoSlidingExpiration,
                CacheItemPriority.BelowNormal,
                HttpCacheability.NoCache,
                true,
                TraceEnabled,
                true);

            // Culture Details Configuration
            CultureDetailsConfiguration = new CacheConfiguration(
                "Cultures_{0}",
                "Forms.Runtime.CultureDetails.Cache",
                true,
                TimeSpan.FromDays(300),
                NoSlidingExpiration,
                CacheItemPriority.Normal,
                HttpCacheability.Public,
                true,
                TraceEnabled,
                false);

            // Controllers Configuration
            ControllersConfiguration = new CacheConfiguration(
                "Controllers_{0}_{1}_{2}_{3}",
                "Forms.Runtime.Controllers.Cache",
                true,
                TimeSpan.FromDays(300),
                NoSlidingExpiration,
                CacheItemPriority.High,
                HttpCacheability.ServerAndPrivate,
                true,
                TraceEnabled,
                true);

            // Events Configuration
            EventsConfiguration = new CacheConfiguration(
                "Events_{0}_{1}_{2}_{3}_{4}",
                "Forms.Runtime.Events.Cache",
                true,
                TimeSpan.FromDays(300),
                NoSlidingExpiration,
                CacheItemPriority.High,
                HttpCacheability.ServerAndPrivate,
                true,
                TraceEnabled,
                true);

            // Settings Configuration
            SettingsConfiguration = new CacheConfiguration(
                "Settings_{0}",
                "Forms.Web.Settings.Cache",
                true,
                TimeSpan.FromDays(1),
                NoSlidingExpiration,
                CacheItemPriority.Normal,
                HttpCacheability.NoCache,
                true,
                TraceEnabled,
                false);

            // JsonResources Configuration
            JsonResourcesConfiguration = new CacheConfiguration(
                "JSONRES_{0}_{1}",
                "Forms.JsonResources.Cache",
                true,
                TimeSpan.FromDays(300),
                NoSlidingExpiration,
                CacheItemPriority.High,
                HttpCacheability.Public,
                true,
                TraceEnabled,
                false);

            // CombinedResource Configuration
            CombinedResourceConfiguration = new CacheConfiguration(
                "CmedR_{0}",
                "Forms.CombinedResources.Cache",
                true,
                TimeSpan.FromDays(300),
                NoSlidingExpiration,
                CacheItemPriority.High,
                HttpCacheability.Public,
                true,
                TraceEnabled,
                false);

            // CombinableResource Configuration
            CombinableResourceConfiguration = new CacheConfiguration(
                "CmableR_{0}",
                "Forms.CombinableResources.Cache",
                true,
                TimeSpan.FromDays(300),
                NoSlidingExpiration,
                CacheItemPriority.High,
                HttpCacheability.Public,
                true,
                TraceEnabled,
                false);

            // SmartObject Configuration
            SmartObjectCacheConfiguration = new CacheConfiguration(
                "SmartObjects.Client.SmartObject",
                "SmartObjects.Client.SmartObject.Cache",
                false,
                TimeSpan.FromSeconds(3600),
                NoSlidingExpiration,
                CacheItemPriority.Normal,
                HttpCacheability.Server,
                true,
                TraceEnabled,
                false);

            // SmartObjectServerVersion Configuration
            SmartObjectServerVersionCacheConfiguration = new CacheConfiguration(
                "SmartObjects.Client.SmartObjectServerVersion",
                "SmartObjects.Client.SmartObjectServerVersion.Cache",
                false,
                TimeSpan.FromSeconds(60),
                NoSlidingExpiration,
                CacheItemPriority.Normal,
                HttpCacheability.Server,
                true,
                TraceEnabled,
                false);

            // Environment Field Configuration
            EnvironmentFieldConfiguration = new CacheConfiguration(
                "Forms.Runtime.EnvironmentFields",
                "Forms.Runtime.EnvironmentFields.Cache",
                false,
                TimeSpan.FromSeconds(300),
                NoSlidingExpiration,
                CacheItemPriority.Normal,
                HttpCacheability.Server,
                true,
                TraceEnabled,
                false);

            // Peer Configuration
            PeerConfiguration = new CacheConfiguration(
                "Forms.Runtime.Peers",
                "Forms.Runtime.Peers.Cache",
                false,
                TimeSpan.FromSeconds(300),
                NoSlidingExpiration,
                CacheItemPriority.Normal,
                HttpCacheability.Server,
                true,
                TraceEnabled,
                false);

            // Anonymous items Configuration
            AnonymousItemsConfiguration = new CacheConfiguration(
                "AnonI_{0}_{1}",
                "Forms.Runtime.AnonymousItems.Cache",
                true,
                TimeSpan.FromSeconds(300),
                NoSlidingExpiration,
                CacheItemPriority.High,
                HttpCacheability.ServerAndPrivate,
                false,
                TraceEnabled,
                true);

            // DesignerRightsCacheConfiguration
            DesignerRightsCacheConfiguration = new CacheConfiguration(
                "Forms.DesignerRights",
                "Forms.DesignerRights.Cache",
                true,
                TimeSpan.FromSeconds(5),
                NoSlidingExpiration,
                CacheItemPriority.High,
                HttpCacheability.Server,
                true,
                TraceEnabled,
                false);

            // Translation Configuration
            TranslationConfiguration = new CacheConfiguration(
                "Translation_{0}",
                "Forms.Runtime.Translation.Cache",
                true,
                TimeSpan.FromSeconds(300),
                NoSlidingExpiration,
                CacheItemPriority.High,
                HttpCacheability.ServerAndPrivate,
                false,
                TraceEnabled,
                false);

            // SmartObjects and SmartObjectsByName
            SmartObjects = new Cache<Guid, SmartObject>(SmartObjectCacheConfiguration);
            // Both lookups share one configuration, so disabling it turns off lookup by guid and
            // by name together. SetSmartObject stores the same clone in both, and the expire
            // methods remove it from both, which keeps the two maps consistent.
            SmartObjectsByName = new Cache<string, SmartObject>(SmartObjectCacheConfiguration);

            // SmartObjectServerVersion
            SmartObjectServerVersion = new Cache<int>(SmartObjectServerVersionCacheConfiguration);

            // EnvironmentFields and Peers
            EnvironmentFields = new Cache<EnvironmentFieldCollection>(EnvironmentFieldConfiguration);
            Peers = new Cache<List<string>>(PeerConfiguration);

            // RightsCache
            DesignerRights = new Cache<string, bool?>(DesignerRightsCacheConfiguration);

            // TranslationCache
            Translation = new Cache<string, Dictionary<string, string>>(TranslationConfiguration);
        }

        /// <summary>
        /// RuntimeUrlCacheConfiguration
        /// </summary>
        private static CacheConfiguration RuntimeUrlCacheConfiguration
        {
            // The key format has no placeholders, so every runtime URL read and write in
            // GetConfiguredRuntimeUrl and GetConfiguredRuntimeUrls uses the same key.
            get;
            set;
        }

        /// <summary>
        /// PersistedParametersConfiguration
        /// </summary>
        public static CacheConfiguration PersistedParametersConfiguration
        {
            // The entry is keyed per upper-cased user only. Its value is a nested Cache keyed by
            // item id, type and the UTC ticks of the modified date. SetPersistedParameters fetches
            // that map, creates it if it is missing, updates it, and then stores it again.
            get;
            set;
        }

        /// <summary>
        /// PersistedFiltersConfiguration
        /// </summary>
        public static CacheConfiguration PersistedFiltersConfiguration
        {
            // Filters use the same per-user nested map as parameters. ExpirePersistedFilters
            // removes the whole map for a user, not a single item.
            get;
            set;
        }

        /// <summary>
        /// CultureDetailsConfiguration
        /// </summary>
        public static CacheConfiguration CultureDetailsConfiguration
        {
            // Keyed only by the cultures string the caller passes in, for example
            // Cultures_en-US,fr-FR.
            get;
            set;
        }

        /// <summary>
        /// ControllersConfiguration
        /// </summary>
        public static CacheConfiguration ControllersConfiguration
        {
            // The four placeholders are item id, type, UTC ticks of the modified date, and
            // upper-cased user. For example, type Form, ticks 100 and user bob give Controllers_
            // followed by the guid, then _Form_100_BOB. A null user becomes an empty segment.
            get;
            set;
        }

        /// <summary>
        /// AnonymousItemsConfiguration
        /// </summary>
        public static CacheConfiguration AnonymousItemsConfiguration
        {
            // The first placeholder is the literal Forms or Views and the second is the UTC tick
            // count of the modified date. A change to the modified date therefore produces a new
            // key rather than overwriting the old one.
            get;
            set;
        }

        /// <summary>
        /// EventsConfiguration
        /// </summary>
        public static CacheConfiguration EventsConfiguration
        {
            // The five placeholders are id, state, type, UTC modified ticks and upper-cased user.
            // A change in item state yields a separate entry.
            get;
            set;
        }

        /// <summary>
        /// SettingsConfiguration
        /// </summary>
        public static CacheConfiguration SettingsConfiguration
        {
            // There is one entry per user. The user name is upper-cased first, so bob and BOB
            // share an entry.
            get;
            set;
        }

        /// <summary>
        /// JsonResourcesConfiguration
        /// </summary>
        public static CacheConfiguration JsonResourcesConfiguration
        {
            // Keyed by culture and resource list together, so each combination is cached
            // separately.
            get;
            set;
        }

        /// <summary>
        /// CombinedResourceConfiguration
        /// </summary>
        public static CacheConfiguration CombinedResourceConfiguration
        {
            // Keyed by the resource's virtual key or path.
            get;
            set;
        }

        /// <summary>
        /// CombinableResourceConfiguration
        /// </summary>
        public static CacheConfiguration CombinableResourceConfiguration
        {
            // Keyed by the resource's virtual key or path, with a prefix distinct from combined
            // resources so the two never collide.
            get;
            set;
        }

        /// <summary>
        /// SmartObjectCacheConfiguration
        /// </summary>
        public static CacheConfiguration SmartObjectCacheConfiguration { get; private set; }

        /// <summary>
        /// SmartObjectServerVersionCacheConfiguration
        /// </summary>
        public static CacheConfiguration SmartObjectServerVersionCacheConfiguration { get; private set; }

        /// <summary>
        /// EnvironmentFieldConfiguration
        /// </summary>
        public static CacheConfiguration EnvironmentFieldConfiguration { get; private set; }

        /// <summary>
        /// PeerConfiguration
        /// </summary>
        public static CacheConfiguration PeerConfiguration { get; private set; }

        /// <summary>
        /// TranslationConfiguration
        /// </summary>
        public static CacheConfiguration TranslationConfiguration { get; private set; }

        /// <summary>
        /// DesignerRightsCacheConfiguration
        /// </summary>
        public static CacheConfiguration DesignerRightsCacheConfiguration { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether TraceEnabled.
        /// </summary>
        internal static bool TraceEnabled { get; set; }

        /// <summary>
        /// Gets RemoveExpiredPeriod.
        /// </summary>
        internal static TimeSpan RemoveExpiredDuration { get; private set; }

        /// <summary>
        /// Gets SmartObjects.
        /// </summary>
        internal static Cache<Guid, SmartObject> SmartObjects { get; private set; }

        /// <summary>
        /// Gets SmartObjectsByName.
        /// </summary>
        internal static Cache<string, SmartObject> SmartObjectsByName { get; private set; }

        /// <summary>
        /// Gets SmartObjectServerVersion.
        /// </summary>
        internal static Cache<int> SmartObjectServerVersion { get; private set; }

        /// <summary>
        /// Gets EnvironmentFields
        /// </summary>
        internal static Cache<EnvironmentFieldCollection> EnvironmentFields { get; private set; }

        /// <summary>
        /// Gets Peers.
        /// </summary>
        internal static Cache<List<string>> Peers { get; private set; }

        /// <summary>
        /// Gets DesignerRights.
        /// </summary>
        internal static Cache<string, bool?> DesignerRights { get; private set; }

        /// <summary>
        /// Gets Translation.
        /// </summary>
        internal static Cache<string, Dictionary<string, string>> Translation { get; private set; }

        /// <summary>
        /// Clears all internal and http caches.
        /// </summary>
        internal static void Clear()
        {
            // Local Cache InMemory
            _runtimeUrl = null;
            // Only these in-process statics are reset here.
            _runtimeUrls = null;
            // With the last version reset to null, the next server-version refresh in
            // GetSmartObject calls ExpireSmartObjects whatever checksum the server returns.
            _lastSmartObjectServerVersion = null;

            // External Cache
            System.Web.Caching.Cache cache = HttpRuntime.Cache;
            // Keys are gathered in a first pass and removed in a second, so removal does not
            // happen while the cache is being enumerated.
            Queue<string> keys = new Queue<string>();
            foreach (DictionaryEntry item in cache)
            {
                // A key that is not a string becomes null under the as cast, so it is skipped
                // along with empty keys.
                if (!string.IsNullOrEmpty(item.Key as string))
                {
                    keys.Enqueue(item.Key as string);
                }
            }

            // This empties every string-keyed entry in the application's runtime cache, not only
            // entries written through CacheSet.
            while (keys.Count > 0)
            {
                cache.Remove(keys.Dequeue());
            }

            // Bundling
            AppFramework.BundlingUtility.Reset();
        }

        /// <summary>
        /// Gets a keyFormat according to a cacheConfiguration.
        /// </summary>
        /// <param name="configuration">CacheConfiguration instance.</param>
        /// <param name="parameters">Param values.</param>
        /// <returns>A keyFormated string.</returns>
        internal static string CacheKey(CacheConfiguration configuration, params object[] parameters)
        {
            // Parameters fill the placeholders in order, and a null parameter formats as an empty
            // segment. With SettingsConfiguration and user BOB, the result is Settings_BOB.
            // Passing fewer arguments than the format has placeholders throws FormatException.
            string key = string.Format(configuration.CacheKeyFormat, parameters);

            // Localized configurations append the current thread culture name, so Settings_BOB
            // becomes Settings_BOB_en-US for an en-US request. Entries in different cultures are
            // therefore kept apart.
            if (configuration.Localize)
            {
                key = string.Format("{0}_{1}", key, System.Globalization.CultureInfo.CurrentCulture.Name);
            }

            return key;
        }

        /// <summary>
        /// Gets a Cache item according to a cacheConfiguration.
        /// </summary>
        /// <param name="configuration">CacheConfiguration instance.</param>
        /// <param name="parameters">Param values.</param>
        /// <returns>An Object instance with a cached value.</returns>
        internal static object CacheGet(CacheConfiguration configuration, params object[] parameters)
        {
            // This overload is chosen when parameters are given as an object array or as several
            // arguments. A single string argument binds to the string overload instead and is used
            // as a finished key, with no format and no culture suffix.
            return CacheGet(configuration, CacheKey(configuration, parameters));
        }

        /// <summary>
        /// Gets a Cache item according to a cacheConfiguration.
        /// </summary>
        /// <param name="configuration">CacheConfiguration instance.</param>
        /// <param name="key">key to retrieve.</param>
        /// <returns>An Object instance with a cached value.</returns>
        internal static object CacheGet(CacheConfiguration configuration, string key)
        {
            // Null is returned both when caching is disabled and on a miss, so callers cannot tell
            // the two apart.
            object value = null;

            if (configuration.Enabled)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Processing, "CacheUtility", "CacheGet", key, LogType.Debug);

                // The runtime cache indexer returns null for a key that is absent or has already
                // expired.
                value = HttpRuntime.Cache[key];

                if (value == null)
                {
                    // Misses are logged at Warning level and lookups at Debug, so misses stand out
                    // in the log.
                    Logging.Instance.WriteToLog(LoggingCategoryType.Processing, "CacheUtility", "CacheGet-Miss", key, LogType.Warning);
                }
            }

            return value;
        }

        /// <summary>
        /// Removes a Cache item according to a cacheConfiguration.
        /// </summary>
        /// <param name="configuration">CacheConfiguration instance.</param>
        /// <param name="key">Key to remove.</param>
        internal static void CacheRemove(CacheConfiguration configuration, string key)
        {
            if (configuration.Enabled)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Processing, "CacheUtility", "CacheRemove", key, LogType.Debug);

                // The key must be the full key, including any culture suffix. The expire methods
                // build it with CacheKey for that reason. Removing an absent key has no effect.
                HttpRuntime.Cache.Remove(key);
            }
        }

        /// <summary>
        /// Sets a Cache item according to a cacheConfiguration.
        /// </summary>
        /// <param name="configuration">CacheConfiguration instance.</param>
        /// <param name="value">An Object instance with a value to cache.</param>
        /// <param name="parameters">Param values.</param>
        internal static void CacheSet(CacheConfiguration configuration, object value, params object[] parameters)
        {
            if (configuration.Enabled)
            {
                // This overload builds the key with CacheKey, so the culture suffix applies here
                // and CacheGet with the same parameters finds this entry.
                string key = CacheKey(configuration, parameters);

                // The logged key is the final one, including any culture suffix, which helps match
                // it against CacheGet log lines.
                Logging.Instance.WriteToLog(LoggingCategoryType.Processing, "CacheUtility", "CacheSet", key, LogType.Debug);

                // Cache.Add does not replace an entry that already exists under the key; it keeps
                // the old value until that value expires. The persisted filter and parameter maps
                // still update because the fetched map instance is changed in place. Every
                // configuration here passes NoSlidingExpiration, which is TimeSpan.Zero, the value
                // the runtime cache treats as no sliding expiration.
                HttpRuntime.Cache.Add(key, value, null, configuration.AbsoluteExpiration, configuration.SlidingDuration, configuration.Priority, null);
            }
        }

        /// <summary>
        /// Sets a Cache item according to a cacheConfiguration.
        /// </summary>
        /// <param name="configuration">CacheConfiguration instance.</param>
        /// <param name="key">key to set.</param>
        /// <param name="value">An Object instance with a value to cache.</param>
        internal static void CacheSet(CacheConfiguration configuration, string key, object value)
        {
            // The Data methods call this overload with a key already built by CacheKey, because a
            // string key and a value bind here rather than to the params overload.
            if (configuration.Enabled)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Processing, "CacheUtility", "CacheSet", key, LogType.Debug);

                // As with the other overload, Add leaves an existing entry in place, so a repeated
                // set before expiry keeps the first value.
                HttpRuntime.Cache.Add(key, value, null, configuration.AbsoluteExpiration, configuration.SlidingDuration, configuration.Priority, null);
            }
        }

        /// <summary>
        /// Configures a HttpResponse for caching automatically according to a cacheConfiguration.
        /// </summary>
        /// <param name="configuration">CacheConfiguration instance.</param>
        /// <param name="response">HttpResponse instance to configure.</param>
        internal static void ConfigureResponse(CacheConfiguration configuration, HttpResponse response)
        {
            // Only enabled configurations send cache headers. Disabled ones fall through to
            // NoCache, so clients never keep stale data from a cache that is switched off.
            if (configuration.Enabled)
            {
                response.Cache.SetCacheability(configuration.Cacheability);

                // A positive InitialDuration takes precedence over the sliding duration. For
                // example, an InitialDuration of 60 minutes sets Expires to the current UTC time
                // plus one hour and max-age to 3600 seconds.
                if (configuration.InitialDuration.Ticks > 0)
                {
                    response.Cache.SetExpires(DateTime.UtcNow.Add(configuration.InitialDuration));
                    response.Cache.SetMaxAge(configuration.InitialDuration);
                }
                else
                {
                    // When the initial duration is zero, the sliding duration is used. If both are
                    // zero, the response expires immediately with a max-age of zero.
                    response.Cache.SetExpires(DateTime.UtcNow.Add(configuration.SlidingDuration));
                    response.Cache.SetMaxAge(configuration.SlidingDuration);
                }

                // This stops ASP.NET from adding a Vary: * header, which would otherwise prevent
                // clients and proxies from reusing the response.
                response.Cache.SetOmitVaryStar(true);
                // The server output cache then ignores client no-cache requests and serves the
                // cached response until it expires.
                response.Cache.SetValidUntilExpires(true);
            }
            else
            {
                response.Cache.SetCacheability(HttpCacheability.NoCache);
            }
        }
    }
}
