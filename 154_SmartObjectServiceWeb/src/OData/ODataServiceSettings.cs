using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Web.Http;
using System.Web.Mvc;
using SmartObjectService.Web.DataContexts;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.DataContexts;

namespace SmartObjectService.Web.OData
{
    /// <summary>
    /// The OData settings class to control publishing and other meta-data operations
    /// </summary>
    /// <remarks>
    /// You must declare the settings in the consuming assembly
    /// Otherwise you will get a TypeLoadException
    /// Because inheriting from a class in this assembly causes the CLR to look
    /// for the base in the consuming assembly.  
    /// </remarks>
    public class ODataServiceSettings : ISmartObjectSettingsContext, ISettingsContext
    {
        #region Constant Data Members

        /// <summary>
        /// The name of the field that contains the identifier of the OData setting
        /// </summary>
        internal const string SettingNameField = "Name";

        /// <summary>
        /// The name of the field that contains the value of the OData setting
        /// </summary>
        internal const string SettingValueField = "Value";

        /// <summary>
        /// The component setting that enables or disables the OData API
        /// </summary>
        internal const string ODataSettingEnable = "ENABLE";

        /// <summary>
        /// The component setting that identifies the behaviour of the engine in terms of what
        /// Smart Objects are to be published as entity sets.
        /// </summary>
        internal const string ODataSettingPublishSmartObjects = "PUBLISH_SMARTOBJECTS";

        /// <summary>
        /// The component setting that identifies whether paging is enabled or disabled
        /// </summary>
        internal const string ODataSettingPagingEnabled = "PAGING";

        /// <summary>
        /// The component setting that identifies the size of the pages if page is enabled
        /// </summary>
        internal const string ODataSettingPageSizeEnabled = "PAGE_SIZE";

        /// <summary>
        /// The name of a field that represents the Smart Object guid.  
        /// </summary>
        public const string SmartObjectGuidField = "SmartObjectGUID";

        /// <summary>
        /// The name of a SmartObject 'default' method.
        /// </summary>
        internal const string SmartObjectDefaultMethodField = "SmartObjectDefaultMethod";

        /// <summary>
        /// The name of a SmartObject 'method'.
        /// </summary>
        internal const string SmartObjectMethodField = "SmartObjectMethod";

        /// <summary>
        /// The name of a SmartObject 'first field key'.
        /// </summary>
        internal const string SmartObjectFirstFieldKey = "SmartObjectFirstFieldKey";

        /// <summary>
        /// The name of a SmartObject 'primary key'.
        /// </summary>
        /// <remarks>
        /// NOTE: In SmartObject terms there is no such thing as a primary key, because it's
        /// really supposed to be a **Display** value.  The OData model requires a primary
        /// key for an entity and serves the purpose of keeping the EF API happy when it turns
        /// on change tracking and the like.  
        /// </remarks>
        internal const string SmartObjectPrimaryKey = "SmartObjectPrimaryKey";

        /// <summary>
        /// The name of a SmartObject 'Include' flag.
        /// </summary>
        internal const string ODataIsIncludedField = "ODataIsIncluded";

        /// <summary>
        /// The name of a SmartObject 'Exclude' flag.
        /// </summary>
        internal const string ODataIsExcludedField = "ODataIsExcluded";

        /// <summary>
        /// The default value for page size
        /// </summary>
        internal const int DefaultPageSize = 1000;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs the OData service settings instance
        /// </summary>
        /// <param name="prefix">The OData name space prefix</param>
        /// <param name="serverContext">The Smart Object Server Context - in this parameter
        /// so we do not have to use the Dependency resolver below; to aid unit testing</param>
        internal ODataServiceSettings(string prefix, ISmartObjectServerContext serverContext)
            : this(prefix, serverContext, SourceCode.Web.Api.Common.Utils.Resolve<IApplicationCache>())
        {
           
        }

        /// <summary>
        /// Constructs the OData service settings instance
        /// </summary>
        /// <param name="prefix">The OData name space prefix</param>
        /// <param name="serverContext">The Smart Object Server Context - in this parameter
        /// so we do not have to use the Dependency resolver below; to aid unit testing</param>
        /// <param name="cache">The application cache service.  Can be null</param>
        /// <remarks>
        /// This constructor is designed for testing so we can inject a cache without
        /// referencing the dependency resolver mechanism.
        /// </remarks>
        internal ODataServiceSettings(string prefix, ISmartObjectServerContext serverContext, IApplicationCache cache)
        {
            // The cache is stored before the lookup and reload below, because ReLoad hands it to
            // the settings reload; it may be null when the resolver registers no cache.
            _cache = cache;

            // The Web API resolver is tried first and MVC's resolver is the fallback. The `as
            // SmartObjectSettingsContext` cast yields null when the Web API registration is some
            // other implementation of the interface, which also sends the lookup to MVC.
            _realServiceSettings = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof (ISmartObjectSettingsContext)) as SmartObjectSettingsContext ??
                DependencyResolver.Current.GetService<ISmartObjectSettingsContext>();

            // The settings are refreshed once at construction, so the first property read already
            // sees the stored settings rather than stale ones.
            ReLoad();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Reloads the OData settings instance migrating it from the application setting
        /// store after API and component settings have changed
        /// </summary>
        public void ReLoad()
        {
            // This reloads through the static SmartObjectSettingsContext.Reload with the cache,
            // not through the resolved instance, so every holder of the shared settings observes
            // the change.
            SmartObjectSettingsContext.Reload(_cache);
        }

        #endregion

        #region ISmartObjectSettingsContext Implementation

        /// <summary>
        /// Get the name space for the Smart Object Service
        /// </summary>
        public string ApplicationName { get { return _realServiceSettings.ApplicationName; } }

        /// <summary>
        /// Gets or sets the OAuth settings of the service.
        /// </summary>
        public SourceCode.Web.Api.Common.DataContexts.OAuthSettings OAuth
        {
            // Every setting here is a pass-through to the resolved settings instance, and setters
            // write into that shared object rather than into this wrapper, so a change is visible
            // to all users of it.
            get { return _realServiceSettings.OAuth; }
            set { _realServiceSettings.OAuth = value; }
        }

        /// <summary>
        /// Enables or disables the web api prefix within IIS
        /// </summary>
        /// <remarks>
        /// All items within the OData Agent should check this property.  Wrap routines in 
        /// a switch statement to check the property - do not redirect away from the Agent
        /// at this point, or if disabled, the service will be able to call into the OData 
        /// Agent bypassing the routing.  
        /// </remarks>
        public bool IsEnabled
        {
            // When this is false, callers inside the agent must check it themselves, as the
            // remarks above explain; this property only reports the shared flag and does not stop
            // any request.
            get { return _realServiceSettings.IsEnabled; }
            set { _realServiceSettings.IsEnabled = value; }
        }

        /// <summary>
        /// Gets the CORS policy framework
        /// </summary>
        public SourceCode.Web.Api.Common.DataContexts.ApiCorsSettings CorsSettings { get { return _realServiceSettings.CorsSettings; } }

        /// <summary>
        /// Reloads the object with fresh settings from the data context
        /// </summary>
        /// <param name="dataContext">The data context to source the settings from.</param>
        public void Reload(IDataContext dataContext) { ReLoad(); }

        /// <summary>
        /// Describes the behaviour of the OData agent in terms of what Smart Objects
        /// are exposed to the client and what Smart Objects are not.
        /// </summary>
        /// <remarks>Default is NONE</remarks>
        public PublishSmartObjects PublishSmartObjects
        {
            // Which objects are published depends on this mode together with SmartObjectsFilter;
            // both values live in the shared settings instance.
            get { return _realServiceSettings.PublishSmartObjects; }
            set { _realServiceSettings.PublishSmartObjects = value; }
        }

        /// <summary>
        /// Gets or sets the smart objects that should or should not be included
        /// </summary>
        public IList<Guid> SmartObjectsFilter
        {
            // The list is returned by reference, so adding to or removing from it changes the
            // shared settings directly.
            get { return _realServiceSettings.SmartObjectsFilter; }
            set { _realServiceSettings.SmartObjectsFilter = value; }
        }

        /// <summary>
        /// The configured Smart Object List methods
        /// </summary>
        public IDictionary<Guid, string> ConfiguredSmartObjectListMethods { get { return _realServiceSettings.ConfiguredSmartObjectListMethods; } }

        /// <summary>
        /// The configured Smart Object primary keys
        /// </summary>
        public IDictionary<Guid, string> PrimaryKeys { get { return _realServiceSettings.PrimaryKeys; } }

        /// <summary>
        /// Gets or sets the size of the pages if presentation is set to paged.
        /// </summary>
        public int PageSize
        {
            // No range check is made here, so a zero or negative size is passed on unchanged;
            // DefaultPageSize above is 1000.
            get { return _realServiceSettings.PageSize; }
            set { _realServiceSettings.PageSize = value; }
        }

        /// <summary>
        /// Gets or sets a boolean value indicating whether paging is enabled
        /// </summary>
        public bool PagingEnabled
        {
            // Paging and page size are stored separately, so a page size can be held while paging
            // is off.
            get { return _realServiceSettings.PagingEnabled; }
            set { _realServiceSettings.PagingEnabled = value; }
        }

        /// <summary>
        /// The Smart Object Facades
        /// </summary>
        public IDictionary<Guid, SourceCode.Web.Api.Common.Interfaces.ISmartObjectFacade> SmartObjects
        {
            // The facade map is keyed by SmartObject Guid, and replacing it swaps the whole shared
            // dictionary.
            get { return _realServiceSettings.SmartObjects; }
            set { _realServiceSettings.SmartObjects = value; }
        }

        #endregion

        #region Private Data Members

        /// <summary>
        /// The real Smart Object settings instance
        /// </summary>
        private ISmartObjectSettingsContext _realServiceSettings;

        /// <summary>
        /// The application cache
        /// </summary>
        private IApplicationCache _cache;

        #endregion
    }
}
