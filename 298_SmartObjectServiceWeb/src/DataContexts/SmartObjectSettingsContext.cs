/*
 * Holds the OData API settings and the cached SmartObject data for the service, and refreshes them
 * from application caches. The static Reload parses the "Settings" dictionary into the enabled,
 * paging, page size and publish values, then reads CORS and OAuth. Reload(IDataContext) packs a
 * data context's settings into a temporary cache and runs that same parse. The two-cache Reload
 * applies the delta settings, then merges added, modified and deleted SmartObject facades into a
 * new dictionary, then rebuilds per-SmartObject primary keys and list methods from the records of
 * a published-objects SmartObject. The server context is re-resolved from the HTTP configuration
 * on each use.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;
using SmartObjectService.Web.Models;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Interfaces;
using SourceCode.Web.Api.Common.Logging;
using IDataContext = SourceCode.Web.Api.Common.DataContexts.IDataContext;
using ISettingsContext = SourceCode.Web.Api.Common.DataContexts.ISettingsContext;

namespace SmartObjectService.Web.DataContexts
{
  #region SmartObjectSettingsContext

  public class SmartObjectSettingsContext : ISmartObjectSettingsContext, ISettingsContext
  {
    private readonly HttpConfiguration _httpConfiguration;

    /// <summary>
    /// Key names inside the cached "Settings" string dictionary.
    /// </summary>
    internal const string ConfigKeyApiEnabled = "odata_ENABLE";
    private const string ConfigKeyApiPaging = "odata_PAGING";
    private const string ConfigKeyApiPageSize = "odata_PAGE_SIZE";
    private const string ConfigKeyApiPublishedSmartObjects = "odata_PUBLISH_SMARTOBJECTS";

    /// <summary>
    /// Field names read from each record of the published-objects SmartObject.
    /// </summary>
    public const string SmartObjectGuidField = "SmartObjectGUID";
    internal const string SmartObjectDefaultMethodField = "SmartObjectDefaultMethod";
    internal const string SmartObjectMethodField = "SmartObjectMethod";

    internal const string SmartObjectFirstFieldKey = "SmartObjectFirstFieldKey";
    internal const string SmartObjectPrimaryKey = "SmartObjectPrimaryKey";

    private readonly string _publishedObjectsSmartObjectName;

    #region Properties

    /// <summary>
    /// Resolved again on each access; it is null when the configuration, its resolver or the
    /// service is missing.
    /// </summary>
    private ISmartObjectServerContext ServerContext =>
            _httpConfiguration?.DependencyResolver?.GetService(typeof(ISmartObjectServerContext)) as ISmartObjectServerContext;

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

    #endregion

    public SmartObjectSettingsContext(HttpConfiguration httpConfiguration)
    {
      _httpConfiguration = httpConfiguration;
      ApplicationName = "CALRELIO API OData";
      PrimaryKeys = new Dictionary<Guid, string>();
      ConfiguredSmartObjectListMethods = new Dictionary<Guid, string>();
      // An AppSettings entry overrides the default published-objects SmartObject name.
      _publishedObjectsSmartObjectName = ConfigurationManager.AppSettings[@"PublishedObjectsSmartObjectName"] ?? @"com_K2_API_SmartObject_PublishedObjects";
    }

    /// <summary>
    /// Uses the Web API resolver first, then the MVC resolver; if neither gives a
    /// SmartObjectSettingsContext, the overload below logs an error and changes nothing.
    /// </summary>
    public static void Reload(IApplicationCache cache) =>
            Reload(cache,
                    GlobalConfiguration.Configuration?.DependencyResolver?.GetService(typeof(ISmartObjectSettingsContext)) as SmartObjectSettingsContext ??
                    DependencyResolver.Current.GetService<ISmartObjectSettingsContext>() as SmartObjectSettingsContext
                  );

    public static void Reload(IApplicationCache cache, SmartObjectSettingsContext smoSettingsContext)
    {
      if (cache == null)
      {
        DevLog.Warn(@"Reload received null cache object; continuing to use existing cache.");
        return;
      }

      if (smoSettingsContext == null)
      {
        DevLog.Error(@"Reload received null settings object; aborting loading of settings and continuing to use existing cache.");
        return;
      }

      DevLog.WarnIfNull(cache, "Cache is null; cannot save refreshed settings.");

      // The settings block below is skipped only when Get returns null.
      var settingsDictionary = cache.Get(@"Settings", new Dictionary<string, string>());

      if (settingsDictionary != null)
      {
        // Reload IsEnabled from persistent cache
        smoSettingsContext.IsEnabled =
                settingsDictionary.TryGetValue(ConfigKeyApiEnabled, out var setting)
                && bool.TryParse(setting, out var isEnabled)
                && isEnabled;

        // Reload PagingEnabled from persisted cache
        smoSettingsContext.PagingEnabled =
                settingsDictionary.TryGetValue(ConfigKeyApiPaging, out var pageSetting)
                && bool.TryParse(pageSetting, out var paging)
                && paging;

        // Unlike the flags, an absent or unparsable page size such as "abc" keeps the current
        // PageSize.
        smoSettingsContext.PageSize =
                settingsDictionary.TryGetValue(ConfigKeyApiPageSize, out var pageSizeSetting) && int.TryParse(pageSizeSetting, out var pageSize)
                        ? pageSize
                        : smoSettingsContext.PageSize;

        // The publish mode is replaced only when the cache holds a parsable value; otherwise the
        // current one stays.
        smoSettingsContext.PublishSmartObjects =
                GetPublishSmartObjects(cache, out var foundPublishSmartObjects)
                        ? foundPublishSmartObjects
                        : smoSettingsContext.PublishSmartObjects;
      }

      // CORS and OAuth are read even when the settings dictionary was null.
      smoSettingsContext.CorsSettings = cache.Get("CORS", new ApiCorsSettings());
      smoSettingsContext.OAuth = cache.GetStruct("OAuth", new OAuthSettings());
    }

    /// <summary>
    /// Settings are applied from the delta first; the facades must then succeed before default keys
    /// and methods are rebuilt, because the &amp;&amp; skips the second step if the first fails.
    /// </summary>
    /// <summary>
    /// Reads the API settings and CORS settings the data context holds and applies them by the same
    /// rules as a cache reload; a context that has none leaves every value unchanged.
    /// </summary>
    public void Reload(IDataContext dataContext)
    {
      // A null context, or one that yields no API settings, leaves every value unchanged.
      if (dataContext == null || !dataContext.TryGetApiSettings(out var settings, out var corsSettings))
        return;
      // A temporary cache feeds the data context's values into the same parsing as a cache reload.
      var cache = new ApplicationCache();
      cache.AddOrUpdate(@"Settings", settings);
      cache.AddOrUpdate(@"CORS", corsSettings ?? new ApiCorsSettings());
      // The current OAuth value goes into the temporary cache, so the reload reads OAuth back from
      // the cache this method just filled.
      cache.AddOrUpdateStruct(@"OAuth", OAuth);
      Reload(cache, this);
    }

    /// <summary>
    /// Reloads from the server context the dependency resolver gives.
    /// </summary>
    public void ReLoad() => Reload(ServerContext);

    /// <summary>
    /// Settings are always applied from the delta; the return value is true only when both the
    /// facade and the key/method updates succeed.
    /// </summary>
    public bool Reload(IApplicationCache currentCache, IApplicationCache deltaCache)
    {
      Reload(deltaCache, this);
      return UpdateSmosFacades(currentCache, deltaCache) && UpdateDefaultKeyAndMethod(deltaCache);
    }

    internal bool UpdateSmosFacades(IApplicationCache currentCache, IApplicationCache deltaCache)
    {
      bool handled = false;
      #region Facades
      DevLog.WarnIfNull(ServerContext, @"[Refresh] Failed to get server context from dependency resolver; successive refresh actions will likely fail.");
      try
      {
        // Missing delta or current caches count as empty lists and an empty dictionary, so the
        // merge below still runs.
        var updatedSmos = deltaCache?.Get("AddModSmartObjects", new List<Guid>()) ?? new List<Guid>();
        var deletedSmos = deltaCache?.Get("DeletedSmartObjects", new List<Guid>()) ?? new List<Guid>();
        var currentSmos = currentCache?.Get("SmartObjects", new Dictionary<Guid, ISmartObjectFacade>())
                          ?? new Dictionary<Guid, ISmartObjectFacade>();
        // Works on a copy so the current cache's dictionary is not changed in place.
        var refreshedSmosDictionary = new Dictionary<Guid, ISmartObjectFacade>(currentSmos);

        // Counts as changed only when both caches hold a parsable publish mode and the two differ;
        // if either is missing it is treated as unchanged.
        var publishedCriteriaChanged = GetPublishSmartObjects(deltaCache, out var deltaPublishSmartObjects)
                                       && GetPublishSmartObjects(currentCache, out var currentPublishSmartObjects)
                                       && deltaPublishSmartObjects != currentPublishSmartObjects;
        if (publishedCriteriaChanged)
        {
          // When the publish mode changed, the existing entries are discarded and the dictionary
          // holds only the delta's added or modified SmartObjects.
          refreshedSmosDictionary = ServerContext?.GetSmartObjects(updatedSmos) // implicit limiting by list;
                                                ?.ToDictionary<SmartObjectFacade, Guid, ISmartObjectFacade>(x => x.Guid, y => y) ??
                                    new Dictionary<Guid, ISmartObjectFacade>();
        }
        else if (updatedSmos.Any() || deletedSmos.Any())
        {
          // Get the added or modified SmartObjects from the server context (existing cached values may need to be updated).
          var undeletedSmosDictionary = ServerContext?.GetSmartObjects(updatedSmos)?.ToDictionary(x => x.Guid, y => y) ?? new Dictionary<Guid, SmartObjectFacade>();
          // Added or modified facades replace any cached entry with the same Guid.
          foreach (var goodSmoGuid in undeletedSmosDictionary.Keys)
            refreshedSmosDictionary[goodSmoGuid] = undeletedSmosDictionary[goodSmoGuid];
          if (deletedSmos.Any())
          {
            // Deletions run after updates, so a Guid in both lists ends up removed; deleted Guids
            // that are not cached are ignored.
            foreach (var badSmoGuid in deletedSmos)
              if (refreshedSmosDictionary.TryGetValue(badSmoGuid, out var existingSmoGuid))
                refreshedSmosDictionary.Remove(badSmoGuid);
          }
        }
        // The merged dictionary is stored in the delta cache, not in the current cache.
        deltaCache?.AddOrUpdate("SmartObjects", refreshedSmosDictionary);
        SmartObjects = refreshedSmosDictionary;
        // Set only when no exception occurred; on failure SmartObjects keeps its previous
        // dictionary.
        handled = true;
      }
      catch (Exception ex)
      {
        DevLog.Warn(ex, "Failed to update live cache SmartObjectFacades.");
      }
      #endregion
      return handled;
    }

    /// <summary>
    /// Returns true only when the "Settings" dictionary holds a parsable publish value; callers in
    /// this file use the out value only when it returns true.
    /// </summary>
    internal static bool GetPublishSmartObjects(IApplicationCache cache, out PublishSmartObjects publishSmartObjects)
    {
      var foundPublishCriteria = false;
      var settingsDictionary = cache?.Get(@"Settings", new Dictionary<string, string>());
      publishSmartObjects = PublishSmartObjects.All;
      if (settingsDictionary != null
          && settingsDictionary.TryGetValue(ConfigKeyApiPublishedSmartObjects, out var setting)
          && Enum.TryParse<PublishSmartObjects>(setting, out publishSmartObjects)
         )
        foundPublishCriteria = true;
      return foundPublishCriteria;
    }

    internal static bool TryGetSettingValue(IApplicationCache cache, string settingKey, out bool value)
    {
      bool found = false;
      var settingsDictionary = cache?.Get("Settings", new Dictionary<string, string>());
      value = false;
      bool isTrue = false;
      if (settingsDictionary != null)
      {
        string setting = null;
        if (settingsDictionary.TryGetValue(settingKey, out setting))
        {
          // A present but unparsable value such as "maybe" still returns true as found, with the
          // value set to false.
          value = bool.TryParse(setting, out isTrue) && isTrue;
          found = true;
        }
      }
      return found;
    }

    /// <summary>
    /// Walks the published SmartObject records, building the PrimaryKeys and ConfiguredSmartObjectListMethods properties.
    /// </summary>
    public bool UpdateDefaultKeyAndMethod(IApplicationCache cache)
    {
      bool handled = false;
      DevLog.WarnIfNull(ServerContext, @"[Refresh] Failed to get server context from dependency resolver; successive refresh actions will likely fail.");
      try
      {
        // Both dictionaries are cleared before the rebuild, so an exception in the loop leaves
        // them empty or partly filled.
        ConfiguredSmartObjectListMethods?.Clear();
        PrimaryKeys?.Clear();
        // With no server context there are no records, and the method succeeds with both
        // dictionaries empty.
        var publishSmartObjectsProperties =
                ServerContext?.GetSmartObjectListProperties(_publishedObjectsSmartObjectName, "GetList") ??
                new List<IDictionary<string, string>>();
        foreach (var publishSmartObjectsProperty in publishSmartObjectsProperties)
        {
          if (publishSmartObjectsProperty == null)
          {
            DevLog.Warn(@"{0}.{1} returned null properties; moving to next record.", _publishedObjectsSmartObjectName, "GetList");
            continue;
          }

          // Records without a parsable Guid are skipped; the log shows a null value when the field
          // is absent.
          if (!publishSmartObjectsProperty.TryGetValue(SmartObjectGuidField, out var sGuid) || !Guid.TryParse(sGuid, out var guid))
          {
            DevLog.Warn(@"SmartObjectGuid '{0}' not found; moving to next record.", sGuid);
            continue;
          }

          // A list method is recorded only when the record does not mark the default list as in
          // use (flag absent-parse or false) and names a method; a repeated Guid keeps the last
          // method.
          if (publishSmartObjectsProperty.TryGetValue(SmartObjectDefaultMethodField, out var listMethodIsDefaultList) &&
              publishSmartObjectsProperty.TryGetValue(SmartObjectMethodField, out var listMethod) &&
              !(bool.TryParse(listMethodIsDefaultList, out bool isDefaultList) && isDefaultList) &&
              !string.IsNullOrWhiteSpace(listMethod)
             )
          {
            ConfiguredSmartObjectListMethods[guid] = listMethod;
          }

          // A primary key override is recorded only when the first-field flag is present and not
          // true (an unparsable flag counts as not true) and a non-blank key is named, e.g.
          // "False" with "Id" stores "Id"; a repeated Guid keeps the last key.
          if (publishSmartObjectsProperty.TryGetValue(SmartObjectFirstFieldKey, out var firstKeyIsPrimary) &&
              publishSmartObjectsProperty.TryGetValue(SmartObjectPrimaryKey, out var key) &&
              !(bool.TryParse(firstKeyIsPrimary, out bool isPrimary) && isPrimary) && !string.IsNullOrWhiteSpace(key)
             )
          {
            PrimaryKeys[guid] = key;
          }
        }
        // Reports success even when records were skipped; only an exception gives false.
        handled = true;
      }
      catch (Exception ex)
      {
        DevLog.Warn(ex, "Failed to update live cache UpdateDefaultKeyAndMethod.");
      }
      return handled;
    }

  }
  #endregion
}
