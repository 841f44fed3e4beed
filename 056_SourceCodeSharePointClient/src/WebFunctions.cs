/*
 * Finds, creates, updates and deletes the direct sub webs of the web held by a shared Context, and
 * reads that web's list templates and available web templates. Each method builds a query on
 * _context.ClientContext, sends it with ExecuteQuery and returns the loaded client objects.
 * Lookups by a single key first ask the server for an exact match. If nothing comes back, they
 * load every sub web or template and match again in memory through the filter overloads.
 * CreateWeb, GetSubWebByUrl, DeleteSubWebByUrl and UpdateWeb all resolve their target through
 * TryAndGetWeb, so they share one way of interpreting URLs.
 */
#region Using Directives

using System;
using System.Linq;
using System.Globalization;
using Microsoft.SharePoint.Client;

#endregion


namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// The only state is the Context. Every ExecuteQuery here sends everything pending on the
    /// shared ClientContext, so changes other code has queued on it go to the server along with
    /// these calls.
    /// </summary>
    public class WebFunctions
    {
        #region Properties
        /// <summary>
        /// Shared by every method. The constructor stores it without a null check, so a null
        /// context only shows up as a NullReferenceException on the first method call.
        /// </summary>
        private Context _context = null;
        #endregion

        #region Constructor

        public WebFunctions(Context context)
        {
            _context = context;
        }
        #endregion        

        #region Public

        #region WEB
        /// <summary>
        /// Trys to and load a specific web
        /// </summary>
        /// <param name="webRelativeUrl"></param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.Web TryAndGetWeb(string webRelativeUrl)
        {            
            // The formatted value is appended to the current web's ServerRelativeUrl as is, with
            // no separator added, so the join relies on the shape GetFormattedRelativeUrl returns
            // when its second argument is true. When the current web is the root ("/"), the
            // formatted value is used alone.
            webRelativeUrl = UrlFunctions.GetFormattedRelativeUrl(webRelativeUrl, true);
            if (!_context.ClientContext.Web.ServerRelativeUrl.Equals("/"))
            {
                webRelativeUrl = _context.ClientContext.Web.ServerRelativeUrl + webRelativeUrl;
            }
            // Exact match on ServerRelativeUrl, run on the server, loading
            // HasUniqueRoleAssignments besides the default properties. Only direct children of the
            // current web are searched, so a deeper descendant is never found.
            var webs = _context.ClientContext.LoadQuery(_context.ClientContext.Web.Webs.Where(web => web.ServerRelativeUrl == webRelativeUrl).IncludeWithDefaultProperties(w => w.HasUniqueRoleAssignments));
            _context.ClientContext.ExecuteQuery();
            if (webs.Count() > 0) return webs.First();

            // Fallback that loads every direct sub web and compares ServerRelativeUrl ignoring
            // case, so a URL differing only in letter case still matches, at the cost of a second
            // round trip. Null means neither pass matched.
            webs = GetSubWebs(new RuntimeField[] { new RuntimeField("RelativeUrl", webRelativeUrl) });
            if (webs.Count() > 0) return webs.First();

            return null;
            
        }
        /// <summary>
        /// Creates a new sub web with a specific title & relative url using a selected web template title
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="relativeUrl"></param>
        /// <param name="webTemplateTitle"></param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.Web CreateWeb(string title, string description, string relativeUrl, string webTemplateTitle, bool? inheritPermissions, bool? displayOnParentQuickLaunch, bool? displayOnParentTopLinkBar, bool? useParentTopLinkBar, bool? ignoreIfExist)
        {
            // GetWebTemplate throws when neither a title nor a name matches, so nothing is created
            // in that case.
            return this.CreateWeb(title, description, relativeUrl, this.GetWebTemplate(webTemplateTitle), inheritPermissions, displayOnParentQuickLaunch, displayOnParentTopLinkBar, useParentTopLinkBar, ignoreIfExist);
        }
        /// <summary>
        /// Creates a new sub web with a specific title & relative url
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="relativeUrl"></param>
        /// <param name="webTemplate"></param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.Web CreateWeb(string title, string description, string relativeUrl, Microsoft.SharePoint.Client.WebTemplate webTemplate, bool? inheritPermissions, bool? displayOnParentQuickLaunch, bool? displayOnParentTopLinkBar, bool? useParentTopLinkBar, bool? ignoreIfExist)
        {
            // Null flags take these defaults: ignoreIfExist false, inheritPermissions true,
            // displayOnParentQuickLaunch false, displayOnParentTopLinkBar true,
            // useParentTopLinkBar false. Passing all nulls therefore creates a web that inherits
            // permissions and is linked only from the parent's top bar.
            bool ignoreExisting = (ignoreIfExist != null && (bool)ignoreIfExist);
            bool isInheritPermissions = (inheritPermissions == null || (bool)inheritPermissions);
            bool displayOnQuickLaunch = (displayOnParentQuickLaunch != null && (bool)displayOnParentQuickLaunch);
            bool displayOnTopNavbar = (displayOnParentTopLinkBar == null || (bool)displayOnParentTopLinkBar);
            bool parentTopLinkBar = (useParentTopLinkBar != null && (bool)useParentTopLinkBar);

            // The existence check uses the same URL resolution as the lookups, so relativeUrl is
            // taken relative to the current web.
            var tempWeb = this.TryAndGetWeb(relativeUrl);

            // With ignoreIfExist, the existing web is returned with the same five properties
            // loaded as for a new one, and none of the other arguments are applied to it. Without
            // it, an existing web raises an error.
            if ((ignoreExisting) && tempWeb != null)
            {
                _context.ClientContext.Load(tempWeb,
                web => web.Title,
                web => web.Id,
                web => web.ServerRelativeUrl,
                web => web.Description,
                web => web.HasUniqueRoleAssignments);
                _context.ClientContext.ExecuteQuery();
                return tempWeb;
            }
            else
            {
                if (tempWeb != null)
                {
                    throw new Exception(string.Format(Resources.error_WebAlreadyExist, relativeUrl));
                }
            }

            WebCreationInformation creationInformation = new WebCreationInformation();
            creationInformation.Description = description;
            creationInformation.Title = title;
            // Formatted with false rather than the true used in TryAndGetWeb, and not prefixed
            // with the parent URL, because Webs.Add creates the web under the current web.
            creationInformation.Url = UrlFunctions.GetFormattedRelativeUrl(relativeUrl, false);
            creationInformation.UseSamePermissionsAsParentSite = isInheritPermissions;
            // Only the template's Name is sent. A null webTemplate throws a NullReferenceException
            // here, before the creation is queued.
            creationInformation.WebTemplate = webTemplate.Name;
            // Webs.Add only queues the creation. It reaches the server at the next ExecuteQuery,
            // which is the quick launch lookup below when that branch runs, otherwise the final
            // one.
            tempWeb = _context.ClientContext.Web.Webs.Add(creationInformation);
            // Quick launch is always enabled on the new web, whatever the display flags say; those
            // flags concern only the parent's navigation.
            tempWeb.QuickLaunchEnabled = true;
            tempWeb.Navigation.UseShared = parentTopLinkBar;
            // The link goes to the top bar and to quick launch each only when its own flag is set,
            // as long as that collection is not null.
            if (displayOnQuickLaunch || displayOnTopNavbar)
            {
                NavigationNodeCreationInformation navNodeTop = new NavigationNodeCreationInformation();
                navNodeTop.Title = title;
                // The node URL joins the formatted context URL and the new web's relative URL. The
                // same creation object is passed to both navigation collections, so both links get
                // the same title and URL.
                navNodeTop.Url = UrlFunctions.GetFormattedRelativeUrl(_context.ClientContext.Url, false, true) + UrlFunctions.GetFormattedRelativeUrl(creationInformation.Url, false);
                navNodeTop.AsLastNode = true;
                if (displayOnTopNavbar && _context.ClientContext.Web.Navigation.TopNavigationBar != null)
                {
                    _context.ClientContext.Web.Navigation.TopNavigationBar.Add(navNodeTop);
                }

                if (displayOnQuickLaunch && _context.ClientContext.Web.Navigation.QuickLaunch != null)
                {
                    // Looks for a quick launch node whose Id is 1026. This ExecuteQuery also sends
                    // everything queued so far, including the new web and any top bar node.
                    var resultNode = _context.ClientContext.LoadQuery(_context.ClientContext.Web.Navigation.QuickLaunch.Where(node => node.Id == 1026));
                    _context.ClientContext.ExecuteQuery();
                    // Exactly one match makes the link a child of that node. Otherwise the link is
                    // added at the top level of quick launch, placed last because AsLastNode is
                    // set.
                    if (resultNode.Count() == 1)
                    {
                        resultNode.First().Children.Add(navNodeTop);
                    }
                    else
                    {
                        _context.ClientContext.Web.Navigation.QuickLaunch.Add(navNodeTop);
                    }
                }
            }
            // Update sends the QuickLaunchEnabled and UseShared changes made on the new web. The
            // following ExecuteQuery sends them together with any remaining queued node additions,
            // and loads the five returned properties.
            tempWeb.Update();
            _context.ClientContext.Load(tempWeb,
                web => web.Title,
                web => web.Id,
                web => web.ServerRelativeUrl,
                web => web.Description,
                web => web.HasUniqueRoleAssignments);
            _context.ClientContext.ExecuteQuery();
            return tempWeb;
        }
        /// <summary>
        /// Returns a collection of sub webs
        /// </summary>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.Web[] GetSubWebs()
        {
            // Loads every direct sub web with default properties plus HasUniqueRoleAssignments. An
            // empty array means the current web has no children.
            var webs = _context.ClientContext.LoadQuery(_context.ClientContext.Web.Webs.IncludeWithDefaultProperties(w => w.HasUniqueRoleAssignments));
            _context.ClientContext.ExecuteQuery();
            return webs.ToArray();
        }
        /// <summary>
        /// Returns a collection of sub webs, the method will filter webs first using the using the collection of (AND filtered) RuntimeFields
        /// </summary>
        /// <param name="filterFields"></param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.Web[] GetSubWebs(RuntimeField[] filterFields)
        {
            var webs = _context.ClientContext.LoadQuery(_context.ClientContext.Web.Webs.IncludeWithDefaultProperties(w => w.HasUniqueRoleAssignments));
            _context.ClientContext.ExecuteQuery();

            // Each filter narrows the previous result, so filters combine with AND. An
            // unrecognised InternalName is ignored, an empty array returns all sub webs, and a
            // null array throws at the foreach.
            foreach (var filterField in filterFields)
            {
                switch (filterField.InternalName)
                {
                    case "RelativeUrl":
                        // Where is deferred, so these predicates only run at ToArray. Each loop
                        // iteration captures its own filterField, so earlier filters keep their
                        // own values.
                        webs = webs.Where(web => web.ServerRelativeUrl.Equals(filterField.Value.ToString(), StringComparison.InvariantCultureIgnoreCase));
                        break;
                    case "Id":
                        // A value that is not a valid Guid string throws a FormatException when
                        // ToArray tests a web, not when this filter is added.
                        webs = webs.Where(web => web.Id.Equals(new Guid(filterField.Value.ToString())));
                        break;
                    case "Title":
                        webs = webs.Where(web => web.Title.Equals(filterField.Value.ToString(), StringComparison.InvariantCultureIgnoreCase));
                        break;
                }
            }
            return webs.ToArray();
        }
        /// <summary>
        /// Returns a sub web with a specific id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.Web GetSubWeb(Guid id)
        {
            // Exact Id match on the server comes first, then the in-memory Id filter. Only when
            // both are empty is an exception thrown, unlike TryAndGetWeb, which returns null.
            var webs = _context.ClientContext.LoadQuery(_context.ClientContext.Web.Webs.Where(web => web.Id == id).IncludeWithDefaultProperties(w => w.HasUniqueRoleAssignments));
            _context.ClientContext.ExecuteQuery();
            if (webs.Count() > 0) return webs.First();

            webs = GetSubWebs(new RuntimeField[] { new RuntimeField("Id", id) });
            if (webs.Count() > 0) return webs.First();

            throw new Exception(string.Format(Resources.error_WebIdNotFound, id));
        }
        /// <summary>
        /// Returns a sub web with a specific title
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.Web GetSubWeb(string title)
        {
            // The first pass compares titles exactly on the server; the fallback ignores case, so
            // "Team" finds "team". When several sub webs share a title, the first one returned
            // wins.
            var webs = _context.ClientContext.LoadQuery(_context.ClientContext.Web.Webs.Where(web => web.Title == title).IncludeWithDefaultProperties(w => w.HasUniqueRoleAssignments));
            _context.ClientContext.ExecuteQuery();
            if (webs.Count() > 0) return webs.First();

            webs = GetSubWebs(new RuntimeField[] { new RuntimeField("Title", title) });
            if (webs.Count() > 0) return webs.First();

            throw new Exception(string.Format(Resources.error_WebTitleNotFound, title));
        }
        /// <summary>
        /// Returns a sub web with a specific relative url
        /// </summary>
        /// <param name="relativeUrl"></param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.Web GetSubWebByUrl(string relativeUrl)
        {

            // Same lookup as TryAndGetWeb, except that a missing web becomes an exception instead
            // of null.
            var tempWeb = this.TryAndGetWeb(relativeUrl);
            if (tempWeb == null)
            {
                throw new Exception(string.Format(Resources.error_WebUrlNotFound, relativeUrl));
            }
            else
            {
                return tempWeb;
            }
        }
        /// <summary>
        /// Deletes the current web
        /// </summary>
        public void DeleteWeb()
        {
            // Deletes the web the context itself points at, not a child, and sends the deletion
            // immediately.
            _context.ClientContext.Web.DeleteObject();
            _context.ClientContext.ExecuteQuery();
        }
        /// <summary>
        /// Deletes a sub web with a specific id
        /// </summary>
        /// <param name="id"></param>
        public void DeleteSubWeb(Guid id)
        {
            // The lookup throws before anything is deleted if no sub web matches, and it makes its
            // own round trips; the delete then goes in one more.
            GetSubWeb(id).DeleteObject();
            _context.ClientContext.ExecuteQuery();
        }
        /// <summary>
        /// Deletes a sub web with a specific title
        /// </summary>
        /// <param name="title"></param>
        public void DeleteSubWeb(string title)
        {
            // Same order as the Id overload: a title matching no sub web, even ignoring case,
            // throws before any delete is queued.
            GetSubWeb(title).DeleteObject();
            _context.ClientContext.ExecuteQuery();
        }
        /// <summary>
        /// Deletes a sub web with a specific relative url
        /// </summary>
        /// <param name="relativeUrl"></param>
        public void DeleteSubWebByUrl(string relativeUrl)
        {
            // Resolution goes through TryAndGetWeb, so the URL is relative to the current web; a
            // missing one throws instead of deleting.
            GetSubWebByUrl(relativeUrl).DeleteObject();
            _context.ClientContext.ExecuteQuery();
        }
        #endregion
        #region TEMPLATES

        /// <summary>
        /// Returns a collection of all current list templates
        /// </summary>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.ListTemplate[] GetListTemplates()
        {
            var listTemplates = _context.ClientContext.LoadQuery(_context.ClientContext.Web.ListTemplates.IncludeWithDefaultProperties());
            _context.ClientContext.ExecuteQuery();
            return listTemplates.ToArray();
        }
        /// <summary>
        /// Returns a collection of list templates, the method will filter list templates first using the using the collection of (AND filtered) RuntimeFields
        /// </summary>
        /// <param name="filterFields"></param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.ListTemplate[] GetListTemplates(RuntimeField[] filterFields)
        {
            var listTemplates = _context.ClientContext.LoadQuery(_context.ClientContext.Web.ListTemplates.IncludeWithDefaultProperties());
            _context.ClientContext.ExecuteQuery();

            // Filters apply one after another with AND semantics, as for sub webs. Unknown names
            // are ignored.
            foreach (var filterField in filterFields)
            {
                switch (filterField.InternalName)
                {
                    case "Name":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.Name.Equals(filterField.Value.ToString(), StringComparison.InvariantCultureIgnoreCase));
                        break;
                    case "Description":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.Description.Equals(filterField.Value.ToString(), StringComparison.InvariantCultureIgnoreCase));
                        break;
                    case "AllowsFolderCreation":
                        bool allowsFolderCreation = false;
                        // Only a value that parses as true keeps the templates that allow folders.
                        // Anything else, including unparsable text, keeps those that do not.
                        if (bool.TryParse(filterField.Value.ToString(), out allowsFolderCreation) && allowsFolderCreation)
                        {
                            listTemplates = listTemplates.Where(listTemplate => listTemplate.AllowsFolderCreation);
                        }
                        else
                        {
                            listTemplates = listTemplates.Where(listTemplate => !listTemplate.AllowsFolderCreation);
                        }
                        break;
                    case "BaseType":
                        BaseType targetBaseType;
                        try
                        {
                            // The parse ignores case, so "documentlibrary" is accepted. Any parse
                            // failure is replaced by an exception naming the offending value.
                            targetBaseType = (BaseType)Enum.Parse(typeof(BaseType), filterField.Value.ToString(), true);
                        }
                        catch
                        {
                            throw new Exception(string.Format(Resources.error_InvalidListBaseType, filterField.Value.ToString()));
                        }
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.BaseType.Equals(targetBaseType));
                        break;
                    case "FeatureId":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.FeatureId.Equals(new Guid(filterField.Value.ToString())));
                        break;
                    case "Hidden":
                        // IsTrue maps anything but a true string to false, so an unparsable value
                        // selects the templates whose Hidden is false.
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.Hidden == IsTrue(filterField.Value));
                        break;
                    case "ImageUrl":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.ImageUrl.Equals(filterField.Value.ToString(), StringComparison.InvariantCultureIgnoreCase));
                        break;
                    case "InternalName":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.InternalName.Equals(filterField.Value.ToString(), StringComparison.InvariantCultureIgnoreCase));
                        break;
                    case "IsCustomTemplate":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.IsCustomTemplate == IsTrue(filterField.Value));
                        break;
                    case "ListTemplateTypeKind":
                        int targetTypeKind;
                        // A non-integer value silently drops this filter instead of failing, so
                        // the result is not narrowed by type kind.
                        if (int.TryParse(filterField.Value.ToString(), out targetTypeKind))
                        {
                            listTemplates = listTemplates.Where(listTemplate => listTemplate.ListTemplateTypeKind.Equals(targetTypeKind));
                        }
                        break;
                    case "OnQuickLaunch":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.OnQuickLaunch == IsTrue(filterField.Value));
                        break;
                    case "Unique":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.Unique == IsTrue(filterField.Value));
                        break;
                }
            }
            return listTemplates.ToArray();
        }
        /// <summary>
        /// Returns a specific list template
        /// </summary>
        /// <param name="listTemplateName"></param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.ListTemplate GetListTemplate(string listTemplateName)
        {
            // Exact Name match on the server first, then a case-insensitive Name match over all
            // templates. The first match is returned, and no match in either pass raises an
            // exception.
            var listTemplates = _context.ClientContext.LoadQuery(_context.ClientContext.Web.ListTemplates.Where(listTemp => listTemp.Name == listTemplateName).IncludeWithDefaultProperties());
            _context.ClientContext.ExecuteQuery();
            if (listTemplates.Count() > 0) return listTemplates.First();

            listTemplates = GetListTemplates(new RuntimeField[] { new RuntimeField("Name", listTemplateName) });
            if (listTemplates.Count() > 0) return listTemplates.First();

            throw new Exception(string.Format(Resources.error_ListTemplateNotFound, listTemplateName));
        }

        /// <summary>
        /// Returns a collection of available web templates within the current web
        /// </summary>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.WebTemplate[] GetWebTemplates()
        {
            // Requests templates for the current UI culture's LCID and, through the true argument,
            // those available across languages too. The result therefore depends on the calling
            // thread's UI culture.
            var webTemplates = _context.ClientContext.Web.GetAvailableWebTemplates((uint)CultureInfo.CurrentUICulture.LCID, true);
            _context.ClientContext.Load(webTemplates);
            _context.ClientContext.ExecuteQuery();
            return webTemplates.ToArray();
        }
        /// <summary>
        /// Returns a specific web template by title or name
        /// </summary>
        /// <param name="webTitleOrName"></param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.WebTemplate GetWebTemplate(string webTitleOrName)
        {
            // First tries an exact Title match on the server; the loop below also accepts the Name
            // and ignores case.
            var webTemplates = _context.ClientContext.LoadQuery(_context.ClientContext.Web.GetAvailableWebTemplates((uint)CultureInfo.CurrentUICulture.LCID, true).Where(webTemp => webTemp.Title == webTitleOrName).IncludeWithDefaultProperties());
            _context.ClientContext.ExecuteQuery();
            if (webTemplates.Count() > 0) return webTemplates.First();

            foreach (var webTemplate in this.GetWebTemplates())
            {
                // ToLower uses the current culture, so which template matches can vary with the
                // thread's culture. The first template in the returned order wins.
                if (webTemplate.Title.ToLower().Equals(webTitleOrName.ToLower()) || webTemplate.Name.ToLower().Equals(webTitleOrName.ToLower()))
                {
                    return webTemplate;
                }
            }
            throw new Exception(string.Format(Resources.error_WebTemplateNotFound, webTitleOrName));
        }
        private static bool IsTrue(object value)
        {
            bool result;
            // True only for a string that bool.TryParse reads as true, ignoring case. A null value
            // throws on ToString.
            return bool.TryParse(value.ToString(), out result) && result;
        }
        #endregion
        #region Update
        public Microsoft.SharePoint.Client.Web UpdateWeb(string webRelativeUrl, string title, string description)
        {
            Microsoft.SharePoint.Client.Web web = null;
            // Exactly "/" targets the context's own web. Any other value, including an empty
            // string, is resolved as a sub web through TryAndGetWeb.
            if (webRelativeUrl.Equals("/"))
            {
                web = _context.ClientContext.Web;
            }
            else
            {
                web = this.TryAndGetWeb(webRelativeUrl);
            }

            // A missing sub web leaves web null, and null is returned without an exception, so
            // callers must check for it.
            if (web != null)
            {
                // A null argument leaves that property unchanged, while an empty string clears it.
                if (title != null) web.Title = title;
                if (description != null) web.Description = description;
                web.Update();
                _context.ClientContext.ExecuteQuery();
            }
            return web;
        }
        #endregion
        #endregion

    }
}
