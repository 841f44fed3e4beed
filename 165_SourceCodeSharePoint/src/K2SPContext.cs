using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using SourceCode.SharePoint.Utilities;

namespace SourceCode.SharePoint
{
  /// <summary>
  /// Holds the SharePoint objects the integration works with.
  /// </summary>
  public class K2SPContext : IDisposable
  {
    private bool _isConnected;
    private SPSite _currentSPSite;
    private SPWeb _currentSPWeb;
    private SPList _currentSPList;
    private SPUser _currentSPUser;
    private SPListItem _currentSPListItem;
    private SPFolder _currentSPFolder;
    private SPFeatureDefinition _currentFarmSPFeatureDef;
    private SPFeature _currentSiteSPFeature;
    private SPWorkflowAssociation _currentWFAssociation;
    private SPWorkflowTemplate _currentWFTemplate;
    private SPWorkflow _currentSPWorkflow;
    private SPContentType _currentSPContentType;
    private SPFarm _farm;
    private SPAdministrationWebApplication _adminWebApp;
    private string _adminSiteURL = "";
    private SPSite _adminSPSite;
    private SPWeb _adminSPWeb;
    private bool _isDisposed;
    private bool _managedObjects;

    /// <summary>
    /// Gets / Sets whether a connection was made.
    /// </summary>
    public bool IsConnected
    {
      get { return _isConnected; }
      set { _isConnected = value; }
    }

    /// <summary>
    /// Gets / Sets the current site.
    /// </summary>
    public SPSite Site
    {
      get { return _currentSPSite; }
      set { _currentSPSite = value; }
    }

    /// <summary>
    /// Gets / Sets the current web.
    /// </summary>
    public SPWeb Web
    {
      get { return _currentSPWeb; }
      set { _currentSPWeb = value; }
    }

    /// <summary>
    /// Gets / Sets the current list.
    /// </summary>
    public SPList List
    {
      get { return _currentSPList; }
      set { _currentSPList = value; }
    }

    /// <summary>
    /// Gets / Sets the currentSPContentType.
    /// </summary>
    /// <value>The current SP content type.</value>
    public SPContentType ContentType
    {
      get { return _currentSPContentType; }
      set { _currentSPContentType = value; }
    }

    /// <summary>
    /// Gets / Sets the current user.
    /// </summary>
    public SPUser User
    {
      get { return _currentSPUser; }
      set { _currentSPUser = value; }
    }

    /// <summary>
    /// Gets / Sets the current list item.
    /// </summary>
    public SPListItem ListItem
    {
      get { return _currentSPListItem; }
      set { _currentSPListItem = value; }
    }

    /// <summary>
    /// Gets / Sets the current SP folder.
    /// </summary>
    /// <value>The current SP folder.</value>
    public SPFolder Folder
    {
      get { return _currentSPFolder; }
      set { _currentSPFolder = value; }
    }

    /// <summary>
    /// Gets / Sets the current farm feature definition.
    /// </summary>
    public SPFeatureDefinition FarmFeatureDefinition
    {
      get { return _currentFarmSPFeatureDef; }
      set { _currentFarmSPFeatureDef = value; }
    }

    /// <summary>
    /// Gets / Sets the current site feature.
    /// </summary>
    public SPFeature SiteFeature
    {
      get { return _currentSiteSPFeature; }
      set { _currentSiteSPFeature = value; }
    }

    /// <summary>
    /// Gets / Sets the current workflow association.
    /// </summary>
    public SPWorkflowAssociation WorkflowAssociation
    {
      get { return _currentWFAssociation; }
      set { _currentWFAssociation = value; }
    }

    /// <summary>
    /// Gets / Sets the current workflow template.
    /// </summary>
    public SPWorkflowTemplate WorkflowTemplate
    {
      get { return _currentWFTemplate; }
      set { _currentWFTemplate = value; }
    }

    /// <summary>
    /// Gets / Sets the workflow.
    /// </summary>
    /// <value>The workflow.</value>
    public SPWorkflow Workflow
    {
      get { return _currentSPWorkflow; }
      set { _currentSPWorkflow = value; }
    }

    /// <summary>
    /// Gets IsFarmContext
    /// True if the current SPContext is the CentralWebApplication, otherwise false.
    /// </summary>
    public bool IsFarmContext
    {
      get
      {
        if (!_adminSiteURL.Equals(""))
        {
          // Both addresses go through Uri so equal sites compare equal even when their text
          // differs in form. An empty admin URL means the admin objects were never loaded, so the
          // answer is then false.
          Uri adminUrl = new Uri(_adminSiteURL);
          Uri currentUrl = new Uri(SPContext.Current.Site.Url);
          if (adminUrl.AbsoluteUri == currentUrl.AbsoluteUri)
            return true;
          else
            return false;
        }
        else
          return false;
      }
    }

    /// <summary>
    /// Get the SP Farm context
    /// </summary>
    /// <value>The farm.</value>
    public SPFarm Farm
    {
      get { return _farm; }
    }

    /// <summary>
    /// Get the admin web app context
    /// </summary>
    /// <value>The administration web application.</value>
    public SPAdministrationWebApplication AdminWebApp
    {
      get { return _adminWebApp; }
    }

    /// <summary>
    /// Get the Admin Central site
    /// </summary>
    /// <value>The administration site URL.</value>
    public string AdminSiteURL
    {
      get { return _adminSiteURL; }
    }

    /// <summary>
    /// Get the admin context
    /// </summary>
    /// <value>The administration site.</value>
    public SPSite AdminSite
    {
      get { return _adminSPSite; }
    }

    /// <summary>
    /// Get the admin context
    /// </summary>
    /// <value>The administration web.</value>
    public SPWeb AdminWeb
    {
      get { return _adminSPWeb; }
    }

    /// <summary>
    /// Get the Admin Service
    /// </summary>
    /// <value>The administration service.</value>
    public SPWebService AdminService
    {
      get
      {
        return SPWebService.AdministrationService;
      }
    }

    #region Public Methods
    /// <summary>
    /// Initializes a new instance of the <see cref="K2SPContext"/> class.
    /// </summary>
    public K2SPContext()
		{
    }

    /// <summary>
    /// Initializes the context.
    /// </summary>
    public void InitializeContext()
    {
      // Outside a request SPContext.Current is null, and site, web and list keep their earlier
      // values. These objects belong to the request, so _managedObjects is left unchanged.
      if (SPContext.Current != null)
      {
        _currentSPSite = SPContext.Current.Site;
        _currentSPWeb = SPContext.Current.Web;
        _currentSPList = SPContext.Current.List;
      }

      //load farm and admin objects
      _farm = SPFarm.Local;

      // A caller without farm admin rights fails here. The failure is only logged, so the admin
      // fields may be null or partly set afterwards.
      try
      {
        _adminWebApp = SPAdministrationWebApplication.GetInstanceLocalToFarm(this._farm);
        _adminSiteURL = _adminWebApp.GetResponseUri(SPUrlZone.Default).ToString();
        _adminSPSite = new SPSite(_adminSiteURL);
        _adminSPWeb = _adminSPSite.OpenWeb();
      }
      catch
      {
        // Logging is wrapped too, so a logging failure never escapes InitializeContext.
        try
        {
          using (Logger log = new Logger())
          {
            string msg = "K2SPContext.InitializeContext(): Could not initialize admin context, the current user does not seem to be a Farm Administrator.";
            string reason = string.Empty;
            if (_farm == null)
              reason = "SPFarm.Local is null";
            log.LogWarning(LogSourceTypes.K2SharePoint,(msg + Environment.NewLine + reason));
          }
        }
        catch
        {
          //logging failures are ignored
        }
      }
    }

    /// <summary>
    /// Initializes the context for the specified site.
    /// </summary>
    /// <param name="siteUrl">Web URL</param>
    public void InitializeContext(string siteUrl)
    {
      this._currentSPSite = new SPSite(siteUrl);
      this._currentSPWeb = this._currentSPSite.OpenWeb();
      this._currentSPList = null;
      // The site and web opened above belong to this instance and are released by Dispose.
      this._managedObjects = true;

      //load farm and admin objects
      _farm = SPFarm.Local;

      try
      {
        _adminWebApp = SPAdministrationWebApplication.GetInstanceLocalToFarm(this._farm);
        _adminSiteURL = _adminWebApp.GetResponseUri(SPUrlZone.Default).ToString();
        _adminSPSite = new SPSite(_adminSiteURL);
        _adminSPWeb = _adminSPSite.OpenWeb();
      }
      catch
      {
        try
        {
          using (Logger log = new Logger())
          {
            string msg = "K2SPContext.InitializeContext(string siteUrl): Could not initialize admin context, the current user does not seem to be a Farm Administrator.";
            string reason = string.Empty;
            if (_farm == null)
              reason = "SPFarm.Local is null";
            log.LogWarning(LogSourceTypes.K2SharePoint,(msg + Environment.NewLine + reason));
          }
        }
        catch
        {
          //logging failures are ignored
        }
      }
    }

    /// <summary>
    /// Initializes the context with control elevation.
    /// </summary>
    public void InitializeElevatedContext()
    {
      if (SPContext.Current != null)
      {
        if (SPContext.Current != null)
        {
          SPUserToken systemToken = GetSystemToken(SPContext.Current.Site);

          this._currentSPSite = new SPSite(SPContext.Current.Web.Url, systemToken);
          this._currentSPWeb = this._currentSPSite.OpenWeb();
          // The elevated site and web are opened here, so Dispose must release them.
          this._managedObjects = true;
        }
      }
    }

    /// <summary>
    /// Initializes the context with control elevation.
    /// </summary>
    /// <param name="siteUrl">Web URL</param>
    public void InitializeElevatedContext(string siteUrl)
    {
      SPUserToken systemToken = null;
      // This site is only used to read the system token and is disposed at once. The token is then
      // used to open a new site as the system account.
      using (SPSite site = new SPSite(siteUrl))
      {
        systemToken = GetSystemToken(site);
      }

      this._currentSPSite = new SPSite(siteUrl, systemToken);
      this._currentSPWeb = this._currentSPSite.OpenWeb();
      this._managedObjects = true;
    }

    /// <summary>
    /// Initializes the admin context.
    /// </summary>
    public void InitializeAdminContext()
    {
      _farm = SPFarm.Local;

      try
      {
        _adminWebApp = SPAdministrationWebApplication.GetInstanceLocalToFarm(this._farm);
        _adminSiteURL = _adminWebApp.GetResponseUri(SPUrlZone.Default).ToString();
        _adminSPSite = new SPSite(_adminSiteURL);
        _adminSPWeb = _adminSPSite.OpenWeb();

        // Current site and web point at the admin objects. _managedObjects is not set, so Dispose
        // releases them once, through the admin fields.
        this._currentSPSite = this._adminSPSite;
        this._currentSPWeb = this._adminSPWeb;
      }
      catch
      {
        // Unlike InitializeContext, a failure while logging here reaches the caller.
        using (Logger log = new Logger())
        {
          string msg = "K2SPContext.InitializeAdminContext(): Could not initialize admin context, the current user does not seem to be a Farm Administrator.";
          string reason=string.Empty;
          if (_farm == null) 
            reason = "SPFarm.Local is null";
          log.LogWarning(LogSourceTypes.K2SharePoint, (msg + Environment.NewLine + reason));
        }
      }
    }
    #endregion

    #region Site context management methods

    /// <summary>
    /// Creates a new connection to the specified server.
    /// </summary>
    /// <param name="ServerURL">The server URL.</param>
    public void NewConnection(string ServerURL)
    {
      // The site is opened here, so _managedObjects is set and Dispose releases it.
      Site = new SPSite(ServerURL);
      this.Web = Site.RootWeb;
      this._managedObjects = true;

      _isConnected = true;
    }

    /// <summary>
    /// Creates a new site.
    /// </summary>
    /// <param name="Title">The title.</param>
    /// <param name="Description">The description.</param>
    /// <param name="URL">The URL.</param>
    /// <param name="UseUniquePermissions">if set to <c>true</c> [use unique permissions].</param>
    /// <param name="WebTemplate">The web template.</param>
    public void CreateNewSite(string Title, string Description, string URL,	bool UseUniquePermissions, SPWebTemplate WebTemplate)
    {
      // The sub-site is always created with LCID 1033, whatever the current culture. The second
      // overload uses the UI culture instead.
      this._currentSPWeb.Webs.Add(URL, Title, Description, 1033, WebTemplate, UseUniquePermissions, false).Dispose();
    }

    /// <summary>
    /// Creates a new site.
    /// </summary>
    /// <param name="webUrl">URL of this site.</param>
    /// <param name="title">The title.</param>
    /// <param name="description">The description.</param>
    /// <param name="webTemplate">Template name.</param>
    /// <param name="useUniquePermissions">if set to <c>true</c> [use unique permissions].</param>
    /// <param name="convertIfThere">Convert site if but already there.</param>
    /// <param name="quickLaunchEnabled">Enable Quick-Launch.</param>
    /// <param name="navigationUseShared">Use the same navigation as the top-level site.</param>
    public void CreateNewSite(string webUrl, string title, string description, string webTemplate, bool useUniquePermissions, bool convertIfThere, bool quickLaunchEnabled, bool navigationUseShared)
    {

      // This overload creates the web through AllWebs of the site, not Webs of the current web.
      // The new web is disposed once its settings are saved.
      using (SPWeb web = this._currentSPSite.AllWebs.Add(webUrl, title, description, (uint)System.Globalization.CultureInfo.CurrentUICulture.LCID, webTemplate, useUniquePermissions, convertIfThere))
      {
        web.QuickLaunchEnabled = quickLaunchEnabled;
        web.Navigation.UseShared = navigationUseShared;
        // Update is needed, or the quick-launch and navigation changes are lost.
        web.Update();
      }
    }

    /// <summary>
    /// Returns a web template by title.
    /// </summary>
    /// <param name="TemplateTitle">The template title.</param>
    /// <returns></returns>
    public SPWebTemplate GetWebTemplate(string TemplateTitle)
    {
      // Only templates for the current thread's UI culture are searched. The first template whose
      // Title matches is returned, and null if none does.
      foreach (SPWebTemplate template in this._currentSPSite.GetWebTemplates((uint)Thread.CurrentThread.CurrentUICulture.LCID))
      {
        if (template.Title == TemplateTitle)
        {
          return template;
        }
      }
      return null;
    }

    /// <summary>
    /// Returns a list template by title.
    /// </summary>
    /// <param name="TemplateTitle">The template title.</param>
    /// <returns></returns>
    public SPListTemplate GetListTemplate(string TemplateTitle)
    {
      foreach (SPListTemplate template in this._currentSPWeb.ListTemplates)
      {
        // Matches on Name, not on the display title.
        if (template.Name == TemplateTitle)
        {
          return template;
        }
      }
      return null;
    }

    /// <summary>
    /// Returns a list by title.
    /// </summary>
    /// <param name="listTitle">The list title.</param>
    /// <returns></returns>
    public SPList GetList(string listTitle)
    {
      // Exact, case-sensitive match on Title. Returns the first match, or null.
      foreach (SPList list in this._currentSPWeb.Lists)
      {
        if (list.Title == listTitle)
        {
          return list;
        }
      }
      return null;
    }

    /// <summary>
    /// Returns a list object by list guid.
    /// </summary>
    /// <param name="listId">Guid of the list.</param>
    /// <returns>SPList</returns>
    public SPList GetList(Guid listId)
    {
      foreach (SPList list in this._currentSPWeb.Lists)
      {
        if (list.ID == listId)
        {
          return list;
        }
      }
      return null;
    }

    /// <summary>
    /// Returns the current SP Context Web Url
    /// e.g. /sub-web-name
    /// </summary>
    /// <returns>String - the current web url</returns>
    public string GetWebUrl()
    {
      // The root web returns "" rather than "/", so callers can append "/page" without a double
      // slash. For example "/" gives "" and "/sales" gives "/sales".
      if (this._currentSPWeb.ServerRelativeUrl.Equals("/"))
      {
        return "";
      }

      return this._currentSPWeb.ServerRelativeUrl;
    }


    /// <summary>
    /// Gets the context from feature which will contain the correct contexts if needed.
    /// </summary>
    /// <param name="feature">The feature.</param>
    /// <returns></returns>
    public K2SPContext GetContextFromFeature(SPFeature feature)
    {
      //get the current context.
      this.InitializeContext();

      //we need to check if we need to create a new context.
      K2SPContext newContext = null;

      // With no request context the feature's parent decides the context. In the central admin
      // site a new context is built as well. Otherwise this same instance is returned, so the
      // caller must not dispose it while still using this object.
      if (SPContext.Current == null)
      {
        newContext = GetFeatureContext(feature, newContext);
      }
      else
      {
        //if the current context is the central admin site
        if (this._adminSPSite != null && _adminSPSite.ID.Equals(SPContext.Current.Site.ID))
        {
          //create a new context to use.
          newContext = GetFeatureContext(feature, newContext);
        }
        else
        {
          //otherwise the current context is the site collection
          //context that we can just copy into the K2SPContext
          newContext = this;
        }
      }

      return newContext;
    }


    /// <summary>
    /// Gets the feature context.
    /// </summary>
    /// <param name="feature">The feature.</param>
    /// <param name="context">The context.</param>
    /// <returns></returns>
    private K2SPContext GetFeatureContext(SPFeature feature, K2SPContext context)
    {
      //create a new context to use.
      context = new K2SPContext();

      // The incoming context argument is always replaced by a new instance.
      if (feature.Definition.Scope.Equals(SPFeatureScope.Farm) ||
        feature.Definition.Scope.Equals(SPFeatureScope.WebApplication))
      {
        //for these scopes we have already initialized the admin site
        //context so we just need to initialize a context.
        context.InitializeContext();
      }
      else
        if (feature.Definition.Scope.Equals(SPFeatureScope.Site))
        {
          //for this scope we need to set the parent and then
          //get the web from the context.
          context.Site = feature.Parent as SPSite;
          // The root web belongs to the feature's site, so the new context's Dispose does not
          // release this web or its site.
          context.Web = context.Site.RootWeb;
        }
        else
          if (feature.Definition.Scope.Equals(SPFeatureScope.Web))
          {
            //for this scope we need to set the parent and then
            //get the web from the context.
            context.Web = feature.Parent as SPWeb;
            context.Site = context.Web.Site;
          }
          else
          {
            //the feature scope is something we have not accounted for,
            //and we therefore throw.
            throw new NullReferenceException("");
          }

      return context;
    }

    /// <summary>
    /// Returns the current SP Context Web Url
    /// e.g. /sub-web-name
    /// </summary>
    /// <returns>String - the current web url</returns>
    public static string GetCurrentWebServerRelativeUrl()
    {
      // Needs a request context, because SPContext.Current is read without a null check.
      if (SPContext.Current.Web.ServerRelativeUrl.Equals("/"))
      {
        return "";
      }

      return SPContext.Current.Web.ServerRelativeUrl;
    }

    /// <summary>
    /// Returns the URL of the current site context. 
    /// </summary>
    /// <returns>string</returns>
    public static string GetCurrentWebUrl()
    {
      string webURL = SPContext.Current.Web.Url;

      if (webURL.EndsWith("/"))
        return webURL;

      return webURL + "/";
    }

    /// <summary>
    /// Returns the URL of the current site context.
    /// </summary>
    /// <param name="addTrailingSlash">
    /// Sets if the return should have a trailing URL suffix or not.
    /// </param>
    /// <returns>string</returns>
    public static string GetCurrentWebUrl(bool addTrailingSlash)
    {
      string webURL = SPContext.Current.Web.Url;

      if (addTrailingSlash == true)
      {
        if (!webURL.EndsWith("/"))
          webURL = webURL + "/";
      }
      else
      {
        if (webURL.EndsWith("/"))
          webURL = webURL.Substring(0, webURL.Length - 1);
      }

      return webURL;
    }

    /// <summary>
    /// Sets the context site.
    /// </summary>
    /// <param name="spSite">The sp site.</param>
    public void SetContextSite(SPSite spSite)
    {
      this._currentSPSite = spSite;
    }

    /// <summary>
    /// Sets the context web.
    /// </summary>
    /// <param name="url">The URL.</param>
    public void SetContextWeb(string url)
    {
      // The new web is opened relative to the current site and replaces the old one, which is not
      // disposed here.
      this._currentSPWeb = this._currentSPSite.OpenWeb(url);
    }

    /// <summary>
    /// Get All Sub-Webs of the current web
    /// </summary>
    /// <returns>string array - all web urls of the sub webs</returns>
    public static string[] GetAllSubWebOfCurrentWeb(SPWeb currentWeb)
    {
      List<string> webUrls = null;

      try
      {
        SPSite site = currentWeb.Site;

        // From the root web, AllWebs includes the root itself. From any other web, only its
        // descendants are listed, without the web itself.
        if (currentWeb.Equals(site.RootWeb))
        {
          webUrls = new List<string>(site.AllWebs.Count);

          foreach (SPWeb allWeb in site.AllWebs)
          {
            try
            {
              // Each SPWeb from AllWebs is opened as it is enumerated, so it is disposed as soon
              // as its URL is read.
              webUrls.Add(allWeb.Url);
            }
            finally
            {
              allWeb.Dispose();
            }
          }
        }
        else
        {
          //Here we are only dealing with sub-webs of the current web
          SPWeb[] allSubWebs = GetSubWebs(currentWeb);
          // GetSubWebs returns open webs, so this loop disposes every one of them.
          webUrls = new List<string>(allSubWebs.Length);

          for (int webIndex = 0; webIndex < allSubWebs.Length; webIndex++)
          {
            try
            {
              //add all web urls to the list
              webUrls.Add(allSubWebs[webIndex].Url);
            }
            finally
            {
              allSubWebs[webIndex].Dispose();
              allSubWebs[webIndex] = null;
            }
          }
          //dispose the array
          allSubWebs = null;
        }

        return webUrls.ToArray();
      }
      finally
      {
        //dispose the web url list
        webUrls.Clear();
        webUrls = null;
      }
    }

    /// <summary>
    /// Get All Sub-Webs of the current web
    /// </summary>
    /// <returns>string array - all web urls of the sub webs</returns>
    public static string[] GetAllSubWebOfCurrentWeb2(SPWeb currentWeb)
    {
      List<string> webUrls = null;

      try
      {
        SPSite site = currentWeb.Site;

        // Same results as GetAllSubWebOfCurrentWeb. The non-root path gets URLs that are already
        // collected, so no web stays open here.
        if (currentWeb.Equals(site.RootWeb))
        {
          webUrls = new List<string>(site.AllWebs.Count);

          foreach (SPWeb allWeb in site.AllWebs)
          {
            try
            {
              webUrls.Add(allWeb.Url);
            }
            finally
            {
              allWeb.Dispose();
            }
          }
        }
        else
        {
          //Here we are only dealing with sub-webs of the current web
          string[] allSubWebs = GetSubWebs2(currentWeb);
          webUrls = new List<string>();

          webUrls.AddRange(allSubWebs);
        }

        return webUrls.ToArray();
      }
      finally
      {
        //dispose the web url list
        webUrls.Clear();
        webUrls = null;
      }
    }

    /// <summary>
    /// Returns all Webs within a specified Web.
    /// </summary>
    /// <param name="currentSPWeb">SPWeb - current web context</param>
    /// <returns>SPWeb array - all sub webs of the Web passed in</returns>
    [Obsolete("This method is exposed for legacy purposes and will be removed in a future version. Please use GetSubWebs2 method that uses URL's instead.")]
    private static SPWeb[] GetSubWebs(SPWeb currentSPWeb)
    {
      List<SPWeb> webList = new List<SPWeb>();

      try
      {
        // The returned webs are left open and the caller must dispose them. Depth-first order:
        // each web is followed by its own sub-webs.
        foreach (SPWeb subWeb in currentSPWeb.Webs)
        {
          //Add the current web to the List
          webList.Add(subWeb);

          // Recursively move through all webs
          if (subWeb.Webs.Count > 0)
          {
            webList.AddRange(GetSubWebs(subWeb));
          }
        }

        return webList.ToArray();
      }
      finally
      {
        webList.Clear();
        webList = null;
      }
    }

    /// <summary>
    /// Returns all Web urls within a specified Web.
    /// </summary>
    /// <param name="currentSPWeb">SPWeb - current web context</param>
    /// <returns>string array - urls of all sub webs of the Web passed in</returns>
    private static string[] GetSubWebs2(SPWeb currentSPWeb)
    {
      List<string> webList = new List<string>();

      try
      {
        foreach (SPWeb subWeb in currentSPWeb.Webs)
        {
          try
          {
            //Add the web url to the List
            webList.Add(subWeb.Url);

            // Recursively move through all webs
            if (subWeb.Webs.Count > 0)
            {
              // The recursion runs before the finally block disposes subWeb, because it still
              // reads subWeb.Webs.
              webList.AddRange(GetSubWebs2(subWeb));
            }
          }
          finally
          {
            subWeb.Dispose();
          }
        }

        return webList.ToArray();
      }
      finally
      {
        webList.Clear();
        webList = null;
      }
    }
    #endregion

    #region IDisposable Members

    /// <summary>
    /// Disposes the objects opened by this context.
    /// </summary>
    public void Dispose()
    {
      if (!this._isDisposed)
      {
        // Site and web are disposed only when this class opened them (_managedObjects). Objects
        // taken from SPContext or assigned from outside belong to their owner and must stay open.
        if (this._currentSPSite != null
          && this._managedObjects)
        {
          _currentSPSite.Dispose();
        }

        if (this._currentSPWeb != null
          && this._managedObjects)
        {
          _currentSPWeb.Dispose();
        }

        // Admin objects are always opened here, so they are always disposed.
        if (this._adminSPSite != null)
        {
          _adminSPSite.Dispose();
        }

        if (this._adminSPWeb != null)
        {
          _adminSPWeb.Dispose();
        }

        // Set last, so a second Dispose call does nothing.
        this._isDisposed = true;
      }
    }

    #endregion

    /// <summary>
    /// Checks for The file exist or not.
    /// </summary>
    /// <param name="libraryName">Name of library</param>
    /// <param name="fileName">Name of File</param>
    /// <returns>The <see cref="System.Boolean"/></returns>
    public bool FileExist(string libraryName, string fileName)
    {
      // A missing library fails at the list lookup rather than returning false.
      string xmlFilePath = this.Web.Lists[libraryName].RootFolder + "/" + fileName;
      return this.Web.GetFile(xmlFilePath).Exists;
    }

    /// <summary>
    /// Gets the system account from the specified SPSite.
    /// </summary>
    /// <param name="site"></param>
    /// <returns></returns>
    public static SPUserToken GetSystemToken(SPSite site)
    {
        SPUserToken token = null;
        // The site's own setting is saved here and put back in the finally block, so this call
        // leaves the caller's site as it found it.
        bool cadException = site.CatchAccessDeniedException;

        try
        {
            // With this off, a denied read of SystemAccount throws UnauthorizedAccessException
            // that the catch below can handle, instead of being handled by the platform.
            site.CatchAccessDeniedException = false;
            token = site.SystemAccount.UserToken;
        }
        catch (UnauthorizedAccessException)
        {
            // Fallback: the site is reopened by ID under elevated rights and only the token is
            // kept. The elevated site is disposed before the lambda returns.
            SPSecurity.RunWithElevatedPrivileges(() =>
            {
                using (SPSite elevatedSite = new SPSite(site.ID))
                {
                    token = elevatedSite.SystemAccount.UserToken;
                }
            });
        }
        finally
        {
            site.CatchAccessDeniedException = cadException;
        }

        return token;
    }

  }
}
