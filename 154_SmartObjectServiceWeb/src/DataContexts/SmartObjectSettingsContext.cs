/*
 * Holds the OData API settings and the published SmartObject metadata, refreshed from application
 * caches. The static Reload copies the enable and paging flags, page size, publish mode and OAuth
 * from the cached settings dictionary onto a settings context, keeping the earlier page size and
 * publish mode when values are missing. The instance Reload applies a delta cache in three steps:
 * it reloads settings from it, merges added, modified and deleted SmartObjects into a fresh
 * dictionary, then rebuilds the configured list methods and primary keys. Those come from listing
 * the published-objects SmartObject through the server context, which is resolved from the
 * HttpConfiguration on every use.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;
using SmartObjectService.Web.Models;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Interfaces;
using SourceCode.Web.Api.Common.Logging;


namespace SmartObjectService.Web.DataContexts
{
    public class SmartObjectSettingsContext : ISmartObjectSettingsContext, ISettingsContext
    {
        /// <summary>
        /// Keys looked up in the cached settings dictionary stored under SettingsCacheKey.
        /// </summary>
        internal const string ConfigKeyApiEnabled = "odata_ENABLE";
        private const string ConfigKeyApiPaging = "odata_PAGING";
        private const string ConfigKeyApiPageSize = "odata_PAGE_SIZE";
        private const string ConfigKeyApiPublishedSmartObjects = "odata_PUBLISH_SMARTOBJECTS";

        /// <summary>
        /// Property names read from each record returned by listing the published-objects
        /// SmartObject in UpdateDefaultKeyAndMethod.
        /// </summary>
        public const string SmartObjectGuidField = "SmartObjectGUID";
        internal const string SmartObjectDefaultMethodField = "SmartObjectDefaultMethod";
        internal const string SmartObjectMethodField = "SmartObjectMethod";
        internal const string SmartObjectFirstFieldKey = "SmartObjectFirstFieldKey";
        internal const string SmartObjectPrimaryKey = "SmartObjectPrimaryKey";

        private const string SettingsCacheKey = "Settings";
        private const string GetListMethodName = "GetList";
        private const string ServerContextMissingMessage = "[Refresh] Failed to get server context from dependency resolver; successive refresh actions will likely fail.";

        private readonly HttpConfiguration _httpConfiguration;
        private readonly string _publishedObjectsSmartObjectName;

        /// <summary>
        /// Resolved again on every access rather than stored; yields null when the configuration,
        /// its resolver or the registered service is missing, which is why callers use ?. on it.
        /// </summary>
        private ISmartObjectServerContext ServerContext
        {
            get
            {
                return _httpConfiguration?.DependencyResolver?.GetService(typeof(ISmartObjectServerContext)) as ISmartObjectServerContext;
            }
        }

        public string ApplicationName { get; }

        public OAuthSettings OAuth { get; set; }

        public bool IsEnabled { get; set; }

        public IDictionary<Guid, string> PrimaryKeys { get; }

        public int PageSize { get; set; }

        public bool PagingEnabled { get; set; }

        public PublishSmartObjects PublishSmartObjects { get; set; }

        public IList<Guid> SmartObjectsFilter { get; set; }

        public IDictionary<Guid, string> ConfiguredSmartObjectListMethods { get; }

        public IDictionary<Guid, ISmartObjectFacade> SmartObjects { get; set; }

        public ApiCorsSettings CorsSettings { get; private set; }

        public SmartObjectSettingsContext(HttpConfiguration httpConfiguration)
        {
            _httpConfiguration = httpConfiguration;
            ApplicationName = "CALRELIO API OData";
            PrimaryKeys = new Dictionary<Guid, string>();
            ConfiguredSmartObjectListMethods = new Dictionary<Guid, string>();
            // An app setting can name the SmartObject whose GetList records supply list methods
            // and primary keys; otherwise the built-in name is used.
            _publishedObjectsSmartObjectName = ConfigurationManager.AppSettings["PublishedObjectsSmartObjectName"] ?? "com_K2_API_SmartObject_PublishedObjects";
        }

        /// <summary>
        /// Reloads the settings resolved from the dependency resolver from the given cache.
        /// </summary>
        /// <param name="cache">The cache holding the settings.</param>
        public static void Reload(IApplicationCache cache)
        {
            // Prefers the Web API resolver; if it yields null, the MVC resolver is used.
            ISmartObjectSettingsContext settingsContext = GlobalConfiguration.Configuration?.DependencyResolver?.GetService(typeof(ISmartObjectSettingsContext)) as SmartObjectSettingsContext;
            Reload(cache, settingsContext ?? DependencyResolver.Current.GetService<ISmartObjectSettingsContext>());
        }

        /// <summary>
        /// Reloads the given settings context from the given cache.
        /// </summary>
        /// <param name="cache">The cache holding the settings.</param>
        /// <param name="smoSettingsContext">The settings context to update.</param>
        public static void Reload(IApplicationCache cache, ISmartObjectSettingsContext smoSettingsContext)
        {
            // A null cache or settings context returns early and leaves every current setting
            // untouched.
            if (cache == null)
            {
                DevLog.Warn("Reload received null cache object; continuing to use existing cache.");
                return;
            }

            if (smoSettingsContext == null)
            {
                DevLog.Error("Reload received null settings object; aborting loading of settings and continuing to use existing cache.");
                return;
            }

            DevLog.WarnIfNull(cache, "Cache is null; cannot save refreshed settings.");

            // A missing entry yields an empty dictionary, so each flag below falls back to its
            // default.
            Dictionary<string, string> settings = cache.Get<Dictionary<string, string>>(SettingsCacheKey, new Dictionary<string, string>());

            if (settings != null)
            {
                // False unless the key exists and parses as true; bool.TryParse ignores case, so
                // "True" enables it and "yes" or "1" does not.
                smoSettingsContext.IsEnabled = settings.TryGetValue(ConfigKeyApiEnabled, out var enabledValue)
                                               && bool.TryParse(enabledValue, out var enabled)
                                               && enabled;

                smoSettingsContext.PagingEnabled = settings.TryGetValue(ConfigKeyApiPaging, out var pagingValue)
                                                   && bool.TryParse(pagingValue, out var paging)
                                                   && paging;

                // Unlike the flags, a missing or unparsable value keeps the current page size:
                // "50" sets 50, "abc" leaves it as it was.
                smoSettingsContext.PageSize = settings.TryGetValue(ConfigKeyApiPageSize, out var pageSizeValue) && int.TryParse(pageSizeValue, out var pageSize)
                    ? pageSize
                    : smoSettingsContext.PageSize;

                // The publish mode likewise stays unchanged unless the cache holds a parsable
                // value.
                smoSettingsContext.PublishSmartObjects = GetPublishSmartObjects(cache, out var publishSmartObjects)
                    ? publishSmartObjects
                    : smoSettingsContext.PublishSmartObjects;
            }

            // Read outside the settings block, so OAuth is replaced on every call, with a default
            // struct when the cache holds none.
            smoSettingsContext.OAuth = cache.GetStruct<OAuthSettings>("OAuth", default(OAuthSettings));
        }

        /// <summary>
        /// Applies the changes held in the delta cache to this settings context.
        /// </summary>
        /// <param name="currentCache">The current cache.</param>
        /// <param name="deltaCache">The cache holding the changes.</param>
        /// <returns><c>true</c> if all updates succeeded.</returns>
        public bool Reload(IApplicationCache currentCache, IApplicationCache deltaCache)
        {
            // Settings are applied first; the && below means the default methods and primary keys
            // are rebuilt only when the SmartObject merge succeeded.
            Reload(deltaCache, this);
            return UpdateSmosFacades(currentCache, deltaCache) && UpdateDefaultKeyAndMethod(deltaCache);
        }

        /// <summary>
        /// Computes the SmartObject facades from the current cache plus the delta's added, modified
        /// and deleted ids, then stores them in the delta cache and on SmartObjects. Returns false
        /// only when an exception is caught, in which case SmartObjects is left unchanged.
        /// </summary>
        internal bool UpdateSmosFacades(IApplicationCache currentCache, IApplicationCache deltaCache)
        {
            var updated = false;
            DevLog.WarnIfNull(ServerContext, ServerContextMissingMessage);

            try
            {
                List<Guid> addedOrModified = deltaCache?.Get<List<Guid>>("AddModSmartObjects", new List<Guid>()) ?? new List<Guid>();
                List<Guid> deleted = deltaCache?.Get<List<Guid>>("DeletedSmartObjects", new List<Guid>()) ?? new List<Guid>();
                Dictionary<Guid, ISmartObjectFacade> current = currentCache?.Get<Dictionary<Guid, ISmartObjectFacade>>("SmartObjects", new Dictionary<Guid, ISmartObjectFacade>())
                    ?? new Dictionary<Guid, ISmartObjectFacade>();

                // Copying keeps the dictionary held in the current cache unmodified while changes
                // are merged.
                var smartObjects = new Dictionary<Guid, ISmartObjectFacade>(current);

                // Only when both caches hold a publish mode and the modes differ: the result is
                // rebuilt from the added-or-modified ids alone, dropping every current entry.
                if (GetPublishSmartObjects(deltaCache, out var newPublishSmartObjects)
                    && GetPublishSmartObjects(currentCache, out var currentPublishSmartObjects)
                    && newPublishSmartObjects != currentPublishSmartObjects)
                {
                    smartObjects = ServerContext?.GetSmartObjects(addedOrModified)?.ToDictionary(x => x.Guid, y => (ISmartObjectFacade)y)
                        ?? new Dictionary<Guid, ISmartObjectFacade>();
                }
                else if (addedOrModified.Any() || deleted.Any())
                {
                    // Otherwise changed ids overwrite or add entries and deleted ids are removed;
                    // e.g. current {A,B}, added {C}, deleted {B} gives {A,C}. With no changes the
                    // copy is kept as is.
                    Dictionary<Guid, SmartObjectFacade> changed = ServerContext?.GetSmartObjects(addedOrModified)?.ToDictionary(x => x.Guid, y => y)
                        ?? new Dictionary<Guid, SmartObjectFacade>();

                    foreach (Guid guid in changed.Keys)
                    {
                        smartObjects[guid] = changed[guid];
                    }

                    foreach (Guid guid in deleted)
                    {
                        if (smartObjects.ContainsKey(guid))
                        {
                            smartObjects.Remove(guid);
                        }
                    }
                }

                // The merged result is written into the delta cache under the key the current
                // cache is read from.
                deltaCache?.AddOrUpdate<Dictionary<Guid, ISmartObjectFacade>>("SmartObjects", smartObjects);

                SmartObjects = smartObjects;
                updated = true;
            }
            catch (Exception ex)
            {
                DevLog.Warn(ex, "Failed to update live cache SmartObjectFacades.");
            }

            return updated;
        }

        /// <summary>
        /// Returns true only when the settings hold a value that Enum.TryParse accepts; when the
        /// key is missing the out value stays All, and callers here read it only on true.
        /// </summary>
        internal static bool GetPublishSmartObjects(IApplicationCache cache, out PublishSmartObjects publishSmartObjects)
        {
            var found = false;
            Dictionary<string, string> settings = cache?.Get<Dictionary<string, string>>(SettingsCacheKey, new Dictionary<string, string>());
            publishSmartObjects = PublishSmartObjects.All;

            if (settings != null
                && settings.TryGetValue(ConfigKeyApiPublishedSmartObjects, out var value)
                && Enum.TryParse(value, out publishSmartObjects))
            {
                found = true;
            }

            return found;
        }

        /// <summary>
        /// Unlike GetPublishSmartObjects, reports found whenever the key exists, even if the text
        /// is not a boolean; value is then false.
        /// </summary>
        internal static bool TryGetSettingValue(IApplicationCache cache, string settingKey, out bool value)
        {
            var found = false;
            Dictionary<string, string> settings = cache?.Get<Dictionary<string, string>>(SettingsCacheKey, new Dictionary<string, string>());
            value = false;

            if (settings != null)
            {
                if (settings.TryGetValue(settingKey, out var settingValue))
                {
                    value = bool.TryParse(settingValue, out var parsed) && parsed;
                    found = true;
                }
            }

            return found;
        }

        public bool UpdateDefaultKeyAndMethod(IApplicationCache cache)
        {
            var updated = false;
            DevLog.WarnIfNull(ServerContext, ServerContextMissingMessage);

            try
            {
                // Both maps are emptied before the records are read, so an exception partway
                // through leaves them holding only the records processed so far.
                ConfiguredSmartObjectListMethods?.Clear();
                PrimaryKeys?.Clear();

                // Without a server context the list is empty, leaving both maps cleared while the
                // method still returns true.
                var records = ServerContext?.GetSmartObjectListProperties(_publishedObjectsSmartObjectName, GetListMethodName)
                    ?? new List<IDictionary<string, string>>();

                foreach (IDictionary<string, string> properties in records)
                {
                    if (properties == null)
                    {
                        DevLog.Warn("{0}.{1} returned null properties; moving to next record.", _publishedObjectsSmartObjectName, GetListMethodName);
                        continue;
                    }

                    // Records without a parsable GUID are skipped, since both maps are keyed by
                    // it.
                    if (!properties.TryGetValue(SmartObjectGuidField, out var guidValue) || !Guid.TryParse(guidValue, out var smartObjectGuid))
                    {
                        DevLog.Warn("SmartObjectGuid '{0}' not found; moving to next record.", guidValue);
                        continue;
                    }

                    // A method is stored only for records whose default flag is present but not
                    // true: "false" or "x" with method "GetActive" stores GetActive, while "True"
                    // stores nothing.
                    if (properties.TryGetValue(SmartObjectDefaultMethodField, out var defaultMethodValue)
                        && properties.TryGetValue(SmartObjectMethodField, out var methodName))
                    {
                        if (!bool.TryParse(defaultMethodValue, out var isDefaultMethod) || !isDefaultMethod)
                        {
                            if (!string.IsNullOrWhiteSpace(methodName))
                            {
                                // The indexer lets a later record for the same id replace an
                                // earlier method without throwing.
                                ConfiguredSmartObjectListMethods[smartObjectGuid] = methodName;
                            }
                        }
                    }

                    // A primary key is kept when both fields exist, the first-field flag is not
                    // true and the key is not blank; a later record for the same id replaces it.
                    if (properties.TryGetValue(SmartObjectFirstFieldKey, out var firstFieldKeyValue)
                        && properties.TryGetValue(SmartObjectPrimaryKey, out var primaryKey)
                        && !(bool.TryParse(firstFieldKeyValue, out var isFirstFieldKey) && isFirstFieldKey)
                        && !string.IsNullOrWhiteSpace(primaryKey))
                    {
                        PrimaryKeys[smartObjectGuid] = primaryKey;
                    }
                }

                updated = true;
            }
            catch (Exception ex)
            {
                DevLog.Warn(ex, "Failed to update live cache UpdateDefaultKeyAndMethod.");
            }

            return updated;
        }
    }
}
