/*
 * Exposes SmartObject service settings by forwarding each property to a settings instance resolved
 * from the Web API dependency resolver, or from the MVC resolver when that gives nothing usable.
 * The cache comes from the caller or from Utils.Resolve. The constructor stores the cache before
 * it triggers a reload, because ReLoad and Reload(IDataContext) both hand that cache to the static
 * SmartObjectSettingsContext.Reload. The constants name setting keys and SmartObject field keys,
 * and set a default page size.
 */
namespace SmartObjectService.Web.OData
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Http;

    using SourceCode.Web.Api.Common;

    using SmartObjectService.Web.DataContexts;
    using SourceCode.Web.Api.Common.DataContexts;
    using SourceCode.Web.Api.Common.Caching;
    using SourceCode.Web.Api.Common.Interfaces;

    public class ODataServiceSettings : ISmartObjectSettingsContext
    {
        #region Internal consts

        internal const string SettingNameField = "Name";
        internal const string SettingValueField = "Value";

        internal const string ODataSettingEnable = "ENABLE";
        internal const string ODataSettingPublishSmartObjects = "PUBLISH_SMARTOBJECTS";
        internal const string ODataSettingPagingEnabled = "PAGING";
        internal const string ODataSettingPageSizeEnabled = "PAGE_SIZE";

        public const string SmartObjectGuidField = "SmartObjectGUID";
        internal const string SmartObjectDefaultMethodField = "SmartObjectDefaultMethod";
        internal const string SmartObjectMethodField = "SmartObjectMethod";
        internal const string SmartObjectFirstFieldKey = "SmartObjectFirstFieldKey";
        internal const string SmartObjectPrimaryKey = "SmartObjectPrimaryKey";
        internal const string ODataIsIncludedField = "ODataIsIncluded";
        internal const string ODataIsExcludedField = "ODataIsExcluded";

        internal const int DefaultPageSize = 1000;

        #endregion Internal consts

        /// <summary>
        /// This is the single instance that every property here reads from and writes to. In the
        /// shown code it is assigned only in the constructor.
        /// </summary>
        private ISmartObjectSettingsContext _realServiceSettings;
        /// <summary>
        /// This is the cache passed to the static reload. It has to be assigned before ReLoad runs.
        /// </summary>
        private IApplicationCache _cache;

        public string ApplicationName => _realServiceSettings.ApplicationName;

        #region Implementation of ISmartObjectSettingsContext

        /// <summary>
        /// These properties hold no state of their own. Getters and setters go straight through to
        /// the wrapped instance, so changes are visible to anything else holding it.
        /// </summary>
        public OAuthSettings OAuth
        {
            get => _realServiceSettings.OAuth;
            set => _realServiceSettings.OAuth = value;
        }

        public bool IsEnabled
        {
            get => _realServiceSettings.IsEnabled;
            set => _realServiceSettings.IsEnabled = value;
        }
        public ApiCorsSettings CorsSettings => _realServiceSettings.CorsSettings;
        /// <summary>
        /// The dataContext argument is ignored. The reload always uses the cache stored at
        /// construction.
        /// </summary>
        public void Reload(IDataContext dataContext)
        {
            ReLoad();
        }

        public PublishSmartObjects PublishSmartObjects
        {
            get => _realServiceSettings.PublishSmartObjects;
            set => _realServiceSettings.PublishSmartObjects = value;
        }

        public IList<Guid> SmartObjectsFilter
        {
            get => _realServiceSettings.SmartObjectsFilter;
            set => _realServiceSettings.SmartObjectsFilter = value;
        }

        public IDictionary<Guid, string> ConfiguredSmartObjectListMethods => _realServiceSettings.ConfiguredSmartObjectListMethods;

        public IDictionary<Guid, string> PrimaryKeys => _realServiceSettings.PrimaryKeys;

        public int PageSize
        {
            get => _realServiceSettings.PageSize;
            set => _realServiceSettings.PageSize = value;
        }

        public bool PagingEnabled
        {
            get => _realServiceSettings.PagingEnabled;
            set => _realServiceSettings.PagingEnabled = value;
        }



        public IDictionary<Guid, ISmartObjectFacade> SmartObjects
        {
            get => _realServiceSettings.SmartObjects;
            set => _realServiceSettings.SmartObjects = value;
        }

        #endregion

        /// <summary>
        /// Takes the cache from Utils.Resolve and defers all other work to the three-argument
        /// constructor.
        /// </summary>
        internal ODataServiceSettings(string prefix, ISmartObjectServerContext serverContext) :
            this(prefix, serverContext, Utils.Resolve<IApplicationCache>())
        {
        }

        internal ODataServiceSettings(string prefix, ISmartObjectServerContext serverContext, IApplicationCache cache)
        {
            _cache = cache;
            // The Web API resolver is tried first. Its result is cast with as to
            // SmartObjectSettingsContext, so any other implementation, or none, becomes null and
            // falls through to the MVC resolver.
            _realServiceSettings = (GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectSettingsContext)) as SmartObjectSettingsContext) ??
                                   System.Web.Mvc.DependencyResolverExtensions.GetService<ISmartObjectSettingsContext>(System.Web.Mvc.DependencyResolver.Current);
            // Runs last, once _cache is set, because ReLoad passes that cache on.
            ReLoad();
        }

        /// <summary>
        /// Reloads settings
        /// </summary>
        public void ReLoad()
        {
            // Calls a static reload with the stored cache. It invokes no method on the wrapped
            // instance.
            SmartObjectSettingsContext.Reload(_cache);
        }

        public bool Reload(IApplicationCache currentCache, IApplicationCache deltaCache)
        {
            throw new NotImplementedException();
        }
    }
}
