using SourceCode.Forms.AppFramework;
using System;
using System.Web;

namespace SourceCode.Forms.Caching
{
    /// <summary>
    /// Cache.Data
    /// </summary>
    internal static partial class Cache
    {
        #region Culture Info

        /// <summary>
        /// Gets Cultures Data
        /// </summary>
        /// <param name="cultures">Source cultures</param>
        /// <returns>Culture detail info.</returns>
        public static string GetCultureDetails(string cultures)
        {
            // The key is built through CacheKey, so it carries the culture suffix whenever the
            // configuration is localized.
            return Cache.CacheGet(CultureDetailsConfiguration, new object[] { cultures }) as string;
        }

        /// <summary>
        /// Sets Cutures details
        /// </summary>
        /// <param name="cultures">Source cultures</param>
        /// <param name="value">Value for cache</param>
        public static void SetCultureDetails(string cultures, string value)
        {
            // The key is prebuilt with CacheKey so that set and get produce the identical key.
            // Because Add does not overwrite, a second set for the same cultures is ignored while
            // the first entry lives.
            Cache.CacheSet(CultureDetailsConfiguration, Cache.CacheKey(CultureDetailsConfiguration, new object[] { cultures }), value);
        }

        /// <summary>
        /// Configures HTTP cache response for culture details.
        /// </summary>
        /// <param name="response">Response object.</param>
        public static void ConfigureCultureDetailsResponse(HttpResponse response)
        {
            Cache.ConfigureResponse(CultureDetailsConfiguration, response);
        }

        #endregion Culture Info

        #region Persisted Filters

        /// <summary>
        /// Gets Persisted Filters Data
        /// </summary>
        /// <param name="user">String with UserName</param>
        /// <param name="id">Item Id</param>
        /// <param name="type">Item Type</param>
        /// <param name="modified">Filter modified date</param>
        /// <returns>Filter string for a specified item.</returns>
        public static string GetPersistedFilters(Guid id, string type, DateTime modified, string user)
        {
            // There is one cache entry per user, and it holds an inner cache of that user's
            // filters. User names are upper-cased, so "user1" and "USER1" share an entry, and null
            // maps to the empty-name entry.
            Cache<Key<Guid, string, long>, string> cache = Cache.CacheGet(PersistedFiltersConfiguration, new object[] { GetNullAndCaseInsensitiveValue(user) }) as Cache<Key<Guid, string, long>, string>;
            // Ticks are taken in UTC, so the same instant given as a local or a UTC DateTime hits
            // the same slot. A DateTime of Unspecified kind is converted as if it were local.
            return cache == null ? null : cache[new Key<Guid, string, long>(id, type, modified.ToUniversalTime().Ticks)];
        }

        /// <summary>
        /// Expires Persisted Filters
        /// </summary>
        /// <param name="user">String with UserName</param>
        public static void ExpirePersistedFilters(string user)
        {
            // Removing the per-user entry drops every cached filter for that user at once.
            Cache.CacheRemove(PersistedFiltersConfiguration, Cache.CacheKey(PersistedFiltersConfiguration, new object[] { GetNullAndCaseInsensitiveValue(user) }));
        }

        /// <summary>
        /// Sets Persisted Filters
        /// </summary>
        /// <param name="user">String with UserName</param>
        /// <param name="id">Item Id</param>
        /// <param name="type">Item Type</param>
        /// <param name="modified">Filter modified date</param>
        /// <param name="value">Values to persist</param>
        public static void SetPersistedFilters(Guid id, string type, DateTime modified, string user, string value)
        {
            string key = Cache.CacheKey(PersistedFiltersConfiguration, new object[] { GetNullAndCaseInsensitiveValue(user) });
            // The inner cache is fetched and mutated in place. When it already exists, the
            // following CacheSet is a no-op under Add semantics, but the change is already visible
            // through the shared instance.
            Cache<Key<Guid, string, long>, string> cache = Cache.CacheGet(PersistedFiltersConfiguration, key) as Cache<Key<Guid, string, long>, string>;

            if (cache == null)
            {
                // A new inner cache is only reachable after the CacheSet below inserts it under
                // the user's key.
                cache = new Cache<Key<Guid, string, long>, string>(PersistedFiltersConfiguration);
            }

            cache[new Key<Guid, string, long>(id, type, modified.ToUniversalTime().Ticks)] = value;
            // The write uses the same prebuilt key as the read, so the entry carries the culture
            // suffix whenever the configuration is localized.
            Cache.CacheSet(PersistedFiltersConfiguration, key, cache);
        }

        /// <summary>
        /// Configures HTTP cache response for Persisted Filters.
        /// </summary>
        /// <param name="response">Response object.</param>
        public static void ConfigurePersistedFiltersResponse(HttpResponse response)
        {
            Cache.ConfigureResponse(PersistedFiltersConfiguration, response);
        }
        #endregion Persisted Filters

        #region Persisted Parameters

        /// <summary>
        /// Gets Persisted Parameters Data
        /// </summary>
        /// <param name="user">String with UserName</param>
        /// <param name="id">Item Id</param>
        /// <param name="type">Item Type</param>
        /// <param name="modified">Parameter modified date</param>
        /// <returns>Parameter string for a specified item.</returns>
        public static string GetPersistedParameters(Guid id, string type, DateTime modified, string user)
        {
            // Like the filters, parameters are grouped per user in one entry. The user is
            // upper-cased and null becomes the empty name.
            Cache<Key<Guid, string, long>, string> cache = Cache.CacheGet(PersistedParametersConfiguration, new object[] { GetNullAndCaseInsensitiveValue(user) }) as Cache<Key<Guid, string, long>, string>;
            // Ticks are taken in UTC so that local and UTC forms of the same modified time map to
            // one slot.
            return cache == null ? null : cache[new Key<Guid, string, long>(id, type, modified.ToUniversalTime().Ticks)];
        }

        /// <summary>
        /// Expires Persisted Parameters
        /// </summary>
        /// <param name="user">String with UserName</param>
        public static void ExpirePersistedParameters(string user)
        {
            // This drops all cached parameters for the user, not just one item.
            Cache.CacheRemove(PersistedParametersConfiguration, Cache.CacheKey(PersistedParametersConfiguration, new object[] { GetNullAndCaseInsensitiveValue(user) }));
        }

        /// <summary>
        /// Sets Persisted Parameters
        /// </summary>
        /// <param name="user">String with UserName</param>
        /// <param name="id">Item Id</param>
        /// <param name="type">Item Type</param>
        /// <param name="modified">Filter modified date</param>
        /// <param name="value">Values to persist</param>
        public static void SetPersistedParameters(Guid id, string type, DateTime modified, string user, string value)
        {
            string key = Cache.CacheKey(PersistedParametersConfiguration, new object[] { GetNullAndCaseInsensitiveValue(user) });
            // The existing inner cache is updated in place. When present, the later CacheSet does
            // not replace it.
            Cache<Key<Guid, string, long>, string> cache = Cache.CacheGet(PersistedParametersConfiguration, key) as Cache<Key<Guid, string, long>, string>;

            if (cache == null)
            {
                // A new inner cache becomes visible only once CacheSet stores it.
                cache = new Cache<Key<Guid, string, long>, string>(PersistedParametersConfiguration);
            }

            cache[new Key<Guid, string, long>(id, type, modified.ToUniversalTime().Ticks)] = value;
            Cache.CacheSet(PersistedParametersConfiguration, key, cache);
        }

        /// <summary>
        /// Configures HTTP cache response for Persisted Parameters.
        /// </summary>
        /// <param name="response">Response object.</param>
        public static void ConfigurePersistedParametersResponse(HttpResponse response)
        {
            Cache.ConfigureResponse(PersistedParametersConfiguration, response);
        }
        #endregion Persisted Parameters

        #region Controllers

        /// <summary>
        /// Gets Controllers Data
        /// </summary>
        /// <param name="user">String with UserName</param>
        /// <param name="id">Item Id</param>
        /// <param name="type">Item Type</param>
        /// <param name="modified">Controllers modified date</param>
        /// <returns>Controllers for a specified item.</returns>
        public static string GetControllers(Guid id, string type, DateTime modified, string user)
        {
            // The key has four parts: id, type, UTC ticks, and the upper-cased user. A change in
            // the modified time therefore produces a new key and leaves the old entry to expire.
            return Cache.CacheGet(ControllersConfiguration, new object[] { id, type, modified.ToUniversalTime().Ticks, GetNullAndCaseInsensitiveValue(user) }) as string;
        }

        /// <summary>
        /// Sets Controllers
        /// </summary>
        /// <param name="user">String with UserName</param>
        /// <param name="id">Item Id</param>
        /// <param name="type">Item Type</param>
        /// <param name="modified">Filter modified date</param>
        /// <param name="value">Values to persist</param>
        public static void SetControllers(Guid id, string type, DateTime modified, string user, string value)
        {
            // The arguments and their order must match GetControllers exactly, or reads will
            // always miss.
            Cache.CacheSet(ControllersConfiguration, Cache.CacheKey(ControllersConfiguration, new object[] { id, type, modified.ToUniversalTime().Ticks, GetNullAndCaseInsensitiveValue(user) }), value);
        }

        /// <summary>
        /// Configures HTTP cache response for Controllers.
        /// </summary>
        /// <param name="response">Response object.</param>
        public static void ConfigureControllersResponse(HttpResponse response)
        {
            Cache.ConfigureResponse(ControllersConfiguration, response);
        }
        #endregion Controllers

        #region Anonymous Items (Forms and Views)

        /// <summary>
        /// Gets Anonymous Forms Data
        /// </summary>
        /// <param name="modified">Forms modified date</param>
        /// <returns>Forms List for Anonymous Users.</returns>
        public static object GetAnonymousForms(DateTime modified)
        {
            // Forms and views share one configuration and are kept apart only by the
            // "Forms"/"Views" literal in the key.
            return Cache.CacheGet(AnonymousItemsConfiguration, new object[] { "Forms", modified.ToUniversalTime().Ticks });
        }

        /// <summary>
        /// Sets Anonymous Forms
        /// </summary>
        /// <param name="modified">Forms modified date</param>
        /// <param name="value">Values to persist</param>
        public static void SetAnonymousForms(DateTime modified, object value)
        {
            // The literal and the UTC ticks must match GetAnonymousForms, or the stored list is
            // never found.
            Cache.CacheSet(AnonymousItemsConfiguration, Cache.CacheKey(AnonymousItemsConfiguration, new object[] { "Forms", modified.ToUniversalTime().Ticks }), value);
        }

        /// <summary>
        /// Gets Anonymous Views Data
        /// </summary>
        /// <param name="modified">Views modified date</param>
        /// <returns>Views List for Anonymous Users.</returns>
        public static object GetAnonymousViews(DateTime modified)
        {
            // This uses the "Views" literal, so it never collides with the anonymous forms entry
            // for the same modified time.
            return Cache.CacheGet(AnonymousItemsConfiguration, new object[] { "Views", modified.ToUniversalTime().Ticks });
        }

        /// <summary>
        /// Sets Anonymous Views
        /// </summary>
        /// <param name="modified">Views modified date</param>
        /// <param name="value">Values to persist</param>
        public static void SetAnonymousViews(DateTime modified, object value)
        {
            // The key parts here must match GetAnonymousViews.
            Cache.CacheSet(AnonymousItemsConfiguration, Cache.CacheKey(AnonymousItemsConfiguration, new object[] { "Views", modified.ToUniversalTime().Ticks }), value);
        }

        #endregion Anonymous Items (Forms and Views)

        #region Events

        /// <summary>
        /// Gets Events Data
        /// </summary>
        /// <param name="user">String with UserName</param>
        /// <param name="id">Item Id</param>
        /// <param name="state">Current Item state</param>
        /// <param name="type">Item Type</param>
        /// <param name="modified">Item modified date</param>
        /// <returns>Events for a specified item.</returns>
        public static string GetEvents(Guid id, string state, string type, DateTime modified, string user)
        {
            // State is part of the key, so each item state is cached separately for the same user
            // and modified time.
            return Cache.CacheGet(EventsConfiguration, new object[] { id, state, type, modified.ToUniversalTime().Ticks, GetNullAndCaseInsensitiveValue(user) }) as string;
        }

        /// <summary>
        /// Sets Events
        /// </summary>
        /// <param name="user">String with UserName</param>
        /// <param name="id">Item Id</param>
        /// <param name="state">Current Item state</param>
        /// <param name="type">Item Type</param>
        /// <param name="modified">Item modified date</param>
        /// <param name="value">Values to persist</param>
        public static void SetEvents(Guid id, string state, string type, DateTime modified, string user, string value)
        {
            // The argument order id, state, type, ticks, user must match GetEvents.
            Cache.CacheSet(EventsConfiguration, Cache.CacheKey(EventsConfiguration, new object[] { id, state, type, modified.ToUniversalTime().Ticks, GetNullAndCaseInsensitiveValue(user) }), value);
        }

        /// <summary>
        /// Configures HTTP cache response for Events.
        /// </summary>
        /// <param name="response">Response object.</param>
        public static void ConfigureEventsResponse(HttpResponse response)
        {
            Cache.ConfigureResponse(EventsConfiguration, response);
        }
        #endregion Events

        #region Settings

        /// <summary>
        /// Gets Settings Data
        /// </summary>
        /// <param name="user">String with UserName</param>
        /// <returns>User Settings</returns>
        public static string GetSettings(string user)
        {
            // Settings are keyed only by the upper-cased user, so there is one entry per user name
            // regardless of case.
            return Cache.CacheGet(SettingsConfiguration, new object[] { GetNullAndCaseInsensitiveValue(user) }) as string;
        }

        /// <summary>
        /// Sets User Settings
        /// </summary>
        /// <param name="user">String with UserName</param>
        /// <param name="value">Values to persist</param>
        public static void SetSettings(string user, string value)
        {
            // Because Add does not overwrite, changed settings only appear once the old entry
            // expires (one day) or is removed.
            Cache.CacheSet(SettingsConfiguration, Cache.CacheKey(SettingsConfiguration, new object[] { GetNullAndCaseInsensitiveValue(user) }), value);
        }

        /// <summary>
        /// Configures HTTP cache response for User settings.
        /// </summary>
        /// <param name="response">Response object.</param>
        public static void ConfigureSettingsResponse(HttpResponse response)
        {
            Cache.ConfigureResponse(SettingsConfiguration, response);
        }
        #endregion Settings

        #region JsonResources

        /// <summary>
        /// Gets JsonResource Data
        /// </summary>
        /// <param name="culture">Culture</param>
        /// <param name="resources">Resources</param>
        /// <returns>Json formated resources</returns>
        public static string GetJsonResources(string culture, string resources)
        {
            // The culture here is part of the key in addition to any current-culture suffix that
            // CacheKey adds.
            return Cache.CacheGet(JsonResourcesConfiguration, new object[] { culture, resources }) as string;
        }

        /// <summary>
        /// Sets Json formated Resources
        /// </summary>
        /// <param name="culture">Culture</param>
        /// <param name="resources">Resources</param>
        /// <param name="value">Values to persist</param>
        public static void SetJsonResources(string culture, string resources, string value)
        {
            // The culture and resources arguments must be passed in the same order as in
            // GetJsonResources.
            Cache.CacheSet(JsonResourcesConfiguration, Cache.CacheKey(JsonResourcesConfiguration, new object[] { culture, resources }), value);
        }

        /// <summary>
        /// Configures HTTP cache response for Json formated resources.
        /// </summary>
        /// <param name="response">Response object.</param>
        public static void ConfigureJsonResourcesResponse(HttpResponse response)
        {
            Cache.ConfigureResponse(JsonResourcesConfiguration, response);
        }
        #endregion JsonResources

        #region CombinedResource

        /// <summary>
        /// Gets CombinedResource Data
        /// </summary>
        /// <param name="key">Resources file virtual key/path.</param>
        /// <returns>Combined Resource string.</returns>
        public static string GetCombinedResource(string key)
        {
            // The virtual key or path is used verbatim, so keys that differ only in case are
            // cached separately.
            return Cache.CacheGet(CombinedResourceConfiguration, new object[] { key }) as string;
        }

        /// <summary>
        /// Sets Combined Resource
        /// </summary>
        /// <param name="key">Resources file virtual key/path.</param>
        /// <param name="value">Values to persist</param>
        public static void SetCombinedResource(string key, string value)
        {
            Cache.CacheSet(CombinedResourceConfiguration, Cache.CacheKey(CombinedResourceConfiguration, new object[] { key }), value);
        }

        /// <summary>
        /// Configures HTTP cache response for Combined Resource.
        /// </summary>
        /// <param name="response">Response object.</param>
        public static void ConfigureCombinedResourceResponse(HttpResponse response)
        {
            Cache.ConfigureResponse(CombinedResourceConfiguration, response);
        }
        #endregion CombinedResource

        #region CombinableResource

        /// <summary>
        /// Gets CombinableResource Data
        /// </summary>
        /// <param name="key">Resources file virtual key/path.</param>
        /// <returns>Combinable Resource string.</returns>
        public static string GetCombinableResource(string key)
        {
            // The key is used verbatim, as with combined resources.
            return Cache.CacheGet(CombinableResourceConfiguration, new object[] { key }) as string;
        }

        /// <summary>
        /// Sets Combinable Resource
        /// </summary>
        /// <param name="key">Resources file virtual key/path.</param>
        /// <param name="value">Values to persist</param>
        public static void SetCombinableResource(string key, string value)
        {
            Cache.CacheSet(CombinableResourceConfiguration, Cache.CacheKey(CombinableResourceConfiguration, new object[] { key }), value);
        }

        /// <summary>
        /// Configures HTTP cache response for Combinable Resource.
        /// </summary>
        /// <param name="response">Response object.</param>
        public static void ConfigureCombinableResourceResponse(HttpResponse response)
        {
            Cache.ConfigureResponse(CombinableResourceConfiguration, response);
        }
        #endregion CombinableResource
    }
}
