/*
 * Reads and writes SharePoint integration data: servers, sites, lists and libraries, fields, event
 * receivers, webhook subscriptions, list settings, form URLs, workflow settings and workflow event
 * settings. Most lookups first check the CacheManagement caches, several of which also remember
 * misses. On a miss they run a SmartObject method through ExecuteRead or ExecuteList, assemble
 * model objects from the returned properties, and store them back under upper-cased server, site
 * and list keys. Server discovery reads the service instance configuration. Root web URLs and
 * integrated site settings come straight from the host server database through a Dac. Every
 * SmartObject call opens its own connection with the session connection string and impersonates
 * the session owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using SourceCode.ComponentModel;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Runtime.Services.SharePoint.Cache;
using SourceCode.Runtime.Services.SharePoint.Interfaces;
using SourceCode.Runtime.Services.SharePoint.Objects;
using SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.Text.RegularExpressions;
using Wildcard = SourceCode.Text.RegularExpressions.Wildcard;
using Filter = SourceCode.SmartObjects.Client.Filters.Filter;

namespace SourceCode.Runtime.Services.SharePoint.Data
{
    /// <summary>
    /// Exported as ISPDataService with a NonShared creation policy, so each importer gets its own
    /// instance. Each instance has its own session connection string and its own record of which
    /// lists have had their fields fetched. All caching beyond that goes through the imported
    /// CacheManagement.
    /// </summary>
    [Export(typeof(ISPDataService))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DataService : ISPDataService, ISPCSOMDataService, ISPDBDataService, IDisposable
    {
        #region Variable Decalaration

        /// <summary>
        /// Holds every cached server, site, list, library, field, setting, form URL and SmartObject
        /// definition. Its indexers are read as returning null on a miss, and the caches whose
        /// names contain Null record earlier misses so they are not queried again.
        /// </summary>
        [Import(typeof(CacheManagement))]
        internal CacheManagement _cacheManagement;
        /// <summary>
        /// Supplies the current session cookie and the session owner. These give the session
        /// connection string and the identity that each SmartObject connection impersonates.
        /// </summary>
        [Import(typeof(IServerMarshaling))]
        internal IServerMarshaling _serverMarshaling;
        /// <summary>
        /// Backs every Dac created by CreateDac. The parameterless and internal constructors fall
        /// back to the default SQL provider.
        /// </summary>
        private IDataAccessProvider _provider;
        /// <summary>
        /// Set only by OnInitialize. Every error path in this class writes through it, including
        /// the SmartObject helpers and the catch-all in ClearCache(ITypedItem).
        /// </summary>
        internal ILogger _logger;
        /// <summary>
        /// Either given by the internal constructor or filled on the first read of
        /// SessionConnectionString. It is then reused for every SmartObject connection this
        /// instance opens.
        /// </summary>
        private string _sessionConnectionString;
        private readonly Dictionary<string, ISPWorkflowEventSetting> _wfEventSettingCache = new Dictionary<string, ISPWorkflowEventSetting>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ISPWorkflowEventSetting> _wfEventSettingFindAllCache = new Dictionary<string, ISPWorkflowEventSetting>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Ids of lists whose fields this instance has already requested. A list that is absent
        /// here is sent with RebuildListFieldCache set to True, so only the first field query per
        /// list asks for a rebuild. Both ClearCache overloads empty it, which makes the next field
        /// query rebuild again.
        /// </summary>
        private List<Guid> _SPBrokerFieldListCacheList = new List<Guid>();

        #endregion

        #region Constructors
        /// <summary>
        /// Uses the default SQL data access provider for direct database reads through CreateDac.
        /// </summary>
        public DataService()
        {
            _provider = SqlDataAccessProvider.Default;
        }
        /// <summary>
        /// Lets a caller supply the data access provider. A null value is rejected at once rather
        /// than surfacing later inside CreateDac.
        /// </summary>
        public DataService(IDataAccessProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            _provider = provider;
        }
        /// <summary>
        /// Presets the session connection string, so SessionConnectionString never has to ask the
        /// security manager.
        /// </summary>
        internal DataService(string serverUrl, string sessionConnectionString)
        {
            _provider = SqlDataAccessProvider.Default;
            _sessionConnectionString = sessionConnectionString;
        }
        #endregion

        #region On Initialize
        /// <summary>
        /// Stores the logger that every error-logging path in this class uses.
        /// </summary>
        public void OnInitialize(ILogger logger)
        {
            _logger = logger;
        }
        #endregion

        #region Connection Strings
        public string SessionConnectionString
        {
            get
            {
                // The first read asks the security manager for the connection string of the
                // current session cookie. Later reads return the stored value, so the instance
                // keeps using the session it saw first.
                if (string.IsNullOrEmpty(_sessionConnectionString))
                {
                    _sessionConnectionString = _serverMarshaling.GetSecurityManagerContext().GetSessionConnectionString(_serverMarshaling.GetSessionManagerContext().CurrentSessionCookie);
                }
                return _sessionConnectionString;
            }
        }

        public string HostServerConnectionString
        {
            get
            {

                // Reads the HostServer entry from the application configuration. If that entry is
                // absent, the indexer yields null and this getter throws.
                return ConfigurationManager.ConnectionStrings["HostServer"].ToString();
            }
        }

        #endregion

        #region GetSharePoint Server
        /// <summary>
        /// Returns the first server whose host matches serverURL, or null when none does. Matching
        /// and caching happen in GetSPServers.
        /// </summary>
        public ISPServer GetSPServer(string serverURL)
        {
            return GetSPServers(serverURL).FirstOrDefault();
        }

        /// <summary>
        /// Finds servers by matching serverURL, which may contain wildcards, against the host of
        /// each SharePoint service instance's Site Url. A remembered miss returns an empty list. An
        /// exact host hit in ServerCache returns that single server without reading the instances
        /// again.
        /// </summary>
        public IEnumerable<ISPServer> GetSPServers(string serverURL)
        {
            // The miss cache is checked first, so repeated lookups for an unknown server do not
            // reopen the service management connection.
            if (_cacheManagement.ServerNullCache[serverURL] != null)
            {
                return new List<ISPServer>();
            }
            // The cache is keyed by literal host, so a wildcard pattern normally misses here and
            // goes on to the full scan of service instances.
            if (_cacheManagement.ServerCache[serverURL] != null)
            {
                return new List<ISPServer>() { _cacheManagement.ServerCache[serverURL] };
            }
            List<ISPServer> SPServers = new List<ISPServer>();
            // Service instances are read with the HostServer configuration connection string, not
            // with the session connection string used for SmartObject calls.
            using (SharePointService sharePointService = new SharePointService(SharePointService.SharePointServiceTypeId, this.HostServerConnectionString))
            {
                var items = sharePointService.GetServiceInstancesCompact();
                foreach (ServiceInstanceInfo itm in items)
                {
                    // Instances without a Site Url setting are skipped. A non-empty value must be
                    // an absolute URI, or the Uri constructor throws.
                    string tmpSiteUrl = itm.ServiceConfig.ConfigSettings["Site Url"].Value;
                    if (!(string.IsNullOrEmpty(tmpSiteUrl)))
                    {
                        Uri url = new Uri(tmpSiteUrl);
                        string tmpSite = Helper.GetSiteHost(tmpSiteUrl);
                        // Matching ignores case and culture. For example, a pattern made of a host
                        // prefix followed by * matches every instance whose site host starts with
                        // that prefix.
                        if (Wildcard.Create(serverURL, WildcardOptions.IgnoreCase | WildcardOptions.CultureInvariant).IsMatch(tmpSite))
                        {
                            // Each match gets a new random Id, so the same server found again
                            // after a cache clear has a different Id.
                            ISPServer spServer = new SPServer() { Id = Guid.NewGuid(), URL = tmpSite };
                            _cacheManagement.ServerCache.Add(spServer.URL, spServer);
                            // Stores the instance's site URL as well. The integrated settings
                            // lookup later keeps only site settings that lie under one of these
                            // instance URLs, so this scan must have run before that lookup can
                            // cache anything.
                            _cacheManagement.ServiceInstanceSiteCache.Add(url.OriginalString, new Uri(tmpSiteUrl));
                            SPServers.Add(spServer);
                        }
                    }
                }
            }
            if (!(SPServers.Any()))
            {
                // An empty result is remembered under the requested text. The next call with the
                // same text returns empty at once, until ClearCache drops the server caches for a
                // server or site item.
                _cacheManagement.ServerNullCache.Add(serverURL, serverURL);
            }
            return SPServers;
        }
        #endregion

        #region GetSharePoint Site

        public ISPSite GetSharePointSite(string siteURL, string serverURL)
        {
            // When no service instance matches the server, the method returns null without
            // touching any site lookup.
            ISPServer spServer = GetSPServer(serverURL);
            if (spServer != null)
            {
                return GetSharePointSite(siteURL, spServer);
            }
            return null;
        }

        public ISPSite GetSharePointSite(string siteURL, ISPServer server)
        {
            // The server and site key is unescaped (%20 becomes a space) before the root web URL
            // is looked up in the database. A site without a configured root web yields null.
            string tempSiteKey = Uri.UnescapeDataString(Helper.GenerateServerSiteKey(server.URL, siteURL));
            string rootWebUrl = GetRootWebURL(tempSiteKey);
            if (!(string.IsNullOrEmpty(rootWebUrl)))
            {
                return GetSharePointSiteInternal(siteURL, server, rootWebUrl);
            }
            return null;
        }

        /// <summary>
        /// For callers that already know the root web URL, this skips the database lookup. An empty
        /// rootWebUrl still yields null.
        /// </summary>
        public ISPSite GetSharePointSite(string siteURL, ISPServer server, string rootWebUrl)
        {
            if (!(string.IsNullOrEmpty(rootWebUrl)))
            {
                return GetSharePointSiteInternal(siteURL, server, rootWebUrl);
            }
            return null;
        }

        /// <summary>
        /// A URL pair that Helper.UrlValidForGetItem accepts takes the single-site path and returns
        /// at most one site. Any other pair is treated as a wildcard server pattern and expanded
        /// over every matching server's integrated site settings.
        /// </summary>
        public IEnumerable<ISPSite> GetSharePointSites(string siteURL, string serverURL)
        {
            HashSet<ISPSite> siteListInternal = new HashSet<ISPSite>();

            string unescapedSiteUrl;
            if (Helper.UrlValidForGetItem(serverURL, siteURL, out unescapedSiteUrl))
            {
                var sPServer = GetSPServer(serverURL);
                if (sPServer == null)
                {
                    return new HashSet<ISPSite>();
                }
                ISPSite sharePointSite = GetSharePointSite(siteURL, sPServer);
                if (sharePointSite == null)
                {
                    return new HashSet<ISPSite>();
                }
                return new HashSet<ISPSite> { sharePointSite };
            }

            //This is for server url with wildcard
            var serversList = GetSPServers(serverURL);
            // For each matching server, every integrated setting whose root site host equals that
            // server's URL becomes a site through the cached Management_Site lookup. Sites that
            // come back null are dropped.
            foreach (ISPServer server in serversList)
            {
                var siteSettings = GetK2IntegratedSiteSettings(server.URL);
                foreach (var setting in siteSettings)
                {
                    // The settings lookup can return entries for every cached server, so this host
                    // comparison keeps only the sites that belong to the current server.
                    if (server.URL.Equals(Helper.GetSiteHost(setting.Value.RootSiteURL)))
                    {
                        var site = GetSharePointSiteInternal(setting.Value.SiteRelativeUrl, server, setting.Value.RootSiteURL);
                        if (site != null)
                        {
                            siteListInternal.Add(site);
                        }
                    }
                }
            }
            return siteListInternal;
        }

        /// <summary>
        /// Reads one site through the Management_Site SmartObject of its root web and caches it
        /// under the server and site key. A SmartObjectNotFoundException is logged if the helper
        /// produces a message and rethrown otherwise. Any other SmartObjectException is logged when
        /// it has a message and then swallowed. Every path except success and that rethrow returns
        /// null.
        /// </summary>
        private ISPSite GetSharePointSiteInternal(string siteURL, ISPServer server, string rootSiteURL)
        {
            string key = Helper.GenerateServerSiteKey(server.URL, siteURL);
            if (_cacheManagement.SiteCache[key] != null)
            {
                return _cacheManagement.SiteCache[key];
            }
            // The SmartObject name is derived from the root site URL, so each root web has its own
            // Management_Site object.
            string fullyQualifiedName = Helper.GenerateSmartObjectSystemName(rootSiteURL, "Management_Site");
            Dictionary<string, string> inputProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "K2_Int_SubSiteRelativeUrl", siteURL }
            };
            SmartObject so = null;
            try
            {
                so = ExecuteRead(fullyQualifiedName, "GetSite", inputProperties);
                if (so != null)
                {
                    string serverURL = Helper.GetSiteHost(so.Properties["Url"].Value);
                    // With no server passed in, the server is resolved again from the host of the
                    // returned Url property.
                    ISPSite site = AssembleSite((server != null ? server : GetSPServer(serverURL)), so.Properties);
                    // AssembleSite does not set RootWebURL, so it is set here. Later list, field
                    // and event calls read it to name their SmartObjects.
                    site.RootWebURL = rootSiteURL;
                    _cacheManagement.SiteCache.Add(key, site);
                    return site;
                }
            }
            catch (SmartObjectNotFoundException ex)
            {
                string errorMessage = Helper.HandleSmartObjectNotFoundException(ex);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    _logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", errorMessage);
                }
                else
                {
                    throw;
                }
            }
            catch (SmartObjectException ex)
            {
                string errorMessage = Helper.HandleSmartObjectException(ex);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    _logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", errorMessage);
                }
            }
            return null;
        }

        private static ISPSite AssembleSite(ISPServer server, SmartPropertyCollection smartPropertyCollection)
        {
            // Maps the site properties onto an SPSite. Id must be a valid Guid string or the Guid
            // constructor throws, and URLType is always SiteRelativeURL.
            return new SPSite()
            {
                Id = new Guid(smartPropertyCollection["Id"].Value),
                RelativePath = smartPropertyCollection["K2_Int_SubSiteRelativeUrl"].Value,
                Title = smartPropertyCollection["Title"].Value,
                URL = smartPropertyCollection["Url"].Value,
                URLType = "SiteRelativeURL",
                Server = server
            };
        }
        #endregion

        #region  GetSharePoint CALRELIO Integrated Site Settings
        /// <summary>
        /// Returns integrated site settings keyed by site URL. If any cached key starts with
        /// serverUrl, the cache is filtered to entries on the same host and returned. Otherwise the
        /// settings procedure is read in full, activated rows that have a site relative URL are
        /// normalized, and those under a known service instance are added to the cache. The whole
        /// cache is then returned.
        /// </summary>
        public Dictionary<string, INormalizedGeneralSettings> GetK2IntegratedSiteSettings(string serverUrl)
        {
            // serverUrl must be an absolute URI. A relative or empty value makes this constructor
            // throw before any cache is read.
            var serverUri = new Uri(serverUrl);
            var serverWc = Wildcard.Create(string.Format(CultureInfo.InvariantCulture, "{0}{1}", serverUrl, "*"), WildcardOptions.IgnoreCase | WildcardOptions.CultureInvariant | WildcardOptions.Compiled);
            // A single cached key under this server counts as a hit. The cache is then used for
            // the whole host and the database is not read again until
            // NormalizedGeneralSettingsCache is cleared.
            if (_cacheManagement.NormalizedGeneralSettingsCache.Any(g => serverWc.IsMatch(g.Key)))
            {
                return _cacheManagement.NormalizedGeneralSettingsCache
                    .Where(x => (new Uri(x.Key).Host.Equals(serverUri.Host, StringComparison.OrdinalIgnoreCase)))
                    .ToDictionary(x => x.Key, x => x.Value, StringComparer.OrdinalIgnoreCase);
            }
            // Settings are keyed by the row Guid in column 0, so each settings row is normalized
            // at most once.
            Dictionary<string, INormalizedGeneralSettings> normalizedGeneralSettings = new Dictionary<string, INormalizedGeneralSettings>(StringComparer.OrdinalIgnoreCase);
            // Maps each raw site key from column 1 to the first non-empty root site URL seen for
            // it.
            Dictionary<string, string> rootSiteUrls = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Raw site keys seen with the state Activated. Only these keys can produce a setting.
            List<string> ids = new List<string>();
            Dictionary<string, string> whereValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "SiteUrl",string.Format(CultureInfo.InvariantCulture, "{0}{1}", serverUrl, "%") }
            };
            var siteURLFilter = SmartObjectClientFilterHelper.GetLogicalFilter("Type", "SiteRelativeUrl");
            var rootSiteURLFilter = SmartObjectClientFilterHelper.GetLogicalFilter("Type", "RootSiteUrl");
            var combinedType = SmartObjectClientFilterHelper.CombineFilters(siteURLFilter, rootSiteURLFilter, new Or());
            var activationState = SmartObjectClientFilterHelper.GetLogicalFilter("Type", "ActivationState");
            var combinedTypeAndState = SmartObjectClientFilterHelper.CombineFilters(combinedType, activationState, new Or());
            using (var dac = CreateDac())
            {
                // The procedure takes no parameters, so every server's settings are read and
                // filtered here. Column order is fixed: 0 row Guid, 1 site key, 2 activation
                // state, 3 to 10 the URL and form field values assigned below.
                using (IDataReader dataReader = dac.ExecuteReader(CommandType.StoredProcedure, "[Integration].[ProcessGetSharePointNormalizedGeneralSetting]"))
                {
                    while (dataReader.Read())
                    {
                        if (!string.IsNullOrEmpty(dataReader.GetString(2)))
                        {
                            // Only the exact, case-sensitive text Activated marks a site key as
                            // active.
                            if (dataReader.GetString(2).Equals("Activated"))
                            {
                                ids.Add(dataReader.GetString(1));
                            }
                        }
                        if (!string.IsNullOrEmpty(dataReader.GetString(8)))
                        {
                            // A row is kept only if its site key was already marked Activated by
                            // this row or an earlier one. The activation row for a site must
                            // therefore come no later than the row carrying its relative URL.
                            if (!normalizedGeneralSettings.ContainsKey(dataReader.GetGuid(0).ToString()) && ids.Contains(dataReader.GetString(1)))
                            {
                                INormalizedGeneralSettings setting = new NormalizedGeneralSettings();
                                // URL columns are URL-decoded, but Key keeps the raw column 1
                                // value because rootSiteUrls is keyed by that raw value.
                                setting.SiteURL = HttpUtility.UrlDecode(dataReader.GetString(1));
                                setting.Key = dataReader.GetString(1);
                                setting.ActivationState = dataReader.GetString(2);
                                setting.AppCatSiteUrl = HttpUtility.UrlDecode(dataReader.GetString(3));
                                setting.AppSiteUrl = HttpUtility.UrlDecode(dataReader.GetString(4));
                                setting.RootSiteURL = HttpUtility.UrlDecode(dataReader.GetString(5));
                                setting.SiteAppConnection = HttpUtility.UrlDecode(dataReader.GetString(6));
                                setting.SiteCategoryPath = dataReader.GetString(7);
                                setting.SiteRelativeUrl = HttpUtility.UrlDecode(dataReader.GetString(8));
                                setting.SmartFormsDesignerFieldName = dataReader.GetString(9);
                                setting.SmartFormsRuntimeFieldName = dataReader.GetString(10);
                                normalizedGeneralSettings.Add(dataReader.GetGuid(0).ToString(), setting);
                            }
                        }
                        // Root site URLs are collected from every row regardless of activation,
                        // and the first non-empty value per site key wins.
                        if (!rootSiteUrls.ContainsKey(dataReader.GetString(1)) && !string.IsNullOrEmpty(dataReader.GetString(5)))
                        {
                            rootSiteUrls.Add(dataReader.GetString(1), dataReader.GetString(5));
                        }
                    }
                }
            }
            foreach (var siteRelativeItem in normalizedGeneralSettings)
            {
                // A setting is cached only when its site URL lies under a known service instance
                // URL. With trailing slashes trimmed, an instance ending in /sites/a becomes the
                // pattern /sites/a*, which also matches /sites/ab. If GetSPServers has not filled
                // ServiceInstanceSiteCache, nothing is cached here.
                if (_cacheManagement.ServiceInstanceSiteCache.Any(serviceInstanceItem => Wildcard.Create(string.Format(CultureInfo.InvariantCulture, "{0}{1}", serviceInstanceItem.Key.TrimEnd('/'), "*"), WildcardOptions.IgnoreCase | WildcardOptions.CultureInvariant | WildcardOptions.Compiled).IsMatch(siteRelativeItem.Value.SiteURL.TrimEnd('/'))))
                {
                    var siteUrl = siteRelativeItem.Value.SiteURL;
                    // For a root site, whose relative URL is /, the slash is appended to the cache
                    // key. Root site keys therefore end in / while sub-site keys keep the decoded
                    // form.
                    if (siteRelativeItem.Value.SiteRelativeUrl.Equals("/"))
                    {
                        siteUrl = string.Format(CultureInfo.InvariantCulture, "{0}{1}", siteUrl, siteRelativeItem.Value.SiteRelativeUrl);
                    }
                    // The indexer throws if no row supplied a root site URL for this raw site key.
                    siteRelativeItem.Value.RootSiteURL = rootSiteUrls[siteRelativeItem.Value.Key];
                    _cacheManagement.NormalizedGeneralSettingsCache.Add(siteUrl, siteRelativeItem.Value);
                }
            }
            // Returns the whole cache, not only this server's entries. GetSharePointSites filters
            // by host itself.
            return _cacheManagement.NormalizedGeneralSettingsCache.ToDictionary(x => x.Key, x => x.Value, StringComparer.OrdinalIgnoreCase);
        }
        #endregion

        #region GetSharePoint SharePoint List


        /// <summary>
        /// A title that parses as a Guid is treated as a list id. Any other title is treated as a
        /// display title. Both paths go through the caches in GetListInternal.
        /// </summary>
        public ISPList GetSharePointList(string title, string siteURL, string serverURL)
        {
            Guid listIdGuid;
            if (Guid.TryParse(title, out listIdGuid))
            {
                return GetListById(listIdGuid, serverURL, siteURL);
            }
            return GetListByTitle(title, serverURL, siteURL);
        }

        public IEnumerable<ISPList> GetSharePointLists(string title, string siteURL, string serverURL)
        {
            // A null type makes GetSharePointListsInternal search lists first and document
            // libraries only when needed.
            return GetSharePointLists(title, null, siteURL, serverURL);
        }

        public IEnumerable<ISPList> GetSharePointLists(string title, string type, string siteURL, string serverURL)
        {
            // A * in the title, site or server switches to enumeration. Every matching site is
            // expanded and its lists and libraries are fetched with a client-side Title filter.
            // Without wildcards the result holds at most one list.
            if (title.Contains("*") || siteURL.Contains("*") || serverURL.Contains("*"))
            {
                List<ISPList> SPList = new List<ISPList>();
                var siteList = GetSharePointSites(siteURL, serverURL);
                foreach (ISPSite site in siteList)
                {
                    SPList.AddRange(GetSharePointListsInternal(title, type, site, true));
                }
                return SPList;
            }
            else
            {
                var list = GetSharePointList(title, siteURL, serverURL);
                if (list != null)
                {
                    return new List<ISPList>() { list };
                }
                return new List<ISPList>();
            }
        }

        /// <summary>
        /// Looks up one list or library in this order: miss cache, list cache, library cache, then
        /// the Management_List GetListForPAndD call on the site's root web. A found item is cached
        /// under both its id key and its title key, in the list or library cache according to its
        /// kind. A miss is recorded in ListNullCache.
        /// </summary>
        private ISPList GetListInternal(Dictionary<string, string> inputProperties, string siteUrl, string key)
        {
            if (_cacheManagement.ListNullCache[key] != null)
            {
                return null;
            }
            if (_cacheManagement.ListCache[key] != null)
            {
                return _cacheManagement.ListCache[key];
            }
            if (_cacheManagement.DocumentLibCache[key] != null)
            {
                ISPList SPList = _cacheManagement.DocumentLibCache[key];
                // A library found in the cache still goes through EnsureDocmentSetContentTypeInfo.
                // That method calls SharePoint only while the library's ContentTypeId is empty and
                // content types are enabled.
                var rootWeb = GetRootWebURL(siteUrl);
                if (!string.IsNullOrEmpty(rootWeb))
                {
                    string fullyQualifiedName = Helper.GenerateSmartObjectSystemName(rootWeb, "Management_Library");
                    SPList = EnsureDocmentSetContentTypeInfo(SPList, inputProperties["K2_Int_SubSiteRelativeUrl"], fullyQualifiedName);
                }
                return SPList;
            }
            // A site without a root web URL cannot name the Management_List SmartObject. In that
            // case null is returned and no miss is recorded.
            var rootWebUrl = GetRootWebURL(siteUrl);
            if (!string.IsNullOrEmpty(rootWebUrl))
            {
                string fullyQualifiedName = Helper.GenerateSmartObjectSystemName(rootWebUrl, "Management_List");
                string methodName = "GetListForPAndD";
                // IgnoreMissingList is added to the caller's dictionary itself, so the dictionary
                // passed in is changed by this call.
                inputProperties.Add("IgnoreMissingList", "true");
                SmartObject so = ExecuteRead(fullyQualifiedName, methodName, inputProperties);
                // A result counts as found only when it has properties and a non-null Id. Anything
                // else goes to the miss-recording branch.
                if (so != null && so.Properties != null && so.Properties.Count > 0 && so.Properties["Id"].Value != null)
                {
                    // Server and site are built from siteUrl instead of being looked up, so no
                    // service instance scan or Management_Site call is needed. Only host, root
                    // web, relative path and URL are set.
                    var server = new SPServer();
                    server.URL = Helper.GetSiteHost(siteUrl);

                    var site = new SPSite();
                    site.Server = server;
                    site.RootWebURL = rootWebUrl;
                    site.RelativePath = Helper.GetSiteRelativeURL(siteUrl);
                    site.URL = siteUrl;
                    ISPList newSPList = AssembleList(site, so.Properties);
                    if (newSPList != null)
                    {
                        // Two keys are built, one from the list Id and one from its Title, so a
                        // later lookup by either form hits the cache.
                        string availableDocLibKey = Helper.GenerateServerSiteListKey(newSPList.Site.Server.URL, newSPList.Site.RelativeURL, newSPList.Id.ToString(), false).ToUpperInvariant();
                        string availableDocLibTitleKey = Helper.GenerateServerSiteListKey(newSPList.Site.Server.URL, newSPList.Site.RelativeURL, newSPList.Title, false).ToUpperInvariant();
                        // Libraries get their Document Set content type filled before caching, so
                        // later cache hits already carry it.
                        if (newSPList.IsDocumentLibrary)
                        {
                            newSPList = EnsureDocmentSetContentTypeInfo(newSPList, site.RelativeURL, Helper.GenerateSmartObjectSystemName(rootWebUrl, "Management_Library"));
                            if (_cacheManagement.DocumentLibCache[availableDocLibKey] == null)
                                _cacheManagement.DocumentLibCache.Add(availableDocLibKey, newSPList);
                            if (_cacheManagement.DocumentLibCache[availableDocLibTitleKey] == null)
                                _cacheManagement.DocumentLibCache.Add(availableDocLibTitleKey, newSPList);
                        }
                        else
                        {
                            if (_cacheManagement.ListCache[availableDocLibKey] == null)
                                _cacheManagement.ListCache.Add(availableDocLibKey, newSPList);
                            if (_cacheManagement.ListCache[availableDocLibTitleKey] == null)
                                _cacheManagement.ListCache.Add(availableDocLibTitleKey, newSPList);
                        }
                        return newSPList;
                    }
                }
                else
                {
                    // A key equal to notFound is not stored, so a key that could not be built does
                    // not enter the miss cache.
                    if (_cacheManagement.ListNullCache[key] == null && !key.Equals("notFound", StringComparison.OrdinalIgnoreCase))
                    {
                        _cacheManagement.ListNullCache.Add(key, string.Empty);
                    }
                }
            }
            return null;
        }

        public ISPList GetListById(Guid listId, string serverUrl, string relativeSiteUrl)
        {
            // Joins the server and the relative site into a full site URL before the id lookup.
            string siteUrl = Helper.GenerateServerSiteKey(serverUrl, relativeSiteUrl);
            return GetListById(listId, siteUrl);
        }

        /// <summary>
        /// The SmartObject input takes the site's relative URL without a trailing slash. The cache
        /// key is built from host, relative URL and the Guid in its default hyphenated form, all
        /// upper-cased.
        /// </summary>
        public ISPList GetListById(Guid listId, string siteUrl)
        {
            Dictionary<string, string> inputProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "K2_Int_SubSiteRelativeUrl", Helper.GetSiteRelativeURL(siteUrl).TrimEnd('/') },
                { "SpecifiedPropertiesByIdOrTitle", "Id" },
                { "SpecifiedPropertiesByIdOrTitleValue", listId.ToString() }
            };
            string key = Helper.GenerateServerSiteListKey(Helper.GetSiteHost(siteUrl), Helper.GetSiteRelativeURL(siteUrl), listId.ToString(), false).ToUpperInvariant();
            return GetListInternal(inputProperties, siteUrl, key);
        }

        /// <summary>
        /// Works like the id form but selects by title. The key is upper-cased, so titles differing
        /// only in case share one cache entry.
        /// </summary>
        public ISPList GetListByTitle(string title, string siteUrl)
        {
            Dictionary<string, string> inputProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "K2_Int_SubSiteRelativeUrl", Helper.GetSiteRelativeURL(siteUrl).TrimEnd('/') },
                { "SpecifiedPropertiesByIdOrTitle", "Title" },
                { "SpecifiedPropertiesByIdOrTitleValue", title }
            };
            string key = Helper.GenerateServerSiteListKey(Helper.GetSiteHost(siteUrl), Helper.GetSiteRelativeURL(siteUrl), title, false).ToUpperInvariant();
            return GetListInternal(inputProperties, siteUrl, key);
        }

        public ISPList GetListByTitle(string title, string serverUrl, string relativeSiteUrl)
        {
            string siteUrl = Helper.GenerateServerSiteKey(serverUrl, relativeSiteUrl);
            return GetListByTitle(title, siteUrl);
        }

        private ISPList GetSharePointListInternal(string title, ISPSite iSPSite)
        {
            // Returns the first list or library matching the title on the site, without
            // client-side filtering.
            return (GetSharePointListsInternal(title, null, iSPSite, false)
                                        .FirstOrDefault());
        }

        /// <summary>
        /// Collects lists, libraries or both according to type: List, DocLib, or any other value
        /// including null. In the default case, a non-wildcard title that matched a list returns at
        /// once. For example, a title matching no list falls through, and only then are document
        /// libraries queried.
        /// </summary>
        private IEnumerable<ISPList> GetSharePointListsInternal(string title, string type, ISPSite iSPSite, bool applyClientFilter)
        {
            List<ISPList> spList = new List<ISPList>();
            IEnumerable<ISPList> spListItems = null;
            IEnumerable<ISPList> spDocList = null;
            switch (type)
            {
                case "List":
                    spListItems = GetSharePointListsIntenalFromSharePoint(title, iSPSite, applyClientFilter);
                    if (spListItems != null)
                    {
                        spList.AddRange(spListItems);
                    }
                    break;
                case "DocLib":
                    spDocList = GetSharePointDocumentLibrariesIntenalFromSharePoint(title, iSPSite, applyClientFilter);
                    if (spDocList != null)
                    {
                        spList.AddRange(spDocList);
                    }
                    break;
                default:
                    spListItems = GetSharePointListsIntenalFromSharePoint(title, iSPSite, applyClientFilter);
                    if (spListItems != null)
                    {
                        spList.AddRange(spListItems);
                    }
                    // A wildcard title always continues to the libraries, so a pattern returns
                    // lists and libraries together.
                    if (!title.Contains("*") && spList.Any())
                    {
                        return spList;
                    }
                    spDocList = GetSharePointDocumentLibrariesIntenalFromSharePoint(title, iSPSite, applyClientFilter);
                    if (spDocList != null)
                    {
                        spList.AddRange(spDocList);
                    }
                    break;
            }
            spList.OrderBy(x => x.Title);
            return spList;
        }

        private IEnumerable<ISPList> GetSharePointListsIntenalFromSharePoint(string title, ISPSite iSPSite, bool applyClientFilter)
        {
            // Uses the site's root web Management_List SmartObject with GetListsForPAndD. The
            // shared worker handles caching and filtering.
            string fullyQualifiedName = Helper.GenerateSmartObjectSystemName(iSPSite.RootWebURL, "Management_List");
            string methodName = "GetListsForPAndD";
            return GetSharePointDocumentOrListIntenalFromSharePoint(title, iSPSite, applyClientFilter, fullyQualifiedName, methodName);
        }

        private IEnumerable<ISPList> GetSharePointDocumentLibrariesIntenalFromSharePoint(string title, ISPSite iSPSite, bool applyClientFilter)
        {
            // Uses the site's root web Management_Library SmartObject with GetLibrariesForPAndD,
            // and is cached in the library caches.
            string fullyQualifiedName = Helper.GenerateSmartObjectSystemName(iSPSite.RootWebURL, "Management_Library");
            string methodName = "GetLibrariesForPAndD";
            return GetSharePointDocumentOrListIntenalFromSharePoint(title, iSPSite, applyClientFilter, fullyQualifiedName, methodName);
        }

        /// <summary>
        /// Fills ContentTypeId with the first Document Set content type of the library when it is
        /// empty and content types are enabled. ContentTypesEnabled must be text that bool.Parse
        /// accepts, or this throws. The same object is updated and returned, so a cached library
        /// picks up the value too.
        /// </summary>
        private ISPList EnsureDocmentSetContentTypeInfo(ISPList value, string relativeURL, string smartObjectName)
        {
            if (string.IsNullOrEmpty(value.ContentTypeId) && (bool.Parse(value.ContentTypesEnabled)))
            {
                Dictionary<string, string> propertyDictionaryGetContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "K2_Int_SubSiteRelativeUrl", relativeURL.TrimEnd('/') },
                        {"Id", value.Id.ToString()},
                        {"ContentTypeName", "Document Set"}
                    };

                SmartObjectList soDocSetList = ExecuteList(smartObjectName, "GetContentTypesByLibraryId", propertyDictionaryGetContentTypes, null);
                if (soDocSetList != null)
                {
                    foreach (SmartObject item in soDocSetList.SmartObjectsList)
                    {
                        // Only the first returned row is used, and the loop stops after it.
                        value.ContentTypeId = item.Properties["ContentTypeId"].Value.ToString();
                        break;
                    }
                }
            }
            return value;
        }


        /// <summary>
        /// Shared worker for list and library queries. It checks the kind's miss cache and main
        /// cache by the server, site and title key, and for the title * it also checks the find-all
        /// cache. Otherwise it runs the SmartObject list method and caches each result under its
        /// title key, plus its id key when the title was a Guid. A non-wildcard title with no
        /// result is recorded as missing.
        /// </summary>
        private IEnumerable<ISPList> GetSharePointDocumentOrListIntenalFromSharePoint(string title, ISPSite iSPSite, bool applyClientFilter, string smartObjectName, string smartObjectMethod)
        {
            string key = Helper.GenerateServerSiteListKey(iSPSite.Server.URL, iSPSite.RelativeURL, title, false).ToUpperInvariant();
            List<ISPList> listInternal;
            Dictionary<string, string> inputProperties;
            LogicalFilter clientFilter;
            bool docIdIsPresent;
            Guid docIdRef;
            ISPList spDocLib;
            // The method name decides which caches are used: the library caches for
            // GetLibrariesForPAndD and the list caches for anything else.
            if (smartObjectMethod.Equals("GetLibrariesForPAndD", StringComparison.OrdinalIgnoreCase))
            {
                if (_cacheManagement.DocumentLibNullCache[key] != null)
                {
                    // A remembered miss returns null, not an empty list.
                    // GetSharePointListsInternal checks for null before adding results.
                    return null;
                }
                if (_cacheManagement.DocumentLibCache[key] != null)
                {
                    spDocLib = _cacheManagement.DocumentLibCache[key];
                    // A cached library still gets its Document Set content type filled if it is
                    // missing.
                    spDocLib = EnsureDocmentSetContentTypeInfo(spDocLib, iSPSite.RelativeURL, smartObjectName);
                    return new List<ISPList>() { spDocLib };
                }
                // Only the literal title * reads the find-all cache. Other patterns, such as Doc*,
                // query SharePoint unless their exact key is cached.
                if (title.Equals("*"))
                {
                    var _cacheManagementLibs = QueryFindAllCache(iSPSite, _cacheManagement.DocumentLibFindAllCache.ToDictionary(x => x.Key, x => x.Value, StringComparer.OrdinalIgnoreCase));
                    // An empty find-all result goes on to a live query, so a site with no cached
                    // entries is queried again on every call.
                    if (_cacheManagementLibs.Any())
                    {
                        return _cacheManagementLibs;
                    }
                }
            }
            else
            {
                if (_cacheManagement.ListNullCache[key] != null)
                {
                    return null;
                }
                if (_cacheManagement.ListCache[key] != null)
                {
                    return new List<ISPList>() { _cacheManagement.ListCache[key] };
                }
                if (title.Equals("*"))
                {
                    var _cacheManagementLists = QueryFindAllCache(iSPSite, _cacheManagement.ListFindAllCache.ToDictionary(x => x.Key, x => x.Value, StringComparer.OrdinalIgnoreCase));
                    if (_cacheManagementLists.Any())
                    {
                        return _cacheManagementLists;
                    }
                }
            }
            listInternal = new List<ISPList>();
            inputProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"K2_Int_SubSiteRelativeUrl", iSPSite.RelativeURL.TrimEnd('/')}
            };
            clientFilter = null;
            docIdIsPresent = false;
            docIdRef = Guid.Empty;
            // There are three ways to select. A wildcard title with filtering enabled becomes a
            // client-side Title filter. A Guid title is sent as Id. Anything else, including a
            // wildcard title when filtering is off, is sent literally as Title.
            if (applyClientFilter && title.Contains("*"))
            {
                clientFilter = SmartObjectClientFilterHelper.GetLogicalFilter("Title", title);
            }
            else if (Guid.TryParse(title, out docIdRef))
            {
                inputProperties.Add("Id", docIdRef.ToString());
                docIdIsPresent = true;
            }
            else
            {
                inputProperties.Add("Title", title);
            }
            SmartObjectList listSO = ExecuteList(smartObjectName, smartObjectMethod, inputProperties, clientFilter);
            foreach (SmartObject smartObject in listSO.SmartObjectsList)
            {
                ISPList spList = AssembleList(iSPSite, smartObject.Properties);

                if (spList != null)
                {
                    // Results are cached under their real title, not the requested text. A Guid or
                    // wildcard query therefore also fills the title keys.
                    string availableListKey = Helper.GenerateServerSiteListKey(spList.Site.Server.URL, spList.Site.RelativeURL, spList.Title, false).ToUpperInvariant();
                    if (!availableListKey.Equals("notFound", StringComparison.OrdinalIgnoreCase))
                    {
                        if (smartObjectMethod.Equals("GetLibrariesForPAndD", StringComparison.OrdinalIgnoreCase))
                        {
                            if (docIdIsPresent)
                            {
                                // When the request was by Guid, the item is also cached under that
                                // id key, so the next lookup by the same id hits the cache.
                                string availableDocLibKey = Helper.GenerateServerSiteListKey(spList.Site.Server.URL, spList.Site.RelativeURL, docIdRef.ToString(), false).ToUpperInvariant();
                                if (_cacheManagement.DocumentLibCache[availableDocLibKey] == null)
                                {
                                    _cacheManagement.DocumentLibCache.Add(availableDocLibKey, spList);
                                    if (title.Equals("*"))
                                    {
                                        _cacheManagement.DocumentLibFindAllCache.Add(availableListKey, spList);
                                    }
                                }
                            }
                            if (_cacheManagement.DocumentLibCache[availableListKey] == null)
                            {
                                _cacheManagement.DocumentLibCache.Add(availableListKey, spList);
                                if (title.Equals("*"))
                                {
                                    _cacheManagement.DocumentLibFindAllCache.Add(availableListKey, spList);
                                }
                            }
                            // The kind is set from the method that was called, replacing the guess
                            // AssembleList made from template and content type.
                            spList.IsDocumentLibrary = true;
                        }
                        else
                        {
                            if (docIdIsPresent)
                            {
                                string availableListByTitleKey = Helper.GenerateServerSiteListKey(spList.Site.Server.URL, spList.Site.RelativeURL, docIdRef.ToString(), false).ToUpperInvariant();
                                if (_cacheManagement.ListCache[availableListByTitleKey] == null)
                                {
                                    _cacheManagement.ListCache.Add(availableListByTitleKey, spList);
                                    if (title.Equals("*"))
                                    {
                                        _cacheManagement.ListFindAllCache.Add(availableListKey, spList);
                                    }
                                }
                            }
                            if (_cacheManagement.ListCache[availableListKey] == null)
                            {
                                _cacheManagement.ListCache.Add(availableListKey, spList);
                                if (title.Equals("*"))
                                {
                                    _cacheManagement.ListFindAllCache.Add(availableListKey, spList);
                                }
                            }
                            spList.IsDocumentLibrary = false;
                        }
                        listInternal.Add(spList);
                    }
                }
            }
            // A non-wildcard title with no results is recorded as missing in the kind's miss
            // cache. If the key could not be built and equals notFound, the empty list is returned
            // without recording anything.
            if (!listInternal.Any() && !title.Contains("*"))
            {
                string availableListKey = Helper.GenerateServerSiteListKey(iSPSite.Server.URL, iSPSite.RelativeURL, title, false);
                if (availableListKey.Equals("notFound", StringComparison.OrdinalIgnoreCase))
                {
                    return listInternal;
                }
                else
                {
                    if (smartObjectMethod.Equals("GetLibrariesForPAndD", StringComparison.OrdinalIgnoreCase))
                    {
                        if (_cacheManagement.DocumentLibNullCache[availableListKey] == null)
                        {
                            _cacheManagement.DocumentLibNullCache.Add(availableListKey, "notFound");
                        }
                    }
                    else
                    {
                        if (_cacheManagement.ListNullCache[availableListKey] == null)
                        {
                            _cacheManagement.ListNullCache.Add(availableListKey, "notFound");
                        }
                    }
                }
            }
            return listInternal;
        }

        /// <summary>
        /// Picks the find-all entries that belong to one site. The site's wildcard key, built from
        /// server, site and *, preselects candidates. Helper.CompareListUri then compares each
        /// cached key, read as a URI, with the site key.
        /// </summary>
        private IEnumerable<ISPList> QueryFindAllCache(ISPSite iSPSite, Dictionary<string, ISPList> findAllCache)
        {
            List<ISPList> outputList = new List<ISPList>();
            string wcListkey = Helper.GenerateServerSiteListKey(iSPSite.Server.URL, iSPSite.RelativeURL, "*", true).ToUpperInvariant();
            if (findAllCache.Any())
            {
                var cachedItem = findAllCache.Where(f => Wildcard.Create(wcListkey, WildcardOptions.IgnoreCase | WildcardOptions.CultureInvariant).IsMatch(f.Key));
                if (cachedItem.Any())
                {
                    foreach (var spList in cachedItem)
                    {
                        // Cached find-all keys must be absolute URIs, or the Uri constructor
                        // throws here.
                        Uri cachedListKey = new Uri(spList.Key);
                        Uri proposedListKey = new Uri(wcListkey.TrimEnd("/*".ToCharArray()));
                        if (Helper.CompareListUri(cachedListKey, proposedListKey))
                        {
                            outputList.Add(spList.Value);
                        }
                    }
                }
            }
            return outputList;
        }

        private static ISPList AssembleList(ISPSite site, SmartPropertyCollection properties)
        {
            // Maps a list or library row onto an SPList. ID must be a Guid string. The template id
            // 101 gives the first guess at document library.
            var newSPList = new SPList()
            {
                Id = new Guid(properties["ID"].Value),
                Title = properties["Title"].Value,
                ListName = properties["Name"].Value,
                ListTemplate = properties["ListTemplate"].Value,
                RelativeURL = properties["RelativeUrl"].Value,
                EntityTypeName = properties["EntityTypeName"].Value,
                DefaultContentTypeId = properties["DefaultContentTypeId"].Value,
                ContentTypeId = properties["ContentTypeId"].Value,
                ContentTypesEnabled = properties["ContentTypesEnabled"].Value,
                IsDocumentLibrary = (properties["ListTemplateId"].Value.ToString().Equals("101", StringComparison.OrdinalIgnoreCase) ? true : false),
                Site = site
            };
            // A non-blank DefaultContentTypeId overrides the template guess. An id starting with
            // 0x0101 marks a library and any other id marks a list. For example, template 101 with
            // default content type 0x0100 gives IsDocumentLibrary false.
            if (!string.IsNullOrWhiteSpace(properties["DefaultContentTypeId"].Value))
            {
                newSPList.IsDocumentLibrary = properties["DefaultContentTypeId"].Value.StartsWith("0x0101", StringComparison.OrdinalIgnoreCase) ? true : false;
            }
            return newSPList;
        }

        public void CreateList(ISPList list)
        {
            // If the site cannot be resolved, the method returns without creating anything and
            // without reporting it.
            ISPSite SPSite = this.GetSharePointSite(list.Site.RelativeURL, list.Site.Server);
            if (SPSite == null)
            {
                return;
            }
            Dictionary<string, string> propertyDictionarySet = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "Title", list.Title },
                        { "ListTemplate", ConvertListTemplate(list.ListTemplate)}
                    };
            string fullyQualifiedName = Helper.GenerateSmartObjectSystemName(SPSite.RootWebURL, "Management_List");
            // The creation runs through ExecuteRead because it is a single-object method. Its
            // result is not used.
            ExecuteRead(fullyQualifiedName, "CreateList", propertyDictionarySet);
        }
        #endregion

        #region GetSharePoint EventReceivers
        public ISPEventReceiver GetEventReceiver(string eventReceiverName, string listTitle, string serverURL, string siteURL)
        {
            // Returns the first matching receiver, or null when none matches.
            return GetEventReceivers(eventReceiverName, listTitle, serverURL, siteURL).FirstOrDefault();
        }

        public IEnumerable<ISPEventReceiver> GetEventReceivers(string eventReceiverName, string listTitle, string serverURL, string siteURL)
        {
            return GetEventReceiversInternal(eventReceiverName, listTitle, serverURL, siteURL);
        }

        /// <summary>
        /// For every list matching the title, wildcards allowed, reads the list's event receivers
        /// from its root web's Management_Event SmartObject and filters them client-side by
        /// receiver name. The relative URL is sent as stored, including any trailing slash.
        /// </summary>
        private IEnumerable<ISPEventReceiver> GetEventReceiversInternal(string eventReceiverName, string listTitle, string serverURL, string siteURL)
        {
            List<ISPEventReceiver> SPEvent = new List<ISPEventReceiver>();
            var splist = GetSharePointLists(listTitle, siteURL, serverURL);

            foreach (ISPList list in splist)
            {
                string fullyQualifiedName = Helper.GenerateSmartObjectSystemName(list.Site.RootWebURL, "Management_Event");
                string MethodName = "GetEventReceivers";

                Dictionary<string, string> inputProperies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "K2_Int_SubSiteRelativeUrl", list.Site.RelativeURL },
                    { "ListID", list.Id.ToString() }
                };
                var clientFilter = SmartObjectClientFilterHelper.GetLogicalFilter("EventReceiverName", eventReceiverName);
                SmartObjectList eventsSO = ExecuteList(fullyQualifiedName, MethodName, inputProperies, clientFilter);

                foreach (SmartObject smartObject in eventsSO.SmartObjectsList)
                {
                    ISPEventReceiver spEvent = AssembleEventReceiver(list, smartObject.Properties);
                    SPEvent.Add(spEvent);
                }
            }
            return SPEvent;
        }

        private ISPEventReceiver AssembleEventReceiver(ISPList list, SmartPropertyCollection properties)
        {
            // EventReceiverID must be a Guid string, and SequenceNumber and EventReceiverType must
            // be integers, or parsing throws. A receiver without a name takes its id text as the
            // name.
            return new SPEventReceiver()
            {
                Id = new Guid(properties["EventReceiverID"].Value),
                List = list,
                Synchronization = properties["Synchronization"].Value,
                SequenceNumber = int.Parse(properties["SequenceNumber"].Value),
                EventType = int.Parse(properties["EventReceiverType"].Value),
                EventReceiverURL = properties["RemoteEventReceiverURL"].Value,
                Name = string.IsNullOrEmpty(properties["EventReceiverName"].Value) ? properties["EventReceiverID"].Value : properties["EventReceiverName"].Value,
            };
        }

        /// <summary>
        /// Registers a remote event receiver on the list. The relative URL is trimmed of its
        /// trailing slash and the event type is sent as an invariant-culture integer.
        /// </summary>
        public void RegisterSharePointListEventReceiver(ISPEventReceiver eventReceiver)
        {
            string fullyQualifiedName = Helper.GenerateSmartObjectSystemName(eventReceiver.List.Site.RootWebURL, "Management_Event");
            string MethodName = "RegisterEvent";
            Dictionary<string, string> propertyDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "K2_Int_SubSiteRelativeUrl", eventReceiver.List.Site.RelativeURL.TrimEnd('/') },
                { "ListId", eventReceiver.List.Id.ToString() },
                { "RemoteReceiverTypes", eventReceiver.EventType.ToString(CultureInfo.InvariantCulture) },
                { "RemoteEventReceiverURL", eventReceiver.EventReceiverURL },
                { "ExtraData", "scnull" }
            };
            ExecuteRead(fullyQualifiedName, MethodName, propertyDictionary);
        }
        #endregion

        #region GetSharePoint WebhookSubscriptions
        /// <summary>
        /// Reads the stored subscription for a list id from the integration settings SmartObject. A
        /// missing or empty SubscriptionId means there is no subscription, and null is returned. Id
        /// and SiteURL must then be present, while ListDisplayName may be absent.
        /// </summary>
        public ISPWebhookSubscription GetWebhookSubscription(Guid listId)
        {
            Dictionary<string, string> inputProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Id", listId.ToString() }
            };
            SmartObject so = ExecuteRead("SharePointIntegrationSetting_SharePoint_Integration", "GetSharePointListSubscription", inputProperties);
            if (string.IsNullOrEmpty(so.Properties["SubscriptionId"]?.Value))
            {
                return null;
            }
            return new WebhookSubscription()
            {
                SubscriptionId = new Guid(so.Properties["SubscriptionId"].Value),
                ListId = new Guid(so.Properties["Id"].Value),
                ListTitle = so.Properties["ListDisplayName"]?.Value,
                SiteUrl = so.Properties["SiteURL"].Value
            };
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the caller enumerates. Rows are yielded in
        /// order until the first row without a SubscriptionId, which ends the sequence.
        /// </summary>
        public IEnumerable<ISPWebhookSubscription> GetWebhookSubscriptions(string siteUrl, string listTitle)
        {
            Dictionary<string, string> inputProperities = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "SiteUrl", siteUrl },
                { "K2_Int_ListTitle", listTitle }
            };
            SmartObjectList subscriptionsSO = ExecuteList("SharePoint_Integration_Workflow_Helper_Methods", "GetWebhookSubscriptions", inputProperities, null);
            foreach (SmartObject smartObject in subscriptionsSO.SmartObjectsList)
            {
                if (string.IsNullOrEmpty(smartObject.Properties["SubscriptionId"].Value))
                {
                    break;
                }
                yield return AssembleWebhookSubscription(smartObject.Properties);
            }
        }

        public IEnumerable<TypeRef> FindWebhookSubscriptionReferences(Guid listId, FormalNamespace listSettingNamespace)
        {
            var typeRefs = new List<TypeRef>();
            Dictionary<string, string> inputProperities = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Id", listId.ToString() }
            };
            // Builds a single type reference for the list's webhook subscription, placed under the
            // WebhookSubscription atom of the given namespace and named by the list id. No
            // SmartObject call is made.
            FormalNamespace newNamespace = new FormalNamespace(listSettingNamespace.RootNamespace, listSettingNamespace.ObjectName, new FormalNamespaceAtom("WebhookSubscription"));
            TypeRef typeRef = new TypeRef(listId.ToString(), newNamespace.ToString(), Helper.BaseTypes.WebhookSubscriptionItemTypeBase);
            typeRefs.Add(typeRef);
            return typeRefs;
        }

        private ISPWebhookSubscription AssembleWebhookSubscription(SmartPropertyCollection properties)
        {
            // The list id comes from Resource when that property exists, otherwise from ListId,
            // otherwise it is Guid.Empty. ExpirationDateTime is parsed with the current culture
            // and throws when absent.
            return new WebhookSubscription()
            {
                SubscriptionId = new Guid(properties["SubscriptionId"].Value),
                ListId = properties["Resource"] != null ? new Guid(properties["Resource"].Value) : (properties["ListId"] != null) ? new Guid(properties["ListId"].Value) : Guid.Empty,
                ListTitle = properties["K2_Int_ListTitle"]?.Value,
                SiteUrl = properties["SiteURL"]?.Value,
                NotificationUrl = properties["NotificationURL"]?.Value,
                ExpirationDateTime = DateTime.Parse(properties["ExpirationDateTime"]?.Value)
            };
        }
        #endregion

        #region GetSharePoint Fields
        /// <summary>
        /// Finds one field. It first loads all fields of the list so the caches are filled, then
        /// tries the exact field key. Next it tries any cached field with the same title on a list
        /// of the same title, from any site. Last, for a name of the form Title (InternalName), it
        /// looks the field up by internal name.
        /// </summary>
        public ISPField GetSharePointField(string fieldName, string listTitle, string serverURL, string siteURL)
        {
            // Called only to fill FieldCache and FieldFindAllCache; its result is not used.
            GetSharePointFields("*", listTitle, serverURL, siteURL);

            string proposedFieldKey = Helper.GenerateServerSiteListFieldKey(serverURL, siteURL, listTitle, fieldName, false).ToUpperInvariant();
            if (_cacheManagement.FieldCache[proposedFieldKey] != null)
            {
                return _cacheManagement.FieldCache[proposedFieldKey];
            }

            // The field title comparison is case-sensitive while the list title comparison is not,
            // and the first match from any cached site is returned.
            ISPField newSPField = _cacheManagement.FieldCache.Select(x => x.Value).Where(f => f.FieldTitle.Equals(fieldName) && f.List.Title.Equals(listTitle, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (newSPField != null)
            {
                return newSPField;
            }

            newSPField = null;
            var list = GetSharePointList(listTitle, siteURL, serverURL);
            if (list == null)
            {
                return null;
            }
            SmartObject so = null;
            // True only when this instance has not yet fetched fields for the list. After the load
            // above, the list id is normally already recorded, so this is usually False.
            bool rebuildCache = !_SPBrokerFieldListCacheList.Contains(list.Id);
            Dictionary<string, string> inputProperities = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Id", list.Id.ToString() },
                { "K2_Int_SubSiteRelativeUrl", list.Site.RelativeURL },
                { "FieldInternalName", fieldName },
                { "RebuildListFieldCache", rebuildCache.ToString() }
            };
            string fullyQualifiedName = Helper.GenerateSmartObjectSystemName(list.Site.RootWebURL, "Management_List");


            #region Just For backward compatabilty
            // A name such as My Col (MyCol) is split on spaces. The last token, stripped of its
            // parentheses, gives the internal name MyCol, and the rest gives the title My Col. A
            // single-token name such as (X) is not looked up.
            if (fieldName.Contains("(") && fieldName.Contains(")"))
            {
                int leftIndex = fieldName.LastIndexOf("(");
                int rightIndex = fieldName.LastIndexOf(")");
                // The last opening parenthesis must come before the last closing one.
                if (leftIndex < rightIndex)
                {
                    var tempArray = fieldName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (tempArray.Length > 1)
                    {
                        var internalName = tempArray[tempArray.Length - 1];
                        StringBuilder sbTitle = new StringBuilder();
                        for (int j = 0; j <= tempArray.Length - 2; j++)
                        {
                            sbTitle.Append(tempArray[j]);
                            sbTitle.Append(" ");
                        }
                        string title = sbTitle.ToString().Trim();
                        internalName = internalName.ToString().TrimEnd(')').TrimStart('(');
                        inputProperities.Remove("Title");
                        inputProperities.Remove("FieldInternalName");
                        // The requested display name is replaced by the extracted internal name
                        // before calling GetListFieldByInternalName.
                        inputProperities.Add("FieldInternalName", internalName);
                        so = ExecuteRead(fullyQualifiedName, "GetListFieldByInternalName", inputProperities);
                        newSPField = AssembleField(list, so.Properties);
                        if (newSPField != null)
                        {
                            // The field is cached under the full requested name, the same shape
                            // AssembleField gives to Name, so the next exact lookup for My Col
                            // (MyCol) hits the cache.
                            string proposedFieldKeyNew = Helper.GenerateServerSiteListFieldKey(serverURL, siteURL, listTitle, fieldName, false).ToUpperInvariant();
                            if (_cacheManagement.FieldCache[proposedFieldKeyNew] == null)
                            {
                                _cacheManagement.FieldCache.Add(proposedFieldKeyNew, newSPField);
                            }
                        }
                        //It will get the field even if the column name contains Value(Approve/Reject)
                        else
                        {
                            // When the internal-name lookup yields nothing, a cached custom field
                            // with the bare title on the same list and site is used. A custom
                            // field is one whose SourceId parsed as a Guid.
                            ISPField newSPFieldNew = _cacheManagement.FieldCache.Select(x => x.Value).Where(f => f.FieldTitle.Equals(title) && f.List.Title.Equals(listTitle, StringComparison.OrdinalIgnoreCase) && f.List.Site.RelativeURL.Equals(siteURL, StringComparison.OrdinalIgnoreCase) && f.FieldKind == FieldType.Custom).FirstOrDefault();
                            if (newSPFieldNew != null)
                            {
                                return newSPFieldNew;
                            }
                        }
                    }
                }
            }
            #endregion
            else
                return newSPField;
            return newSPField;
        }
        public IEnumerable<ISPField> GetSharePointFields(string fieldName, string listTitle, string serverURL, string siteURL)
        {
            // Public entry point. It always allows a client-side Title filter for wildcard field
            // names.
            return GetSharePointFieldsInternal(fieldName, listTitle, serverURL, siteURL, true);
        }

        /// <summary>
        /// Returns fields of every list matching listTitle. An exact key hit returns one field. For
        /// * the find-all cache is searched with the server, site and list wildcard key. Otherwise
        /// each list's fields are read with GetListFieldsById and cached under keys built from the
        /// caller's server, site and title plus each field's Name.
        /// </summary>
        public IEnumerable<ISPField> GetSharePointFieldsInternal(string fieldName, string listTitle, string serverURL, string siteURL, bool applyClientFilter)
        {
            string proposedFieldKey = Helper.GenerateServerSiteListFieldKey(serverURL, siteURL, listTitle, fieldName, false).ToUpperInvariant();
            if (_cacheManagement.FieldCache[proposedFieldKey] != null)
            {
                return new List<ISPField>() { _cacheManagement.FieldCache[proposedFieldKey] };
            }
            if (fieldName.Equals("*"))
            {
                string wcFieldkey = Helper.GenerateServerSiteListFieldKey(serverURL, siteURL, listTitle, "*", true).ToUpperInvariant();
                if (_cacheManagement.FieldFindAllCache.Any())
                {
                    var cachedItem = _cacheManagement.FieldFindAllCache.Where(f => Wildcard.Create(wcFieldkey, WildcardOptions.IgnoreCase | WildcardOptions.CultureInvariant).IsMatch(f.Key)).Select(x => x.Value);
                    if (cachedItem.Any())
                    {
                        return cachedItem;
                    }
                }
            }

            List<ISPField> listInternal = new List<ISPField>();
            var splist = GetSharePointLists(listTitle, siteURL, serverURL);

            LogicalFilter clientFilter = null;
            foreach (ISPList list in splist)
            {
                bool rebuildCache = !_SPBrokerFieldListCacheList.Contains(list.Id);
                Dictionary<string, string> inputProperities = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "Id", list.Id.ToString() },
                    { "K2_Int_SubSiteRelativeUrl", list.Site.RelativeURL },
                    { "RebuildListFieldCache", rebuildCache.ToString() }
                };

                // The filter is built once, on the first list, and reused for the others.
                if (applyClientFilter && fieldName.Contains("*") && clientFilter == null)
                {
                    clientFilter = SmartObjectClientFilterHelper.GetLogicalFilter("Title", fieldName);
                }

                string fullyQualifiedName = Helper.GenerateSmartObjectSystemName(list.Site.RootWebURL, "Management_List");
                SmartObjectList fieldSO = ExecuteList(fullyQualifiedName, "GetListFieldsById", inputProperities, clientFilter);
                // Recording the list id makes later queries for this list send
                // RebuildListFieldCache as False. The id is appended on every call, so it can
                // appear more than once.
                _SPBrokerFieldListCacheList.Add(list.Id);
                foreach (SmartObject fieldSmartObject in fieldSO.SmartObjectsList)
                {
                    ISPField newSPField = AssembleField(list, fieldSmartObject.Properties);
                    if (newSPField != null)
                    {
                        listInternal.Add(newSPField);
                        string availableFieldKey = Helper.GenerateServerSiteListFieldKey(serverURL, siteURL, listTitle, newSPField.Name, false).ToUpperInvariant();
                        // Presence is tested in the find-all cache, but both caches are written
                        // together, so the entries added here stay in step.
                        if (_cacheManagement.FieldFindAllCache[availableFieldKey] == null)
                        {
                            _cacheManagement.FieldCache.Add(availableFieldKey, newSPField);
                            _cacheManagement.FieldFindAllCache.Add(availableFieldKey, newSPField);
                        }
                    }
                }
            }
            return listInternal;
        }

        private ISPField AssembleField(ISPList list, SmartPropertyCollection properties)
        {
            // Returns null when any of the six required properties is absent or null. Callers drop
            // such rows instead of failing.
            if (properties["Title"] == null || properties["Title"].Value == null ||
                properties["FieldID"] == null || properties["FieldID"].Value == null ||
                properties["FieldTypeAsString"] == null || properties["FieldTypeAsString"].Value == null ||
                properties["FieldSmoType"] == null || properties["FieldSmoType"].Value == null ||
                properties["FieldInternalName"] == null || properties["FieldInternalName"].Value == null ||
                properties["EntityPropertyName"] == null || properties["EntityPropertyName"].Value == null)
            {
                return null;
            }
            // Name combines title and internal name; for example, Due Date with internal name
            // DueDate becomes Due Date (DueDate). Hidden must be text that bool.Parse accepts.
            var newSPField = new SPField()
            {
                FieldTitle = properties["Title"].Value,
                Name = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", properties["Title"].Value, properties["FieldInternalName"].Value),
                Id = new Guid(properties["FieldID"].Value),
                FieldTypeAsString = properties["FieldTypeAsString"].Value,
                SmoType = properties["FieldSmoType"].Value,
                InternalName = properties["FieldInternalName"].Value,
                EntityPropertyName = properties["EntityPropertyName"].Value,
                IsHidden = bool.Parse(properties["Hidden"].Value.ToString()),
                List = list,
            };
            // Without a SourceId property, FieldKind keeps its default value.
            if (properties["SourceId"] != null)
            {
                if (properties["SourceId"].Value != null)
                {
                    newSPField.FieldKind = SetFieldKind(properties["SourceId"].Value.ToString());
                }
            }
            // The MetaDataXml value is parsed as JSON by ParseFieldMetaData and cached per list
            // and field.
            var metaDataObject = ParseFieldMetaData(newSPField.InternalName, list.RelativeURL, properties["MetaDataXml"].Value);
            newSPField.MetaData = metaDataObject;

            #region Just for Backward Compatabilty adding AuthoringInfo(Value) to the column Name

            // The metadata dictionary ignores case, so TypeAsString finds the upper-cased key.
            // File and LinkFilename fields keep their plain name.
            if (newSPField.MetaData != null && newSPField.MetaData.ContainsKey("TypeAsString") && !newSPField.MetaData["TypeAsString"].Equals("File") && !newSPField.MetaData["TypeAsString"].Equals("LinkFilename"))
            {
                if (newSPField.MetaData != null && newSPField.MetaData.ContainsKey("SchemaXML"))
                {
                    // Takes the first AuthoringInfo attribute on any Field element in the schema
                    // XML. The SchemaXML text must be well-formed or XDocument.Parse throws.
                    var authoringInfoAttributeList = XDocument.Parse(newSPField.MetaData["SchemaXML"]).Descendants("Field").Where(fieldValue => fieldValue.Attributes("AuthoringInfo").Any()).Select(fieldValue => fieldValue.Attributes("AuthoringInfo").First());
                    var authoringInfoAttributeArray = authoringInfoAttributeList as IList<XAttribute> ?? authoringInfoAttributeList.ToList();
                    if (authoringInfoAttributeArray.Any() && !newSPField.FieldTitle.EndsWith("(Value)"))
                    {

                        // The authoring text is appended to the title part of Name. For example,
                        // title Approval, AuthoringInfo (Value) and internal name App give
                        // Approval (Value) (App). A title that already ends in (Value) is left
                        // alone.
                        newSPField.Name = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", newSPField.FieldTitle + " " + authoringInfoAttributeArray.First().Value, properties["FieldInternalName"].Value);
                    }
                }
            }

            #endregion
            return newSPField;
        }

        private FieldType SetFieldKind(string sourceId)
        {
            // A Guid SourceId means a custom field, a blank one means None, and any other text
            // means a SharePoint field.
            Guid sourceIdRef = Guid.Empty;
            if (Guid.TryParse(sourceId, out sourceIdRef))
            {
                return FieldType.Custom;
            }
            if (string.IsNullOrWhiteSpace(sourceId))
            {
                return FieldType.None;
            }
            return FieldType.SharePoint;
        }

        /// <summary>
        /// Turns the JSON metadata into a case-insensitive dictionary with upper-cased keys and
        /// ToString values. Empty input or a JSON null gives an empty dictionary. When a cached
        /// entry exists for the same key, that entry is returned instead of the newly parsed one,
        /// and only non-empty results are cached.
        /// </summary>
        private Dictionary<string, string> ParseFieldMetaData(string fieldInternalName, string listRelativeURL, string metaDataXml)
        {
            Dictionary<string, string> objectElements = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(metaDataXml))
            {
                return objectElements;
            }
            var trueObject = JsonConvert.DeserializeObject<K2Field>(metaDataXml);
            if (trueObject == null)
            {
                return objectElements;
            }

            string fieldKey = string.Concat(new object[] { CultureInfo.InvariantCulture, listRelativeURL, "/", fieldInternalName });
            if (_cacheManagement.FieldMetaData[fieldKey] != null)
            {
                return _cacheManagement.FieldMetaData[fieldKey];
            }

            foreach (KeyValuePair<string, object> objectElementNames in trueObject)
            {
                objectElements.Add(objectElementNames.Key.ToUpper(CultureInfo.InvariantCulture), objectElementNames.Value.ToString());
            }
            if ((_cacheManagement.FieldMetaData[fieldKey] == null))
            {
                if (objectElements.Count > 0)
                {
                    _cacheManagement.FieldMetaData.Add(fieldKey, objectElements);
                }
            }
            return objectElements;
        }
        #endregion

        #region GetSharePoint ListSetting

        public ISPListSetting GetSharePointListSetting(string listTitle, string siteURL, string serverURL, bool checkListExsist = true, bool populateList_EntityTypeName_RelativeURL = true)
        {
            // checkListExsist controls whether each list is checked against SharePoint when
            // several settings match. The second flag controls whether each list gets
            // EntityTypeName and RelativeURL through a list lookup.
            return FindSharePointListSettings(listTitle, siteURL, serverURL, checkListExsist, populateList_EntityTypeName_RelativeURL).FirstOrDefault();
        }

        public IEnumerable<ISPListSetting> GetSharePointListSettings(string listTitle, string siteURL, string serverURL, bool checkListExsist = true, bool populateList_EntityTypeName_RelativeURL = true)
        {
            return FindSharePointListSettings(listTitle, siteURL, serverURL, checkListExsist, populateList_EntityTypeName_RelativeURL);
        }

        /// <summary>
        /// Reads list settings through the integration SmartObject GetList, filtered by site URL
        /// and by either list id or display name. A Guid title is normalized to its hyphenated
        /// form. A setting cached under the server, site and list key is returned alone.
        /// </summary>
        private IEnumerable<ISPListSetting> FindSharePointListSettings(string listTitle, string siteURL, string serverURL, bool checkListExsist, bool populateList_EntityTypeName_RelativeURL)
        {
            bool isGuid = false;
            Guid listIdRef;
            if (Guid.TryParse(listTitle, out listIdRef))
            {
                isGuid = true;
                listTitle = listIdRef.ToString();
            }
            string proposedListSettingKey = Helper.GenerateServerSiteListKey(serverURL, siteURL, listTitle, false).ToUpperInvariant();
            if (_cacheManagement.ListSettingCache[proposedListSettingKey] != null)
            {
                return new List<ISPListSetting>() { _cacheManagement.ListSettingCache[proposedListSettingKey] };
            }
            List<ISPListSetting> listInternal = new List<ISPListSetting>();
            string tl = listTitle;
            // Display names become LIKE patterns: % is bracket-escaped first, then * becomes %,
            // then _ is bracket-escaped. For example, Sales_50%* becomes Sales[_]50[%]%.
            if (tl.Contains("%"))
            {
                tl = tl.Replace("%", "[%]");
            }
            tl = tl.Replace("*", "%");

            string siteKey = Helper.GenerateServerSiteKey(serverURL, siteURL);
            if (!string.IsNullOrEmpty(siteKey))
            {
                siteKey = Uri.UnescapeDataString(siteKey);
            }
            else
            {
                // With no server or site, the site filter becomes %, which matches any site.
                siteKey = "%";
            }
            Dictionary<string, string> whereValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "SiteURL", siteKey.TrimEnd('/') }
            };
            if (isGuid)
                whereValues.Add("ListID", listTitle.ToString());
            else
            {
                if (tl.Contains("_"))
                {
                    tl = tl.Replace("_", "[_]");
                }
                whereValues.Add("ListDisplayName", tl.ToString());
            }
            SmartObjectList soListSetting = ExecuteList("SharePointIntegrationSetting_SharePoint_Integration", "GetList", whereValues, null);
            foreach (SmartObject so in soListSetting.SmartObjectsList)
            {
                ISPList list = null;
                var sURL = so.Properties["SiteURL"].Value;
                // Each row's list is built from the row's own SiteURL and the requested title. Id
                // and Title are then overwritten from the row.
                list = ConstructISPList(sURL, listTitle, populateList_EntityTypeName_RelativeURL);

                ISPListSetting listSetting = AssembleListSetting(list, so.Properties);
                listSetting.List.Id = new Guid(so.Properties["ListID"].Value);
                listSetting.List.Title = so.Properties["ListDisplayName"].Value;

                // Existence is checked only when more than one setting matched and checkListExsist
                // is true. A single match is marked as existing without a check.
                if (soListSetting.SmartObjectsList.Count > 1 & checkListExsist)
                {
                    try
                    {
                        if (GetListById(listSetting.List.Id, listSetting.List.Site.Server.URL, listSetting.List.Site.RelativeURL) == null)
                        {
                            // A setting whose list cannot be found is returned with ListExists
                            // false and is not cached.
                            listSetting.ListExists = false;
                            listInternal.Add(listSetting);
                            continue;
                        }
                    }
                    catch (SmartObjectException s_e)
                    {
                        // A failed check is logged with display name, list id and site URL,
                        // followed by the handler's own message when it has one. The setting is
                        // then marked as not existing and the exception is rethrown, so the caller
                        // gets no result list.
                        string errorMessage;
                        errorMessage = string.Format(Resources.warning_unable_to_validate_ListSettingList, listSetting.ListDisplayName, listSetting.List.Id, listSetting.SiteURL);
                        _logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", errorMessage);
                        var errorMessageNew = Helper.HandleSmartObjectException(s_e, true, false);
                        if (!string.IsNullOrEmpty(errorMessageNew))
                        {
                            _logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", errorMessageNew);
                        }
                        listSetting.ListExists = false;
                        listInternal.Add(listSetting);
                        throw;
                    }
                }
                listSetting.ListExists = true;
                listInternal.Add(listSetting);
                // A confirmed setting is cached under three keys: server, site and display name;
                // server, site and list id; and a CategoryID unique-property key.
                // FindListSettingForUniqueProperties and later calls read these keys.
                var listSettingKey = Helper.GenerateServerSiteListKey(serverURL, siteURL, listSetting.List.Title, false).ToUpperInvariant();
                if (_cacheManagement.ListSettingCache[listSettingKey] == null && (!listSettingKey.Equals("notfound", StringComparison.OrdinalIgnoreCase)))
                {
                    _cacheManagement.ListSettingCache.Add(listSettingKey, listSetting);
                }
                var listSettingIdKey = Helper.GenerateServerSiteListKey(serverURL, siteURL, listSetting.List.Id.ToString(), false).ToUpperInvariant();
                if (_cacheManagement.ListSettingCache[listSettingIdKey] == null && (!listSettingKey.Equals("notfound", StringComparison.OrdinalIgnoreCase)))
                {
                    _cacheManagement.ListSettingCache.Add(listSettingIdKey, listSetting);
                }
                var listSettingCateGoryIdKey = Helper.GenerateKeyForUniquePropery("CategoryID", listSetting.CategoryID.ToString()).ToUpperInvariant();
                if (_cacheManagement.ListSettingCache[listSettingCateGoryIdKey] == null && (!listSettingKey.Equals("notfound", StringComparison.OrdinalIgnoreCase)))
                {
                    _cacheManagement.ListSettingCache.Add(listSettingCateGoryIdKey, listSetting);
                }

            }
            return listInternal;
        }

        private ISPListSetting AssembleListSetting(ISPList list, SmartPropertyCollection properties)
        {
            // Empty numeric and Guid values become 0 and Guid.Empty. Non-empty ones must parse, or
            // this throws.
            var listSettingNew = new ListSetting()
            {
                CategoryID = (string.IsNullOrEmpty(properties["CategoryId"].Value) ? 0 : int.Parse(properties["CategoryId"].Value)),
                DisplayFormURL = properties["DisplayFormURL"].Value,
                EditFormURL = properties["EditFormURL"].Value,
                FormForSubmit = string.IsNullOrEmpty(properties["FormForSubmit"].Value) ? Guid.Empty : new Guid(properties["FormForSubmit"].Value),
                FormResetVersion = (string.IsNullOrEmpty(properties["FormResetVersion"].Value) ? 0 : int.Parse(properties["FormResetVersion"].Value)),
                ListDisplayName = properties["ListDisplayName"].Value,
                ListID = string.IsNullOrEmpty(properties["ListId"].Value) ? Guid.Empty : new Guid(properties["ListId"].Value),
                SiteURL = properties["SiteURL"].Value,
                SmartObjectName = properties["SmartObjectName"].Value,
                StartFormURL = properties["StartFormURL"].Value,
                Id = (string.IsNullOrEmpty(properties["ID"].Value) ? Guid.Empty : new Guid(properties["ID"].Value))
            };

            // Each flag below becomes null when empty, so null means not set, and
            // AddUpdateListSetting leaves such values out. Non-empty values must be text that
            // bool.Parse accepts.
            if (string.IsNullOrEmpty(properties["CreateDisplayForm"].Value))
            {
                listSettingNew.CreateDisplayForm = null;
            }
            else
            {
                listSettingNew.CreateDisplayForm = bool.Parse(properties["CreateDisplayForm"].Value);
            }


            if (string.IsNullOrEmpty(properties["CreateForms"].Value))
            {
                listSettingNew.CreateForms = null;
            }
            else
            {
                listSettingNew.CreateForms = bool.Parse(properties["CreateForms"].Value);
            }


            if (string.IsNullOrEmpty(properties["CreateEditForm"].Value))
            {
                listSettingNew.CreateEditForm = null;
            }
            else
            {
                listSettingNew.CreateEditForm = bool.Parse(properties["CreateEditForm"].Value);
            }


            if (string.IsNullOrEmpty(properties["CreateWorkflows"].Value))
            {
                listSettingNew.CreateWorkflows = null;
            }
            else
            {
                listSettingNew.CreateWorkflows = bool.Parse(properties["CreateWorkflows"].Value);
            }


            if (string.IsNullOrEmpty(properties["CreateSmartObjects"].Value))
            {
                listSettingNew.CreateSmartObjects = null;
            }
            else
            {
                listSettingNew.CreateSmartObjects = bool.Parse(properties["CreateSmartObjects"].Value);
            }


            if (string.IsNullOrEmpty(properties["CreateStartForm"].Value))
            {
                listSettingNew.CreateStartForm = null;
            }
            else
            {
                listSettingNew.CreateStartForm = bool.Parse(properties["CreateStartForm"].Value);
            }


            // The row property is spelled EventOccured and maps onto EventOccurred;
            // AddUpdateListSetting writes it back under the same spelling.
            if (string.IsNullOrEmpty(properties["EventOccured"].Value))
            {
                listSettingNew.EventOccurred = null;
            }
            else
            {
                listSettingNew.EventOccurred = bool.Parse(properties["EventOccured"].Value);
            }


            if (string.IsNullOrEmpty(properties["FormSubmitted"].Value))
            {
                listSettingNew.FormSubmitted = null;
            }
            else
            {
                listSettingNew.FormSubmitted = bool.Parse(properties["FormSubmitted"].Value);
            }


            if (string.IsNullOrEmpty(properties["DocumentLibrary"].Value))
            {
                listSettingNew.IsDocumentLibrary = null;
            }
            else
            {
                listSettingNew.IsDocumentLibrary = bool.Parse(properties["DocumentLibrary"].Value);
            }


            if (string.IsNullOrEmpty(properties["Manual"].Value))
            {
                listSettingNew.Manual = null;
            }
            else
            {
                listSettingNew.Manual = bool.Parse(properties["Manual"].Value);
            }
            // A null list leaves List unset on the new setting.
            if (list != null)
            {
                listSettingNew.List = list;
            }
            return listSettingNew;
        }


        /// <summary>
        /// Builds the Update input from the setting, leaving out every nullable value that is not
        /// set, so unset values are never sent.
        /// </summary>
        public void AddUpdateListSetting(ISPListSetting listSetting)
        {
            Dictionary<string, string> propertyDictionarySet = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (listSetting.CategoryID != null)
            {
                propertyDictionarySet.Add("CategoryId", listSetting.CategoryID.Value.ToString(CultureInfo.InvariantCulture));
            }
            if (listSetting.CreateDisplayForm != null)
            {
                propertyDictionarySet.Add("CreateDisplayForm", listSetting.CreateDisplayForm.ToString());
            }
            if (listSetting.CreateEditForm != null)
            {
                propertyDictionarySet.Add("CreateEditForm", listSetting.CreateEditForm.ToString());
            }
            if (listSetting.CreateForms != null)
            {
                propertyDictionarySet.Add("CreateForms", listSetting.CreateForms.ToString());
            }
            if (listSetting.CreateSmartObjects != null)
            {
                propertyDictionarySet.Add("CreateSmartObjects", listSetting.CreateSmartObjects.ToString());
            }
            if (listSetting.CreateStartForm != null)
            {
                propertyDictionarySet.Add("CreateStartForm", listSetting.CreateStartForm.ToString());
            }
            if (listSetting.CreateWorkflows != null)
            {
                propertyDictionarySet.Add("CreateWorkflows", listSetting.CreateWorkflows.ToString());
            }
            if (listSetting.DisplayFormURL != null)
            {
                propertyDictionarySet.Add("DisplayFormURL", listSetting.DisplayFormURL);
            }
            if (listSetting.EditFormURL != null)
            {
                propertyDictionarySet.Add("EditFormURL", listSetting.EditFormURL);
            }
            if (listSetting.EventOccurred != null)
            {
                propertyDictionarySet.Add("EventOccured", listSetting.EventOccurred.ToString());
            }
            // FormForSubmit and Id are always sent, as the empty Guid text when unset.
            propertyDictionarySet.Add("FormForSubmit", listSetting.FormForSubmit.ToString());
            if (listSetting.FormResetVersion != null)
            {
                propertyDictionarySet.Add("FormResetVersion", listSetting.FormResetVersion.Value.ToString(CultureInfo.InvariantCulture));
            }
            if (listSetting.FormSubmitted != null)
            {
                propertyDictionarySet.Add("FormSubmitted", listSetting.FormSubmitted.ToString());
            }
            propertyDictionarySet.Add("Id", listSetting.Id.ToString());
            if (listSetting.IsDocumentLibrary != null)
            {
                propertyDictionarySet.Add("DocumentLibrary", listSetting.IsDocumentLibrary.ToString());
            }
            if (listSetting.List != null)
            {
                if (!string.IsNullOrEmpty(listSetting.List.Title))
                {
                    propertyDictionarySet.Add("ListDisplayName", listSetting.List.Title);
                }
                if (!(listSetting.List.Id.Equals(Guid.Empty)))
                {
                    propertyDictionarySet.Add("ListID", listSetting.List.Id.ToString());
                }
            }
            // SiteURL falls back to the list's site URL when the setting has none. With neither,
            // no site is sent.
            if (listSetting.SiteURL != null)
            {
                propertyDictionarySet.Add("SiteURL", listSetting.SiteURL.ToString());
            }
            else if (listSetting.List != null && listSetting.List.Site != null && !string.IsNullOrEmpty(listSetting.List.Site.URL))
            {
                propertyDictionarySet.Add("SiteURL", listSetting.List.Site.URL.ToString());
            }
            if (listSetting.Manual != null)
            {
                propertyDictionarySet.Add("Manual", listSetting.Manual.ToString());
            }
            if (listSetting.SmartObjectName != null)
            {
                propertyDictionarySet.Add("SmartObjectName", listSetting.SmartObjectName.ToString());
            }
            if (listSetting.StartFormURL != null)
            {
                propertyDictionarySet.Add("StartFormURL", listSetting.StartFormURL.ToString());
            }
            // A non-empty DefaultFormName is sent as is, an empty string is sent as the literal
            // none, and null is not sent at all.
            if (listSetting.DefaultFormName != null && listSetting.DefaultFormName != "")
            {
                propertyDictionarySet.Add("DefaultFormName", listSetting.DefaultFormName);
            }
            else
            {
                if (listSetting.DefaultFormName == "")
                {
                    propertyDictionarySet.Add("DefaultFormName", "none");
                }
            }

            // Update runs through ExecuteRead, and its result is not used.
            ExecuteRead("SharePointIntegrationSetting_SharePoint_Integration", "Update", propertyDictionarySet);
        }

        public ISPListSetting FindListSettingWithUniqueProperty(ISPListSetting listSetting)
        {

            // Loads one setting using every known property of the template as input, with unset
            // values passed as null. With a List, its site URL, id and title are added; without
            // one, ListID is set to null explicitly.
            if (listSetting == null)
            {
                throw new ArgumentNullException("listSetting");
            }
            Dictionary<string, string> whereValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Id", (listSetting.Id.Equals(Guid.Empty) ? null : listSetting.Id.ToString()) },
                { "CreateSmartObjects", (listSetting.CreateSmartObjects == null ? null : listSetting.CreateSmartObjects.ToString()) },
                { "CreateForms", (listSetting.CreateForms == null ? null : listSetting.CreateForms.ToString()) },
                { "CreateWorkflows", (listSetting.CreateWorkflows == null ? null : listSetting.CreateWorkflows.ToString()) },
                { "CreateStartForm", (listSetting.CreateStartForm == null ? null : listSetting.CreateStartForm.ToString()) },
                { "CreateEditForm", (listSetting.CreateEditForm == null ? null : listSetting.CreateEditForm.ToString()) },
                { "CreateDisplayForm", (listSetting.CreateDisplayForm == null ? null : listSetting.CreateDisplayForm.ToString()) },
                { "FormSubmitted", (listSetting.FormSubmitted == null ? null : listSetting.FormSubmitted.ToString()) },
                { "EventOccured", (listSetting.EventOccurred == null ? null : listSetting.EventOccurred.ToString()) },
                { "Manual", (listSetting.Manual == null ? null : listSetting.Manual.ToString()) },
                { "DocumentLibrary", (listSetting.IsDocumentLibrary == null ? null : listSetting.IsDocumentLibrary.ToString()) },
                { "FormResetVersion", (listSetting.FormResetVersion == null ? null : listSetting.FormResetVersion.Value.ToString(CultureInfo.InvariantCulture)) },
                { "CategoryId", (listSetting.CategoryID == null ? null : listSetting.CategoryID.Value.ToString(CultureInfo.InvariantCulture)) },
                { "StartFormURL", listSetting.StartFormURL },
                { "EditFormURL", listSetting.EditFormURL },
                { "DisplayFormURL", listSetting.DisplayFormURL },
                { "FormForSubmit", (listSetting.FormForSubmit.Equals(Guid.Empty) ? null : listSetting.FormForSubmit.ToString()) },
                { "SmartObjectName", listSetting.SmartObjectName }
            };
            if (listSetting.List != null)
            {
                if (listSetting.List.Site != null)
                    whereValues.Add("SiteURL", listSetting.List.Site.URL);

                whereValues.Add("ListID", listSetting.List.Id.ToString());
                whereValues.Add("ListDisplayName", listSetting.List.Title);
            }
            else
                whereValues.Add("ListID", null);

            SmartObject so = ExecuteRead("SharePointIntegrationSetting_SharePoint_Integration", "LoadWithoutId", whereValues);
            // A result counts only when SiteURL is non-empty. Otherwise null is returned.
            if (so.Properties["SiteURL"] != null && !string.IsNullOrEmpty(so.Properties["SiteURL"].Value))
            {
                ISPList spList = null;
                if (listSetting.List != null)
                {
                    // The template's list must be an SPList, or the cast throws
                    // InvalidCastException.
                    spList = (SPList)listSetting.List;
                }
                else
                {
                    // Building the list here also runs a list lookup by display name to fill
                    // EntityTypeName and RelativeURL. ListID must be a Guid string.
                    spList = ConstructISPList(so.Properties["SiteURL"].Value, so.Properties["ListDisplayName"].Value, new Guid(so.Properties["ListID"].Value.ToString()));
                }
                return AssembleListSetting(spList, so.Properties);
            }
            return null;
        }

        /// <summary>
        /// Cache-first wrapper around FindListSettingWithUniqueProperty. The caller's key is
        /// upper-cased with the current culture. A found setting is cached under that key and under
        /// server, site and name and server, site and id keys derived from its own SiteURL.
        /// </summary>
        public ISPListSetting FindListSettingForUniqueProperties(ISPListSetting listSetting, string uniquePropertyKey)
        {
            if (_cacheManagement.ListSettingCache[uniquePropertyKey.ToUpper()] != null)
            {
                return _cacheManagement.ListSettingCache[uniquePropertyKey.ToUpper()];
            }

            var tempListSettings = this.FindListSettingWithUniqueProperty(listSetting);
            if (tempListSettings != null)
            {
                if (_cacheManagement.ListSettingCache[uniquePropertyKey.ToUpper()] == null)
                {
                    _cacheManagement.ListSettingCache.Add(uniquePropertyKey.ToUpper(), tempListSettings);
                }
                // Host and relative path are unescaped before the keys are built from them.
                string siteServer = Uri.UnescapeDataString(Helper.GetSiteHost(tempListSettings.SiteURL));
                string siteRelativeUrl = Uri.UnescapeDataString(Helper.GetSiteRelativeURL(tempListSettings.SiteURL));
                string listSettingKey = Helper.GenerateServerSiteListKey(siteServer, siteRelativeUrl, tempListSettings.ListDisplayName, false).ToUpperInvariant();
                if (!(string.IsNullOrEmpty(listSettingKey)) || (listSettingKey.Equals("notFound", StringComparison.OrdinalIgnoreCase)))
                {
                    if (_cacheManagement.ListSettingCache[listSettingKey] == null)
                    {
                        _cacheManagement.ListSettingCache.Add(listSettingKey, tempListSettings);
                    }
                }
                string listSettingIdKey = Helper.GenerateServerSiteListKey(siteServer, siteRelativeUrl, tempListSettings.ListID.ToString(), false).ToUpperInvariant();
                if (!(string.IsNullOrEmpty(listSettingIdKey)) || (listSettingIdKey.Equals("notFound", StringComparison.OrdinalIgnoreCase)))
                {
                    if (_cacheManagement.ListSettingCache[listSettingIdKey] == null)
                    {
                        _cacheManagement.ListSettingCache.Add(listSettingIdKey, tempListSettings);
                    }
                }
            }
            return tempListSettings;
        }
        #endregion

        #region GetSharePoint ListFormURLS
        /// <summary>
        /// Returns the new, edit and display form URLs for a list and content type, cached by site,
        /// list id and content type key. A null siteURL throws. When the helper SmartObject cannot
        /// be loaded, ExecuteRead returns null, null is returned and nothing is cached.
        /// </summary>
        public IListFormURLs GetSharePointListFormURLs(string siteURL, Guid listId, string contentTypeId)
        {
            if (siteURL == null)
            {
                throw new ArgumentNullException("siteURL");
            }

            string listFormUrlSiteContentType = Helper.GenerateSiteListIdContentTypeIdKey(siteURL, listId, contentTypeId).ToUpperInvariant();
            if (_cacheManagement.ListFormURLCache[listFormUrlSiteContentType] != null)
            {
                return _cacheManagement.ListFormURLCache[listFormUrlSiteContentType];
            }

            Dictionary<string, string> smartObjectProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "K2_Int_SiteUrl", siteURL },
                { "K2_Int_ListId", listId.ToString() },
                { "ListContentTypeId", contentTypeId }
            };

            SmartObject listFormsSO = ExecuteRead("SharePoint_Integration_Workflow_Helper_Methods", "GetSharePointListFormsUrl", smartObjectProperties);
            if (listFormsSO == null)
            {
                return null;
            }

            string newFormUrl = listFormsSO.Properties["K2_Int_NewFormUrl"].Value;
            string editFormUrl = listFormsSO.Properties["K2_Int_EditFormUrl"].Value;
            string displayFormUrl = listFormsSO.Properties["K2_Int_DisplayFormUrl"].Value;

            ListFormUrls newListFormUrls = new ListFormUrls
            {
                SiteURL = siteURL,
                ListId = listId,
                ContentTypeId = contentTypeId,
                NewFormURL = newFormUrl,
                EditFormURL = editFormUrl,
                DisplayFormURL = displayFormUrl
            };

            if (_cacheManagement.ListFormURLCache[listFormUrlSiteContentType] == null)
            {
                _cacheManagement.ListFormURLCache.Add(listFormUrlSiteContentType, newListFormUrls);
            }
            return newListFormUrls;
        }

        /// <summary>
        /// Writes the three URLs through the helper SmartObject. ListFormURLCache is not updated,
        /// so a cached entry for the same key keeps its old URLs until that cache is cleared.
        /// </summary>
        public void SaveSharePointListFormURLs(IListFormURLs listFormURLs)
        {
            if (listFormURLs == null)
            {
                throw new ArgumentNullException("listFormURLs");
            }
            Dictionary<string, string> inputProperities = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "K2_Int_SiteUrl", listFormURLs.SiteURL },
                { "K2_Int_ListId", listFormURLs.ListId.ToString() },
                { "ListContentTypeId", listFormURLs.ContentTypeId },
                { "K2_Int_NewFormUrl", listFormURLs.NewFormURL },
                { "K2_Int_EditFormUrl", listFormURLs.EditFormURL },
                { "K2_Int_DisplayFormUrl", listFormURLs.DisplayFormURL }
            };
            ExecuteRead("SharePoint_Integration_Workflow_Helper_Methods", "SetSharePointListFormsUrl", inputProperities);
        }
        #endregion

        #region GetSharePoint WorkflowSettings
        public ISPWorkflowSetting GetWorkflowSetting(string workflowSettingName, string listTitle, string serverURL, string siteURL)
        {
            // All four arguments are required. Returns the first matching setting or null.
            if (workflowSettingName == null)
            {
                throw new ArgumentNullException("workflowSettingName");
            }
            if (listTitle == null)
            {
                throw new ArgumentNullException("listTitle");
            }
            if (serverURL == null)
            {
                throw new ArgumentNullException("serverURL");
            }
            if (siteURL == null)
            {
                throw new ArgumentNullException("siteURL");
            }
            return FindWorkflowSettings(workflowSettingName, listTitle, serverURL, siteURL).FirstOrDefault();
        }
        public IEnumerable<ISPWorkflowSetting> GetWorkflowSettings(string workflowSettingName, string listTitle, string serverURL, string siteURL)
        {
            // All four arguments are required and null throws. Wildcards in the name and title are
            // handled by FindWorkflowSettings.
            if (workflowSettingName == null)
            {
                throw new ArgumentNullException("workflowSettingName");
            }
            if (listTitle == null)
            {
                throw new ArgumentNullException("listTitle");
            }
            if (serverURL == null)
            {
                throw new ArgumentNullException("serverURL");
            }
            if (siteURL == null)
            {
                throw new ArgumentNullException("siteURL");
            }
            return FindWorkflowSettings(workflowSettingName, listTitle, serverURL, siteURL);
        }

        public IEnumerable<TypeRef> FindWorkflowSettingReferences(Guid listSettingId, Guid workflowSettingId, FormalNamespace workflowSettingNamespace)
        {
            return FindWorkflowSettingReferencesInternal(listSettingId, workflowSettingId, workflowSettingNamespace);
        }

        public IEnumerable<TypeRef> FindWorkflowSettingReferences(Guid listSettingId, FormalNamespace workflowSettingNamespace)
        {
            // Without a workflow setting id, every workflow under the list setting produces a
            // reference.
            return FindWorkflowSettingReferencesInternal(listSettingId, Guid.Empty, workflowSettingNamespace);
        }

        /// <summary>
        /// Lists the workflows of one list setting, optionally narrowed to one workflow id, and
        /// returns one type reference per workflow name under the namespace's WFSetting atom.
        /// </summary>
        private IEnumerable<TypeRef> FindWorkflowSettingReferencesInternal(Guid listSettingId, Guid workflowSettingId, FormalNamespace workflowSettingNamespace)
        {
            var typeRefs = new List<TypeRef>();

            Dictionary<string, string> inputProperities = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"SettingId", listSettingId.ToString()}
            };
            if (!workflowSettingId.Equals(Guid.Empty))
            {
                inputProperities.Add("Id", workflowSettingId.ToString());
            }

            SmartObjectList workflowSO = ExecuteList("SharePoint_Integration_Workflow", "GetList", inputProperities, null);
            foreach (var obj in workflowSO.SmartObjectsList)
            {
                string name = ((SmartObject)obj).Properties["WorkflowName"].Value;

                FormalNamespace newNamespace = new FormalNamespace(workflowSettingNamespace.RootNamespace, workflowSettingNamespace.ObjectName, new FormalNamespaceAtom("WFSetting"));

                TypeRef typeRef = new TypeRef(name, newNamespace.ToString(), Helper.BaseTypes.WorkflowSettingItemTypeBase);
                typeRefs.Add(typeRef);
            }
            return typeRefs;
        }

        private IEnumerable<ISPWorkflowSetting> FindWorkflowSettings(string workflowSettingName, string listTitle, string serverURL, string siteURL)
        {
            // The cache key is the upper-cased workflow name alone; list and site play no part in
            // it.
            if (_cacheManagement.WorkflowSettingCache[workflowSettingName.ToUpper()] != null)
            {
                return new List<ISPWorkflowSetting>() { _cacheManagement.WorkflowSettingCache[workflowSettingName.ToUpper()] };
            }
            ISPList list = null;
            List<ISPWorkflowSetting> WFList = new List<ISPWorkflowSetting>();
            // * becomes % for the server-side name match, and the same pattern is also set as the
            // client-side filter.
            workflowSettingName = workflowSettingName.Replace("*", "%");
            string siteKey = Helper.GenerateServerSiteKey(serverURL, siteURL);
            // For a concrete list title with a known site, the list is built once up front. For a
            // wildcard title or an empty site key, it is built for each row below.
            if (!string.IsNullOrEmpty(siteKey) && !(listTitle.Contains("*")))
            {
                siteKey = Uri.UnescapeDataString(siteKey);
                list = ConstructISPList(siteKey, listTitle);
            }
            Dictionary<string, string> inputProperities = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "WorkflowName", workflowSettingName }
            };
            LogicalFilter whereValues = SmartObjectClientFilterHelper.GetLogicalFilter("WorkflowName", workflowSettingName);
            SmartObjectList soWFList = ExecuteList("SharePoint_Integration_Workflow", "GetList", inputProperities, whereValues);
            foreach (SmartObject so in soWFList.SmartObjectsList)
            {
                Guid listId;
                // A row gets its own list when the title is a Guid, a pattern, or no list was
                // built. The row's SiteURL and ListID find the list setting, and its display name
                // becomes the list title. When that setting cannot be found, the settings
                // collected so far are returned.
                if (Guid.TryParse(listTitle, out listId) || (list == null || listTitle.Contains("*")))
                {
                    var soURL = so.Properties["SiteURL"].Value;
                    ISPListSetting listSetting = this.GetSharePointListSetting(so.Properties["ListID"].Value, Helper.GetSiteRelativeURL(soURL), Helper.GetSiteHost(soURL), true);
                    if (listSetting == null)
                    {
                        return WFList;
                    }
                    list = ConstructISPList(soURL, listSetting.ListDisplayName);
                    list.Title = listSetting.ListDisplayName;
                }
                ISPWorkflowSetting WFSetting = AssembleWorkflowSetting(list, so.Properties);
                if (_cacheManagement.WorkflowSettingCache[WFSetting.WorkflowName.ToUpper()] == null)
                {
                    _cacheManagement.WorkflowSettingCache.Add(WFSetting.WorkflowName.ToUpper(), WFSetting);
                }
                WFList.Add(WFSetting);
            }
            return WFList;
        }

        private ISPWorkflowSetting AssembleWorkflowSetting(ISPList list, SmartPropertyCollection properties)
        {
            // A list and properties are required. ID, ListID and SettingId must be Guids,
            // StartType and Status integers, DocumentLibrary a boolean, and a non-empty Folio
            // well-formed XML, or parsing throws.
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            return new WorkflowSetting()
            {
                EditFormURL = properties["EditFormURL"].Value,
                Folio = string.IsNullOrEmpty(properties["Folio"].Value) ? null : XElement.Parse(properties["Folio"].Value),
                Id = new Guid(properties["ID"].Value),
                IsDocumentLibrary = bool.Parse(properties["DocumentLibrary"].Value),
                ListID = new Guid(properties["ListID"].Value),
                ListSettingId = new Guid(properties["SettingId"].Value),
                SiteURL = properties["SiteURL"].Value,
                SmartObjectName = properties["SmartObjectName"].Value,
                StartType = int.Parse(properties["StartType"].Value),
                Status = int.Parse(properties["Status"].Value),
                WorkflowName = properties["WorkflowName"].Value,
                Name = properties["WorkflowName"].Value,
                List = list
            };
        }

        /// <summary>
        /// Creates a workflow setting and returns the Id value from the Create result. List and its
        /// Site must be set. Folio is sent as its XML text, or as an empty string when absent.
        /// </summary>
        public string AddUpateWorkflowSetting(ISPWorkflowSetting workflowSetting)
        {
            if (workflowSetting == null)
            {
                throw new ArgumentNullException("workflowSetting");
            }
            Dictionary<string, string> inputProperities = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Id", workflowSetting.Id.ToString() },
                { "SiteURL", workflowSetting.List.Site.URL },
                { "ListID", workflowSetting.List.Id.ToString() },
                { "WorkflowName", workflowSetting.Name },
                { "SettingId", workflowSetting.ListSettingId.ToString() },
                { "Status", workflowSetting.Status.ToString(CultureInfo.InvariantCulture) },
                { "StartType", workflowSetting.StartType.ToString(CultureInfo.InvariantCulture) },
                { "SmartObjectName", workflowSetting.SmartObjectName },
                { "DocumentLibrary", workflowSetting.IsDocumentLibrary.ToString() },
                { "EditFormURL", workflowSetting.EditFormURL },
                { "Folio", workflowSetting.Folio == null ? string.Empty : workflowSetting.Folio.ToString() }
            };
            SmartObject so = ExecuteRead("SharePoint_Integration_Workflow", "Create", inputProperities);
            return so.Properties["Id"].Value;
        }
        #endregion

        #region GetSharePoint WorkflowEventSetting
        public ISPWorkflowEventSetting GetWorkflowEventSetting(string serverURL, string siteURL, string listTitle, string workflowSettingName, string workflowEventSettingName)
        {
            // Returns the first matching event setting, or null when none matches.
            return GetWorkflowEventSettings(serverURL, siteURL, listTitle, workflowSettingName, workflowEventSettingName).FirstOrDefault();
        }

        /// <summary>
        /// All five arguments are required. The event name is resolved first, then event rows are
        /// read for every workflow setting matching the name and list.
        /// </summary>
        public IEnumerable<ISPWorkflowEventSetting> GetWorkflowEventSettings(string serverURL, string siteURL, string listTitle, string workflowSettingName, string workflowEventSettingName)
        {
            if (workflowSettingName == null)
            {
                throw new ArgumentNullException("workflowSettingName");
            }
            if (listTitle == null)
            {
                throw new ArgumentNullException("listTitle");
            }
            if (serverURL == null)
            {
                throw new ArgumentNullException("serverURL");
            }
            if (siteURL == null)
            {
                throw new ArgumentNullException("siteURL");
            }
            if (workflowEventSettingName == null)
            {
                throw new ArgumentNullException("workflowEventSettingName");
            }
            List<ISPWorkflowEventSetting> WFEventList = new List<ISPWorkflowEventSetting>();
            Helper.Constants.EventNames.Events workflowEventSettingNameEnum;
            int eventType = -1;
            IEnumerable<int> eventValues = null;
            // A pattern is expanded by Helper.GetWildcardEvents into event numbers, which are then
            // matched against each row. A plain name must parse as an Events value,
            // case-sensitively or as a number, or the result is empty.
            if (workflowEventSettingName.Contains("*"))
            {
                eventValues = Helper.GetWildcardEvents(workflowEventSettingName);
            }
            else
            {
                if (!(Enum.TryParse<Helper.Constants.EventNames.Events>(workflowEventSettingName, out workflowEventSettingNameEnum)))
                {
                    return WFEventList;
                }
                eventType = (int)workflowEventSettingNameEnum;
            }
            var wfSettings = GetWorkflowSettings(workflowSettingName, listTitle, serverURL, siteURL);
            foreach (var wfSettingsSetting in wfSettings)
            {
                Dictionary<string, string> inputProperities = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "SettingId", wfSettingsSetting.ListSettingId.ToString() },
                    { "WorkflowId", wfSettingsSetting.Id.ToString() }
                };
                // For a pattern, eventType stays -1, so all events of the workflow are fetched and
                // filtered locally against eventValues.
                if (eventType != -1)
                    inputProperities.Add("Event", eventType.ToString());
                SmartObjectList soWFEventList = ExecuteList("SharePointIntegrationWorkflowEvent_SharePoint_Integration", "GetList", inputProperities, null);
                foreach (SmartObject so in soWFEventList.SmartObjectsList)
                {
                    if (eventValues == null)
                    {
                        ISPWorkflowEventSetting WFEventSetting = this.AssembleWorkflowEventSetting(wfSettingsSetting, so.Properties);
                        WFEventList.Add(WFEventSetting);
                    }
                    else
                    {
                        string temp = so.Properties["Event"].Value;
                        // Each row's Event value must be an integer, or int.Parse throws.
                        if (eventValues.Contains(int.Parse(temp)))
                        {
                            ISPWorkflowEventSetting WFEventSetting = this.AssembleWorkflowEventSetting(wfSettingsSetting, so.Properties);
                            WFEventList.Add(WFEventSetting);
                        }
                    }
                }
            }
            return WFEventList;
        }

        private ISPWorkflowEventSetting AssembleWorkflowEventSetting(ISPWorkflowSetting workflowSetting, SmartPropertyCollection properties)
        {
            // WorkflowId and SettingId must be Guids and Event an integer. An empty IsWebhookEvent
            // is read as False.
            var wf_event = new WorkflowEventSetting()
            {
                WorkflowSettingId = new Guid(properties["WorkflowId"].Value),
                ListSettingId = new Guid(properties["SettingId"].Value),
                EventType = int.Parse(properties["Event"].Value),
                IsWebhookEvent = bool.Parse(
                properties["IsWebhookEvent"].Value == "" ? "False" : properties["IsWebhookEvent"].Value),
                WorkflowSetting = workflowSetting,
            };
            // A non-blank ConditionalStartRule is parsed as XML and converted by
            // ConditionalStartRule.Parse; malformed XML throws.
            if (!string.IsNullOrWhiteSpace(properties["ConditionalStartRule"].Value))
            {
                if (properties["ConditionalStartRule"] != null)
                {
                    if (properties["ConditionalStartRule"].Value != null)
                    {
                        XElement conditionalStartRule = XElement.Parse(properties["ConditionalStartRule"].Value);
                        wf_event.ConditionalStartRule = SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules.ConditionalStartRule.Parse(conditionalStartRule);
                    }
                }
            }
            return wf_event;
        }

        public void AddUpdateWorkflowEventSettings(ISPWorkflowEventSetting workflowEventSetting)
        {
            if (workflowEventSetting == null)
            {
                throw new ArgumentNullException("workflowEventSetting");
            }
            // Creates an event row for the setting's workflow. The list setting id and workflow id
            // come from the attached WorkflowSetting, which must be set.
            Dictionary<string, string> inputProperities = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "SettingId", workflowEventSetting.WorkflowSetting.ListSettingId.ToString() },
                { "WorkflowId", workflowEventSetting.WorkflowSetting.Id.ToString() },
                { "Event", workflowEventSetting.EventType.ToString() },
                { "IsWebhookEvent", workflowEventSetting.IsWebhookEvent.ToString() }
            };

            // ConditionalStartRule is sent only when present, as the text of its XML form.
            if (workflowEventSetting.ConditionalStartRule != null)
            {
                inputProperities.Add("ConditionalStartRule", workflowEventSetting.ConditionalStartRule.ToXElement().ToString());
            }
            ExecuteRead("SharePointIntegrationWorkflowEvent_SharePoint_Integration", "Create", inputProperities);
        }
        #endregion

        #region DB Helpers
        private Dac CreateDac()
        {
            // Each call returns a new Dac on the HostserverDB connection name, and every caller
            // disposes it with using.
            return new Dac(_provider, "HostserverDB");
        }

        internal string GetRootWebUrlFromSQL(string siteURL)
        {
            using (Dac dac = CreateDac())
            {
                // Reads the RootSiteUrl setting for a site URL. Null or blank results become the
                // empty string, which callers treat as a site that is not integrated.
                string rootWebURL = dac.ExecuteScalar<string>("[Integration].[ProcessGetSharePointGeneralSettingByTypeAndSiteURL]", "SiteURL", siteURL, "Type", "RootSiteUrl");
                if (string.IsNullOrWhiteSpace(rootWebURL))
                {
                    return string.Empty;
                }
                return rootWebURL;
            }
        }
        #endregion

        private string GetRootWebURL(string siteUrl)
        {
            // Entries are keyed by the site URL without its trailing slash and upper-cased, so
            // /Sites/A/ and /sites/a share one entry. The database still sees the original casing.
            string webUrl = siteUrl.TrimEnd('/').ToUpperInvariant();
            if (_cacheManagement.RootWebURLCache[webUrl] != null)
            {
                return _cacheManagement.RootWebURLCache[webUrl];
            }
            string result = GetRootWebUrlFromSQL(siteUrl.TrimEnd('/'));
            // Empty results are cached too, so a site without a root web stays empty until
            // RootWebURLCache is cleared for a server or site item.
            if (_cacheManagement.RootWebURLCache[webUrl] == null)
            {
                _cacheManagement.RootWebURLCache.Add(webUrl, result);
            }
            return result;
        }

        private ISPList ConstructISPList(string serverURL, string siteRelativeUrl, string listTitle)
        {
            // Joins the server and relative site into a site URL before building the list.
            string tdSite = Helper.GenerateServerSiteKey(serverURL, siteRelativeUrl);
            return ConstructISPList(tdSite, listTitle);
        }

        private ISPList ConstructISPList(string siteUrl, string listTitle, Guid listId)
        {

            // Builds the list as below, then sets its Id. The lookup inside still runs by title.
            ISPList list = ConstructISPList(siteUrl, listTitle);
            list.Id = listId;
            return list;
        }

        /// <summary>
        /// Builds a list object from a site URL: site and server from the URL, root web from the
        /// cached database lookup. With the flag on, which is the default, a lookup by id or title
        /// fills EntityTypeName and RelativeURL when the list is found; otherwise they stay unset.
        /// Title is always the given text.
        /// </summary>
        private ISPList ConstructISPList(string siteUrl, string listTitle, bool populateList_EntityTypeName_RelativeURL = true)
        {
            ISPList list = new SPList();
            ISPSite site = new SPSite();
            ISPServer server = new SPServer();
            site.RootWebURL = GetRootWebURL(siteUrl);
            site.URL = siteUrl;
            site.RelativePath = Helper.GetSiteRelativeURL(siteUrl);
            server.URL = Helper.GetSiteHost(siteUrl);
            site.Server = server;
            if (populateList_EntityTypeName_RelativeURL)
            {
                ISPList dblist = null;
                Guid listIdGuid;
                if (Guid.TryParse(listTitle, out listIdGuid))
                {
                    dblist = GetListById(listIdGuid, siteUrl);
                }
                else
                {
                    dblist = GetListByTitle(listTitle, siteUrl);
                }
                if (dblist != null)
                {
                    list.EntityTypeName = dblist.EntityTypeName;
                    list.RelativeURL = dblist.RelativeURL;
                }
            }
            list.Title = listTitle;
            list.Site = site;
            return list;
        }

        private SmartObjectClientServer GetSmartObjectClient(string connectionString)
        {
            // Opens a new connection with the given string and impersonates the current session
            // owner by FQN. Caching inside the client is turned off. The caller owns the
            // connection and both callers dispose it with using.
            SmartObjectClientServer client = new SmartObjectClientServer();
            client.CreateConnection();
            client.Connection.Open(connectionString);
            this.ImpersonateUser(client.Connection, _serverMarshaling.GetSessionManagerContext().CurrentSessionOwner.FQN);
            client.UseSmartObjectCaching = false;
            return client;
        }

        internal SmartObject GetSmartObject(string name)
        {
            // A cache hit hands out a deep clone, so setting the method and property values on it
            // does not change the cached definition.
            SmartObject mgmtSO = _cacheManagement.ManagementSmartObjectCache[name];
            if (mgmtSO != null)
            {
                return mgmtSO.DeepClone() as SmartObject;
            }

            SmartObjectClientServer client = this.GetSmartObjectClient(SessionConnectionString);
            using (client.Connection)
            {
                SmartObject soData = client.GetSmartObject(name);
                // The server's copy goes to the caller and a clone is cached, so later callers
                // start from an untouched definition.
                SmartObject smartObject = soData.DeepClone() as SmartObject;
                _cacheManagement.ManagementSmartObjectCache.Add(name, smartObject);
                return soData;
            }
        }

        private static void ClearInputProperties(PropertyReferenceCollection propertyReferenceCollection)
        {
            // Resets every value in the collection to null. Each item is cast to SmartProperty,
            // and any other item type makes the cast throw.
            foreach (object obj in propertyReferenceCollection)
            {
                ((SmartProperty)obj).Value = null;
            }
        }

        /// <summary>
        /// Runs a single-object method. It loads the definition, selects the method, clears stored
        /// and method values so nothing carries over from an earlier call, sets the inputs by name
        /// and executes with ExecuteScalar on a new connection. A failed definition load is logged
        /// and returns null. A SmartObjectException is logged when the helper yields a message,
        /// then rethrown.
        /// </summary>
        private SmartObject ExecuteRead(string smartObjectName, string smartObjectMethod, Dictionary<string, string> inputProperties)
        {
            try
            {
                SmartObject smartObject = null;
                try
                {
                    smartObject = GetSmartObject(smartObjectName);
                }
                catch (Exception ex)
                {
                    _logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", ex.Message);
                    // A null result here means callers that read properties must check for null,
                    // as GetListInternal and GetSharePointListFormURLs do.
                    return null;
                }

                smartObject.MethodToExecute = smartObjectMethod;
                smartObject.ClearPropertyValues();
                SmartMethod smartObjectMethod2 = smartObject.Methods[smartObjectMethod];
                DataService.ClearInputProperties(smartObjectMethod2.InputProperties);
                DataService.ClearInputProperties(smartObjectMethod2.ReturnProperties);
                if (inputProperties != null)
                {
                    foreach (KeyValuePair<string, string> keyValuePair in inputProperties)
                    {
                        smartObject.Methods[smartObjectMethod].InputProperties[keyValuePair.Key].Value = keyValuePair.Value;
                    }
                }

                SmartObjectClientServer client = this.GetSmartObjectClient(SessionConnectionString);
                using (client.Connection)
                {
                    return client.ExecuteScalar(smartObject);
                }
            }
            catch (SmartObjectException ex2)
            {
                string errorMessage = Helper.HandleSmartObjectException(ex2, false, true);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    _logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", errorMessage);
                }
                throw;
            }
        }

        /// <summary>
        /// List counterpart of ExecuteRead. A failed definition load is logged and returns null.
        /// The method must be a list method, or SmartObjectMethodNotFoundException is thrown.
        /// Execution errors are not caught here, so they reach the caller unlogged.
        /// </summary>
        private SmartObjectList ExecuteList(string smartObjectName, string smartObjectMethod, Dictionary<string, string> inputProperties, Filter filter, Dictionary<string, OrderByDirection> orderBy = null)
        {
            SmartObject smartObject = null;
            try
            {
                smartObject = GetSmartObject(smartObjectName);
            }
            catch (Exception ex)
            {
                _logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", ex.Message);
                return null;
            }
            if (!(smartObject.ListMethods.Contains(smartObjectMethod)))
            {
                throw new SmartObjectMethodNotFoundException(Resources.methodNotFound);
            }
            smartObject.MethodToExecute = smartObjectMethod;
            smartObject.ClearPropertyValues();
            SmartListMethod listMethod = smartObject.ListMethods[smartObjectMethod];
            ClearInputProperties(listMethod.InputProperties);
            ClearInputProperties(listMethod.ReturnProperties);
            if (inputProperties != null)
            {
                foreach (KeyValuePair<string, string> item in inputProperties)
                {
                    smartObject.ListMethods[smartObjectMethod].InputProperties[item.Key].Value = item.Value;
                }
            }
            if (orderBy != null)
            {
                foreach (KeyValuePair<string, OrderByDirection> orderByItem in orderBy)
                {
                    // Each order-by key must name a SmartObject property, or ArgumentException is
                    // thrown. An ordering already present for that key is not added again.
                    if (smartObject.Properties.GetIndexbyName(orderByItem.Key) == -1)
                    {
                        throw new ArgumentException("SmartObject property not found.", orderByItem.Key);
                    }

                    if (!smartObject.ListMethods[smartObjectMethod].OrderBy.Where(x => x.Key.ToString().Equals(orderByItem.Key)).Any())
                    {
                        smartObject.ListMethods[smartObjectMethod].OrderBy.Add(smartObject.Properties[orderByItem.Key], orderByItem.Value);
                    }
                }
            }
            if (filter != null)
            {

                // The given filter replaces any filter on the method. A null filter leaves
                // whatever the cloned definition had.
                smartObject.ListMethods[smartObjectMethod].Filter = filter;
            }
            SmartObjectClientServer client = this.GetSmartObjectClient(SessionConnectionString);
            using (client.Connection)
            {
                return client.ExecuteList(smartObject);
            }
        }

        private static string ConvertListTemplate(string listTemplate)
        {
            return "Custom List";
        }

        internal void ImpersonateUser(BaseAPIConnection connection, string userFqn)
        {
            // Calls the connection's non-public ImpersonateInternal method through reflection. It
            // passes the user FQN, the UserRequested value of ImpersonationType from the
            // connection's own assembly, and true. The enum name is parsed case-insensitively.
            var assembly = Assembly.GetAssembly(connection.GetType());
            var methodInfo = typeof(BaseAPIConnection).GetMethod("ImpersonateInternal", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
            var impersonateType = Enum.Parse(assembly.GetType("SourceCode.Hosting.Client.BaseAPI.ImpersonationType"), "UserRequested", true);
            methodInfo.Invoke(connection, new object[] { userFqn, impersonateType, true });
        }

        public void ClearCache()
        {
            // Clears every cache in CacheManagement and this instance's record of lists whose
            // fields were fetched.
            _cacheManagement.ClearCache();
            _SPBrokerFieldListCacheList.Clear();
        }

        /// <summary>
        /// Clears caches selectively by the item's type: fields, lists and libraries, list
        /// settings, workflow and event settings, or server and site data. For fields and lists,
        /// the name * clears the whole group, and a specific name removes its key when server and
        /// site are given, plus list title for fields. Any exception is logged and everything in
        /// CacheManagement is cleared instead.
        /// </summary>
        public void ClearCache(ITypedItem item)
        {
            try
            {
                TypeRef typeRef;
                Dictionary<string, string> hashTable = Helper.ExtractObjects(item, out typeRef);
                // When no type can be extracted, every cache is left as it is, including the
                // record of fetched field lists.
                if (typeRef == null)
                    return;

                if (typeRef.Equals(Helper.BaseTypes.FieldItemTypeBase))
                {
                    string proposedFKey;
                    if (item.Name.Equals("*"))
                    {
                        _cacheManagement.FieldCache.Clear();
                        _cacheManagement.FieldFindAllCache.Clear();
                        _cacheManagement.FieldMetaData.Clear();
                    }
                    else
                    {
                        // Absent values become empty strings. A field key is removed only when
                        // server, site and list title are all non-blank.
                        string serverURL = hashTable["ServerURL"] == null ? string.Empty : hashTable["ServerURL"];
                        string siteURL = hashTable["SiteURL"] == null ? string.Empty : hashTable["SiteURL"];
                        string listTitle = hashTable["ListTitle"] == null ? string.Empty : hashTable["ListTitle"];
                        if (!(string.IsNullOrWhiteSpace(serverURL)) && !string.IsNullOrWhiteSpace(siteURL) && !(string.IsNullOrWhiteSpace(listTitle)))
                        {
                            proposedFKey = Helper.GenerateServerSiteListFieldKey(serverURL, siteURL, listTitle, item.Name, false).ToUpperInvariant();
                            if (!proposedFKey.Equals("notFound".ToUpperInvariant()))
                            {
                                _cacheManagement.FieldCache.Remove(proposedFKey);
                                _cacheManagement.FieldFindAllCache.Remove(proposedFKey);
                                _cacheManagement.FieldMetaData.Remove(proposedFKey);
                            }
                        }
                    }
                }

                if (typeRef.Equals(Helper.BaseTypes.ListItemTypeBase))
                {
                    string proposedLKey;
                    if (item.Name.Equals("*"))
                    {
                        _cacheManagement.ListNullCache.Clear();
                        _cacheManagement.ListCache.Clear();
                        _cacheManagement.ListFindAllCache.Clear();
                        _cacheManagement.ListFormURLCache.Clear();
                        _cacheManagement.DocumentLibNullCache.Clear();
                        _cacheManagement.DocumentLibCache.Clear();
                        _cacheManagement.DocumentLibFindAllCache.Clear();
                    }
                    else
                    {
                        string serverURL = hashTable["ServerURL"] == null ? string.Empty : hashTable["ServerURL"];
                        string siteURL = hashTable["SiteURL"] == null ? string.Empty : hashTable["SiteURL"];
                        // A list key is removed only when server and site are both non-blank. The
                        // same key is removed from the list, library and form URL caches alike.
                        if (!(string.IsNullOrWhiteSpace(serverURL)) && !string.IsNullOrWhiteSpace(siteURL))
                        {
                            proposedLKey = Helper.GenerateServerSiteListKey(serverURL, siteURL, item.Name, false).ToUpperInvariant();
                            if (!proposedLKey.Equals("notFound".ToUpperInvariant()))
                            {
                                _cacheManagement.ListNullCache.Remove(proposedLKey);
                                _cacheManagement.ListCache.Remove(proposedLKey);
                                _cacheManagement.ListFindAllCache.Remove(proposedLKey);
                                _cacheManagement.ListFormURLCache.Remove(proposedLKey);
                                _cacheManagement.DocumentLibNullCache.Remove(proposedLKey);
                                _cacheManagement.DocumentLibCache.Remove(proposedLKey);
                                _cacheManagement.DocumentLibFindAllCache.Remove(proposedLKey);
                            }
                        }
                    }
                }

                if (typeRef.Equals(Helper.BaseTypes.ListSettingItemTypeBase))
                {
                    // List settings are cached under several keys, so any list setting change
                    // clears the whole cache.
                    _cacheManagement.ListSettingCache.Clear();
                }

                if (typeRef.Equals(Helper.BaseTypes.WorkflowSettingItemTypeBase) ||
                    typeRef.Equals(Helper.BaseTypes.WorkflowEventSettingItemTypeBase))
                {
                    // Workflow and event setting changes both clear the whole workflow setting
                    // cache, which is keyed by name only.
                    _cacheManagement.WorkflowSettingCache.Clear();
                }
                // Server and site changes drop everything built during discovery: servers,
                // remembered server misses, instance site URLs, sites, integrated settings and
                // root web URLs.
                if (typeRef.Equals(Helper.BaseTypes.ServerItemTypeBase) || typeRef.Equals(Helper.BaseTypes.SiteItemTypeBase))
                {
                    _cacheManagement.ServerCache.Clear();
                    _cacheManagement.ServerNullCache.Clear();
                    _cacheManagement.ServiceInstanceSiteCache.Clear();
                    _cacheManagement.SiteCache.Clear();
                    _cacheManagement.NormalizedGeneralSettingsCache.Clear();
                    _cacheManagement.RootWebURLCache.Clear();
                }
                // Every item with a known type also resets the fetched-field-list record, so the
                // next field query asks for a rebuild.
                _SPBrokerFieldListCacheList.Clear();
            }
            catch (Exception ex)
            {
                // A failed selective clear falls back to clearing all CacheManagement caches, so
                // no partly cleared state remains there.
                _logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", ex.Message);
                _cacheManagement.ClearCache();
            }
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion
    }
}
