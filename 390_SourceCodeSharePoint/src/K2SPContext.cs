/*
 * Holds one set of SharePoint objects (site, web, list, user, item, folder, feature, workflow,
 * content type) together with the farm's Central Administration site and web, so that callers can
 * work against a single shared context. An initializer fills it first: from SPContext.Current,
 * from a URL, through a system-account token, or by pointing the current site and web at Central
 * Administration. Failures in the admin lookup are logged as warnings instead of being thrown. The
 * lookup helpers then read the current web or site, while the static helpers read
 * SPContext.Current or a given SPWeb directly. Dispose releases the current site and web only when
 * this object opened them, and releases the admin site and web whenever they are set.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Threading;
using Microsoft.SharePoint.Administration;
using System.Web;
using System.Security.Principal;
using Microsoft.SharePoint.Workflow;
using SourceCode.SharePoint.Utilities;


namespace SourceCode.SharePoint
{
    /// <summary>
    /// Open and set a context for making requests
    /// </summary>
    public class K2SPContext : IDisposable
    {
        /// <summary>
        /// Only NewConnection and the IsConnected setter change this flag; nothing else in this
        /// class reads it.
        /// </summary>
        private bool _isConnected = false;
        private SPSite _currentSPSite = null;
        private SPWeb _currentSPWeb = null;
        private SPList _currentSPList = null;
        private SPUser _currentSPUser = null;
        private SPListItem _currentSPListItem = null;
        private SPFolder _currentSPFolder = null;
        private SPFeatureDefinition _currentFarmSPFeatureDef = null;
        private SPFeature _currentSiteSPFeature = null;
        private SPWorkflowAssociation _currentWFAssociation = null;
        private SPWorkflowTemplate _currentWFTemplate = null;
        private SPWorkflow _currentSPWorkflow = null;
        private SPContentType _currentSPContentType = null;
        /// <summary>
        /// Starts empty and is filled only when the admin web application lookup succeeds.
        /// IsFarmContext treats an empty value as meaning the current site is not Central
        /// Administration.
        /// </summary>
        private string _adminSiteURL = "";
        private SPFarm _farm = null;
        private SPAdministrationWebApplication _adminWebApp = null;
        private SPSite _adminSPSite=null;
        private SPWeb _adminSPWeb;
        /// <summary>
        /// Set to true by the initializers that construct their own SPSite and open their own webs.
        /// Dispose checks this flag, so a site or web taken from SPContext.Current or from
        /// GetFeatureContext is left alone.
        /// </summary>
        private bool _managedObjects =false;
        /// <summary>
        /// Makes Dispose run only once; later calls do nothing.
        /// </summary>
        private bool _isDisposed;

        public bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }
        /// <summary>
        /// Assigning through this setter leaves _managedObjects unchanged, so whether Dispose
        /// releases the assigned site depends on which initializer ran before.
        /// </summary>
        public SPSite Site
        {
            get { return _currentSPSite; }
            set { _currentSPSite = value; }
        }

        public SPWeb Web
        {
            get { return _currentSPWeb; }
            set { _currentSPWeb = value; }
        }

        public SPList List
        {
            get { return _currentSPList; }
            set { _currentSPList = value; }
        }

        public SPContentType ContentType
        {
            get { return _currentSPContentType; }
            set { _currentSPContentType = value; }
        }

        public SPUser User
        {
            get { return _currentSPUser; }
            set { _currentSPUser = value; }
        }

        public SPListItem ListItem
        {
            get { return _currentSPListItem; }
            set { _currentSPListItem = value; }
        }

        public SPFolder Folder
        {
            get { return _currentSPFolder; }
            set { _currentSPFolder = value; }
        }

        public SPFeatureDefinition FarmFeatureDefinition
        {
            get { return _currentFarmSPFeatureDef; }
            set { _currentFarmSPFeatureDef = value; }
        }

        public SPFeature SiteFeature
        {
            get { return _currentSiteSPFeature; }
            set { _currentSiteSPFeature = value; }
        }

        public SPWorkflowAssociation WorkflowAssociation
        {
            get { return _currentWFAssociation; }
            set { _currentWFAssociation = value; }
        }

        public SPWorkflowTemplate WorkflowTemplate
        {
            get { return _currentWFTemplate; }
            set { _currentWFTemplate = value; }
        }

        public SPWorkflow Workflow
        {
            get { return _currentSPWorkflow; }
            set { _currentSPWorkflow = value; }
        }

        //This will be true if the current web is the CS (Central Administration) web
        public bool IsFarmContext
        {
            get
            {
                if (!_adminSiteURL.Equals(""))
                {
                    Uri adminURI = new Uri(_adminSiteURL);
                    Uri currentURI = new Uri(SPContext.Current.Site.Url);
                    if (adminURI.AbsoluteUri == currentURI.AbsoluteUri)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
        }
        //Gets the SPFarm object for the current site
        public SPFarm Farm
        {
            get { return _farm;}
        }

        //Gets the SPAdministrationWebApplication object for the current site
        public SPAdministrationWebApplication AdminWebApp
        {
            get { return _adminWebApp;}
        }

        //Gets the URL for the Farm (CS) web
        public string AdminSiteURL
        {
            get { return _adminSiteURL; }
        }

        //Gets the Farm (CS) Site
        public SPSite AdminSite
        {
            get { return _adminSPSite; }
        }

        //Gets the Farm (CS) Web
        public SPWeb AdminWeb
        {
            get { return _adminSPWeb; }
        }

        //Gets the administration SPWebService
        public SPWebService AdminService
        {
            // Reads the static SPWebService.AdministrationService on every call and does not
            // depend on any initializer having run.
            get { return SPWebService.AdministrationService; }
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="K2SPContext"/> class.
        /// </summary>
        public K2SPContext()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Initializes the context with the information from the current SharePoint context.
        /// </summary>
        public void InitializeContext()
        {
            // Outside a request there is no SPContext, so the site, web and list fields keep their
            // earlier values and only the farm and admin data are filled.
            if (SPContext.Current != null)
            {
                // These objects belong to the request context, and _managedObjects is not set
                // here, so Dispose does not release them.
                _currentSPSite = SPContext.Current.Site;
                _currentSPWeb = SPContext.Current.Web;
                _currentSPList = SPContext.Current.List;
            }
            _farm = SPFarm.Local;
            try
            {
                
                // Each of these four steps can fail. Fields assigned before the failure keep their
                // values; for example, if OpenWeb throws, _adminSPSite is still set and is later
                // disposed by Dispose.
                _adminWebApp = SPAdministrationWebApplication.GetInstanceLocalToFarm(_farm);
                // The response URI of the Default zone gives the Central Administration address as
                // text. IsFarmContext uses the same text later.
                _adminSiteURL = _adminWebApp.GetResponseUri(SPUrlZone.Default).ToString();
                _adminSPSite = new SPSite(_adminSiteURL);
                _adminSPWeb = _adminSPSite.OpenWeb();
            }
            catch
            {
                // The nested try swallows any failure in the logger too, so the admin part of this
                // method never throws to the caller.
                try
                {
                    using (Logger logger = new Logger())
                    {
                        string ex = "K2SPContext.InitializeContext(): Could not initialize admin context, the current user does not seem to be a Farm Administrator.";
                        string moreInfo = string.Empty;
                        // The extra detail is added only when SPFarm.Local returned null;
                        // otherwise the warning ends with a newline and no further text.
                        if (_farm == null)
                        {
                            moreInfo = "SPFarm.Local is null";
                        }
                        logger.LogWarning(LogSourceTypes.K2SharePoint, ex + Environment.NewLine + moreInfo);
                    }
                }
                catch
                {
                    // There is nothing we can do here, just retun nothing. 
                }

            }            
        }

        /// <summary>
        /// Opens its own site and web at the given URL and marks them as owned, then loads the same
        /// admin objects as the parameterless overload.
        /// </summary>
        public void InitializeContext(string siteUrl)
        {
            _currentSPSite = new SPSite(siteUrl);
            // OpenWeb with no arguments opens the web that the constructor URL points to, which
            // need not be the root web.
            _currentSPWeb = _currentSPSite.OpenWeb();
            // Cleared so that a list from an earlier call is not left paired with the newly opened
            // web.
            _currentSPList = null;
            _managedObjects = true;
            _farm = SPFarm.Local;
            try
            {

                _adminWebApp = SPAdministrationWebApplication.GetInstanceLocalToFarm(_farm);
                _adminSiteURL = _adminWebApp.GetResponseUri(SPUrlZone.Default).ToString();
                _adminSPSite = new SPSite(_adminSiteURL);
                _adminSPWeb = _adminSPSite.OpenWeb();
            }
            catch
            {
                try
                {
                    using (Logger logger = new Logger())
                    {
                        string ex = "K2SPContext.InitializeContext(string siteUrl): Could not initialize admin context, the current user does not seem to be a Farm Administrator.";
                        string moreInfo = string.Empty;
                        if (_farm == null)
                        {
                            moreInfo = "SPFarm.Local is null";
                        }
                        logger.LogWarning(LogSourceTypes.K2SharePoint, ex + Environment.NewLine + moreInfo);
                    }
                }
                catch
                {
                    // There is nothing we can do here, just retun nothing. 
                }

            }  
        }

        /// <summary>
        /// Initializes the context with the information from the current SharePoint context and with a site token with more rights
        /// </summary>
        public void InitializeElevatedContext()
        {
            // Without a request context this method changes nothing, so the fields keep whatever
            // they held before.
            if (SPContext.Current != null)
            {
                // A token for the site's system account is taken first. A new site is then opened
                // at the current web's URL with that token, so this site and the web opened from
                // it act as the system account rather than the calling user.
                SPUserToken systemToken = GetSystemToken(SPContext.Current.Site);
                _currentSPSite = new SPSite(SPContext.Current.Web.Url, systemToken);
                _currentSPWeb = _currentSPSite.OpenWeb();
                _managedObjects = true;
            }
        }

        /// <summary>
        /// Initializes the context with the information from the current SharePoint context
        /// </summary>
        /// <param name="siteUrl">The URL to the Sharepoint site/>.</param>
        public void InitializeElevatedContext(string siteUrl)
        {
            // The temporary site exists only to obtain the token and is disposed by the using
            // block before the elevated site is constructed; only the token is kept.
            SPUserToken systemToken = null;
            using (SPSite site = new SPSite(siteUrl))
            {
                systemToken = GetSystemToken(site);
            }
            _currentSPSite = new SPSite(siteUrl, systemToken);
            _currentSPWeb = _currentSPSite.OpenWeb();
            _managedObjects = true;
        }

        /// <summary>
        /// Initializes the admin context with the information from the current SharePoint context.
        /// </summary>
        public void InitializeAdminContext()
        {
            // Unlike the other initializers, this one replaces the current site and web with the
            // admin ones. Its catch block does not guard the logger, so an exception thrown while
            // logging reaches the caller.
            _farm = SPFarm.Local;
            try
            {
                
                _adminWebApp = SPAdministrationWebApplication.GetInstanceLocalToFarm(_farm);
                _adminSiteURL = _adminWebApp.GetResponseUri(SPUrlZone.Default).ToString();
                _adminSPSite = new SPSite(_adminSiteURL);
                _adminSPWeb = _adminSPSite.OpenWeb();
                // After this, the current and admin fields refer to the same site and web objects,
                // and _managedObjects keeps its earlier value.
                _currentSPSite = _adminSPSite;
                _currentSPWeb = _adminSPWeb;
            }
            catch
            {
                using (Logger logger = new Logger())
                {
                    string ex = "K2SPContext.InitializeAdminContext(): Could not initialize admin context, the current user does not seem to be a Farm Administrator.";
                    string moreInfo = string.Empty;
                    if (_farm == null)
                    {
                        moreInfo = "SPFarm.Local is null";
                    }
                    logger.LogWarning(LogSourceTypes.K2SharePoint, ex + Environment.NewLine + moreInfo);
                }
            }            
        }

        /// <summary>
        /// Create a connection to a given URL.
        /// </summary>
        /// <param name="ServerURL">The server URL.</param>
        public void NewConnection(string ServerURL)
        {
            // Objects opened here are marked as managed, so Dispose releases this site and its
            // root web.
            Site = new SPSite(ServerURL);
            Web = Site.RootWeb;
            _managedObjects = true;
            // This is the only method in the class that sets the connected flag to true.
            _isConnected = true;
        }

        /// <summary>
        /// Creates a the new site.
        /// </summary>
        /// <param name="Title">The title.</param>
        /// <param name="Description">The description.</param>
        /// <param name="URL">The URL.</param>
        /// <param name="UseUniquePermissions">if set to <c>true</c> [use unique permissions].</param>
        /// <param name="WebTemplate">The web template.</param>
        public void CreateNewSite(string Title, string Description, string URL,
            bool UseUniquePermissions, SPWebTemplate WebTemplate)
        {
            //Adds a new website that is using the specified WebTemplate            
            _currentSPWeb.Webs.Add(URL, Title, Description, 1033, WebTemplate,
            UseUniquePermissions,false).Dispose();
        }

        /// <summary>
        /// Creates a the new site.
        /// </summary>
        /// <param name="webUrl">Name of the web URL.</param>
        /// <param name="title">The title.</param>
        /// <param name="description">The description.</param>
        /// <param name="webTemplate">The web template.</param>
        /// <param name="useUniquePermissions">if set to <c>true</c> [use unique permissions].</param>
        /// <param name="convertIfThere">if set to <c>true</c> [convert if there].</param>
        /// <param name="quickLaunchEnabled">if set to <c>true</c> [quick launch enabled].</param>
        /// <param name="navigationUseShared">if set to <c>true</c> [navigation use shared].</param>
        public void CreateNewSite(string webUrl, string title, string description, string webTemplate,
            bool useUniquePermissions, bool convertIfThere, bool quickLaunchEnabled, bool navigationUseShared)
        {
            //Adds a new website that is using the specified WebTemplate              
            using (SPWeb webObject = _currentSPSite.AllWebs.Add(webUrl, title, description,
                (uint)System.Globalization.CultureInfo.CurrentUICulture.LCID,
                webTemplate, useUniquePermissions, convertIfThere ))
            {
                // Both settings are saved by Update before the using block disposes the new web;
                // without Update the changes would not be stored.
                webObject.QuickLaunchEnabled=quickLaunchEnabled;
                webObject.Navigation.UseShared=navigationUseShared;
                webObject.Update();
            }
        }

        /// <summary>
        /// Gets the web template.
        /// </summary>
        /// <param name="TemplateTitle">The template title.</param>
        /// <returns></returns>
        public SPWebTemplate GetWebTemplate(string TemplateTitle)
        {
            //Retrieves SPWebtemplates installed on this webserver            
            foreach (SPWebTemplate currentWebTemplate in 
                _currentSPSite.GetWebTemplates(
                (uint)Thread.CurrentThread.CurrentUICulture.LCID))
            {
                // Templates are listed for the current thread's UI culture LCID, so a title
                // matches only as it appears in that language. The comparison is ordinal and
                // case-sensitive, the first match wins, and null means no template matched.
                if (currentWebTemplate.Title == TemplateTitle)
                {
                    return currentWebTemplate;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the list template.
        /// </summary>
        /// <param name="TemplateTitle">The template title.</param>
        /// <returns></returns>
        public SPListTemplate GetListTemplate(string TemplateTitle)
        {
            foreach (SPListTemplate currentlistTemplate in _currentSPWeb.ListTemplates)
            {
                // Matches on Name rather than Title, case-sensitively, and returns the first match
                // or null.
                if (currentlistTemplate.Name == TemplateTitle)
                {
                    return currentlistTemplate;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the list.
        /// </summary>
        /// <param name="listTitle">The list title.</param>
        /// <returns></returns>
        public SPList GetList(string listTitle)
        {
            // Linear scan of every list on the current web by exact, case-sensitive title.
            // Duplicate titles return the first list found, and no match returns null.
            foreach (SPList currentList in _currentSPWeb.Lists)
            {
                if (currentList.Title == listTitle)
                {
                    return currentList;
                }
            }

            return null;
        }

        public SPList GetList(Guid listId)
        {
            // Same scan as the title overload but keyed on the list ID; returns null when no list
            // has that ID.
            foreach (SPList currentList in _currentSPWeb.Lists)
            {
                if (currentList.ID == listId)
                {
                    return currentList;
                }
            }

            return null;
        }

        public string GetWebUrl()
        {
            string webUrl = string.Empty;
            // The root web's server-relative URL is "/", which is mapped to an empty string so
            // that callers can append "/path" without getting "//". A subsite such as "/sites/hr"
            // is returned unchanged.
            if (_currentSPWeb.ServerRelativeUrl.Equals("/"))
            {
                return "";
            }
            else
            {
                return _currentSPWeb.ServerRelativeUrl;
            }
        }

        /// <summary>
        /// Gets the K2SP context from the feature.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <returns></returns>
        public K2SPContext GetContextFromFeature(SPFeature feature)
        {
            // Refreshes this object from SPContext and the farm first. A separate context built
            // from the feature's scope is returned when there is no request context or when the
            // request is on the Central Administration site (compared by site ID); otherwise this
            // object itself is returned.
            InitializeContext();
            K2SPContext featureContext = null;
            if (SPContext.Current == null)
            {
                // GetFeatureContext replaces its second argument with a new instance, so passing
                // null here is fine.
                featureContext = GetFeatureContext(feature, featureContext);
            }
            else if (_adminSPSite != null && _adminSPSite.ID.Equals(SPContext.Current.Site.ID))
            {
                featureContext = GetFeatureContext(feature, featureContext);
            }
            else
            {
                featureContext = this;
            }
            return featureContext;

        }

        private K2SPContext GetFeatureContext(SPFeature feature, K2SPContext context)
        {
            context = new K2SPContext();
            // Farm and WebApplication features have no site parent, so the new context is
            // initialized from SPContext and the farm. Site features use their parent site and its
            // root web, Web features use their parent web and its site, and any other scope throws
            // NullReferenceException with the configured message.
            if (feature.Definition.Scope.Equals(SPFeatureScope.Farm) || feature.Definition.Scope.Equals(SPFeatureScope.WebApplication))
            {
                context.InitializeContext();
            }
            else if (feature.Definition.Scope.Equals(SPFeatureScope.Site))
            {
                context.Site = feature.Parent as SPSite;
                // The root web belongs to the feature's site, so the new context's Dispose does not
                // release it.
                context.Web = context.Site.RootWeb;
            }
            else if (feature.Definition.Scope.Equals(SPFeatureScope.Web))
            {
                // The containing site collection is taken from the web itself. The new context
                // leaves _managedObjects false, so its Dispose does not release this web or site.
                context.Web = feature.Parent as SPWeb;
                context.Site = context.Web.Site;
            }
            else
            {
                throw new NullReferenceException(Strings.ErrorMessages.unknownFeatureContext);
            }
            return context;
        }

        /// <summary>
        /// Gets the K2SPContext object current web server relative URL.
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentWebServerRelativeUrl()
        {
            string webServerRelativeUrl = string.Empty;
            // Static helper that needs SPContext.Current. It applies the same mapping as
            // GetWebUrl: "/" becomes an empty string and any other path is returned as is.
            if (SPContext.Current.Web.ServerRelativeUrl.Equals("/"))
            {
                return "";
            }
            else
            {
                return SPContext.Current.Web.ServerRelativeUrl;
            }
        }

        /// <summary>
        /// Gets the K2SPContext object current web URL.
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentWebUrl()
        {
            string url = SPContext.Current.Web.Url;
            if (url.EndsWith("/"))
            {
                return url;
            }
            else
            {
                return url + "/";
            }

        }

        public static string GetCurrentWebUrl(bool addTrailingSlash)
        {
            string url = SPContext.Current.Web.Url;
            if (addTrailingSlash)
            {
                if (!url.EndsWith("/"))
                {
                    url += "/";
                }
            }
            else
            {
                if (url.EndsWith("/"))
                {
                    url = url.Substring(0, url.Length - 1);
                }
            }
            return url;
        }

        /// <summary>
        /// Sets the context site.
        /// </summary>
        /// <param name="spSite">The sp site.</param>
        public void SetContextSite(SPSite spSite)
        {
            // Replaces only the site reference and leaves the web and _managedObjects as they
            // were. Call this before SetContextWeb, which opens its web from this site.
            _currentSPSite = spSite;
        }

        /// <summary>
        /// Sets the context web.
        /// </summary>
        /// <param name="url">The URL.</param>
        public void SetContextWeb(string url)
        {
            // Opens the web at the given URL within the current site. Whether Dispose later
            // releases it follows _managedObjects.
            _currentSPWeb = _currentSPSite.OpenWeb(url);
        }

        /// <summary>
        /// Gets all sub web of current web.
        /// </summary>
        /// <param name="currentWeb">The current web.</param>
        /// <returns></returns>
        public static string[] GetAllSubWebOfCurrentWeb(SPWeb currentWeb)
        {
            List<string> returnVal = null;
            try
            {
                // When the web is the root web, AllWebs lists every web in the collection, so the
                // result includes the root's own URL. For any other web, only its descendants are
                // returned and the web itself is not included.
                SPSite site = currentWeb.Site;
                if (currentWeb.Equals(site.RootWeb))
                {
                    // Capacity is preset from the collection count; each enumerated web is
                    // disposed by the using block right after its URL is read.
                    returnVal = new List<string>(site.AllWebs.Count);
                    foreach (SPWeb web in site.AllWebs)
                    {
                        using (web) returnVal.Add(web.Url);
                    }
                }
                else
                {
                    // GetSubWebs returns webs that are still open. The finally block disposes each
                    // one even if reading its Url throws.
                    SPWeb[] tempWeb = GetSubWebs(currentWeb);
                    returnVal = new List<string>(tempWeb.Length);
                    for (int i = 0; i < tempWeb.Length; i++)
                    {
                        try
                        {
                            returnVal.Add(tempWeb[i].Url);
                        }
                        finally
                        {
                            tempWeb[i].Dispose();
                            tempWeb[i] = null;
                        }
                    }
                    tempWeb = null;

                }
                // ToArray copies the URLs into a new array before the finally block clears the
                // list, so clearing does not affect the returned value.
                return returnVal.ToArray();
            }
            finally
            {
                returnVal.Clear();
                returnVal = null;
            }
        }

        /// <summary>
        /// Gets all sub web of current web.
        /// </summary>
        /// <param name="currentWeb">The current web.</param>
        /// <returns></returns>
        public static string[] GetAllSubWebOfCurrentWeb2(SPWeb currentWeb)
        {
            List<string> returnVal = null;
            try
            {
                SPSite site = currentWeb.Site;
               
                if (currentWeb.Equals(site.RootWeb))
                {
                    returnVal = new List<string>(site.AllWebs.Count);
                    foreach (SPWeb web in site.AllWebs)
                    {
                        using (web) returnVal.Add(web.Url);
                    }
                }
                else
                {
                    // GetSubWebs2 returns URLs already, disposing each web as it walks the tree,
                    // so this branch holds no open webs.
                    string[] tempWeb = GetSubWebs2(currentWeb);
                    returnVal = new List<string>();
                    returnVal.AddRange(tempWeb);
                }

                return returnVal.ToArray();
            }
            finally
            {
                returnVal.Clear();
                returnVal = null;
            }
        }

        /// <summary>
        /// Gets all sub web of current web.
        /// </summary>
        /// <param name="currentSPWeb">The current SP web.</param>
        /// <returns></returns>
        [Obsolete()]
        private static SPWeb[] GetSubWebs(SPWeb currentSPWeb)
        {
            // Depth-first, with each child added before its own descendants. For example, if A has
            // children B and C and B has child D, the call on A yields [B, D, C]. The returned
            // webs are not disposed here; the caller must dispose them.
            List<SPWeb> returnVal = new List<SPWeb>();

            try
            {
                foreach (SPWeb iterateWeb in currentSPWeb.Webs)
                {

                    returnVal.Add(iterateWeb);
                    // Leaf webs skip the recursive call.
                    if (iterateWeb.Webs.Count > 0)
                    {
                        returnVal.AddRange((GetSubWebs(iterateWeb)));
                    }
                }
                return returnVal.ToArray();
            }
            finally
            {
                returnVal.Clear();
                returnVal = null;
            }
        }

        /// <summary>
        /// Gets all sub web of current web.
        /// </summary>
        /// <param name="currentSPWeb">The current SP web.</param>
        /// <returns></returns>
        private static string[] GetSubWebs2(SPWeb currentSPWeb)
        {
            List<string> returnVal = new List<string>();
            try
            {
                foreach (SPWeb iterateWeb in currentSPWeb.Webs)
                {
                    // Each child is disposed only after its own URL and all its descendants' URLs
                    // have been collected.
                    using (iterateWeb)
                    {
                        returnVal.Add(iterateWeb.Url);
                        if (iterateWeb.Webs.Count > 0)
                        {
                            // Keeps the same depth-first order as GetSubWebs, so for the A, B, C,
                            // D tree the result is the URLs of B, D, C.
                            returnVal.AddRange((GetSubWebs2(iterateWeb)));
                        }
                    }

                }

                return returnVal.ToArray();
            }
            finally
            {
                returnVal.Clear();
                returnVal = null;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // The current site and web are released only when an initializer opened them. The
            // admin site and web are released whenever set, because only this class creates them,
            // through new SPSite and OpenWeb.
            if (!_isDisposed)
            {
                if (_currentSPSite != null && _managedObjects)
                {
                    _currentSPSite.Dispose();
                }

                if (_currentSPWeb != null && _managedObjects)
                {
                    _currentSPWeb.Dispose();
                }

                if (_adminSPSite != null)
                {
                    _adminSPSite.Dispose();
                }
                
                if (_adminSPWeb != null)
                {
                    _adminSPWeb.Dispose();
                }
                _isDisposed = true;
            }
        }

        #endregion


        public bool FileExist(string libraryName, string fileName)
        {
            // Uses the Web property, so a current web must be set before calling. The path joins
            // the library's root folder, a slash and the file name, and the result is the Exists
            // flag of the SPFile at that path.
            return Web.GetFile(Web.Lists[libraryName].RootFolder + @"/" + fileName).Exists;
        }

        /// <summary>
        /// Gets the system token.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <returns></returns>
        public static SPUserToken GetSystemToken(SPSite site)
        {
            SPUserToken systemToken = null;
            // The site's setting is saved and then turned off, so a denied read throws
            // UnauthorizedAccessException that the catch below can handle. The finally block
            // restores the saved value on every path.
            bool catchAccessDenied = site.CatchAccessDeniedException;
            try
            {
                site.CatchAccessDeniedException = false;
                systemToken = site.SystemAccount.UserToken;
            }
            catch (UnauthorizedAccessException)
            {
                // Fallback path: the same site is reopened by ID inside RunWithElevatedPrivileges
                // and the system account token is read there. The delegate writes into the
                // captured systemToken variable that this method returns.
                SPSecurity.CodeToRunElevated c = delegate()
                {
                    using (SPSite elevatedSite = new SPSite(site.ID))
                    {
                        systemToken = elevatedSite.SystemAccount.UserToken;
                    }
                };
                SPSecurity.RunWithElevatedPrivileges(c);
            }
            finally
            {
                site.CatchAccessDeniedException = catchAccessDenied;
            }
            return systemToken;
        }
    }
}
