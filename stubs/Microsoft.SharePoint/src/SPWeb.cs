// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A web of a site collection with its lists and sub-webs, held in memory.
    /// </summary>
    public class SPWeb : SPSecurableObject, IDisposable
    {
        internal SPWeb(SPSite site, SPWeb parent, string url, string title)
        {
            Site = site;
            ParentWeb = parent;
            Url = url;
            Title = title;
            ID = Guid.NewGuid();
            Lists = new SPListCollection(this);
            Webs = new SPWebCollection(this);
            Navigation = new Navigation.SPNavigation();
            Folders = new SPFolderCollection(ServerRelativeUrl);
            Features = new SPFeatureCollection(this);
            Roles = new SPRoleCollection(this);
            WebTemplate = "STS";
            UIVersion = 15;
        }

        public Guid ID { get; private set; }

        public string Title { get; set; }

        public string Url { get; private set; }

        /// <summary>The style sheet of the web's theme; null when it has none.</summary>
        public string ThemeCssUrl { get; set; }

        public string ServerRelativeUrl
        {
            get
            {
                string path = new Uri(Url).AbsolutePath;
                return path.Length == 0 ? "/" : path;
            }
            set { Url = new Uri(new Uri(Url), value).ToString().TrimEnd('/'); }
        }

        /// <summary>
        /// The last part of the web's URL; empty for a root web.
        /// </summary>
        public string Name
        {
            get { return IsRootWeb ? string.Empty : Url.TrimEnd('/').Substring(Url.TrimEnd('/').LastIndexOf('/') + 1); }
        }

        public string Description { get; set; }

        public SPContentTypeCollection ContentTypes { get; } = new SPContentTypeCollection();

        /// <summary>
        /// False for a web asked for by a name its parent holds none of.
        /// </summary>
        public bool Exists { get; internal set; } = true;

        /// <summary>
        /// The number of the template the web was made from; 1 (team site) unless applied.
        /// </summary>
        public int WebTemplateId { get; private set; } = 1;

        /// <summary>
        /// The locale id of the web's language; 1033 (English) unless it was made with another.
        /// </summary>
        public uint Language { get; internal set; } = 1033;

        public void ApplyWebTemplate(SPWebTemplate webTemplate)
        {
            WebTemplate = webTemplate.Name;
            WebTemplateId = webTemplate.ID;
        }

        public bool Provisioned
        {
            get { return true; }
        }

        /// <summary>
        /// The permission levels in the older object model.
        /// </summary>
        public SPRoleCollection Roles { get; private set; }

        internal override SPSecurableObject ParentSecurable
        {
            get { return ParentWeb; }
        }

        /// <summary>
        /// The list at the server-relative URL of its root folder.
        /// </summary>
        public SPList GetList(string strUrl)
        {
            foreach (SPList list in Lists)
                if (string.Equals(list.RootFolder.Url.TrimEnd('/'), strUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                    return list;
            throw new System.IO.FileNotFoundException("There is no list at " + strUrl + ".");
        }

        /// <summary>
        /// The folder at the URL, with the list whose root folder holds it.
        /// </summary>
        public SPFolder GetFolder(string strUrl)
        {
            string url = strUrl.StartsWith("/") ? strUrl : ServerRelativeUrl.TrimEnd('/') + "/" + strUrl;
            SPFolder folder = new SPFolder(url);
            foreach (SPList list in Lists)
                if (url.StartsWith(list.RootFolder.Url, StringComparison.OrdinalIgnoreCase))
                    folder.ParentListId = list.ID;
            return folder;
        }

        public SPList GetCatalog(SPListTemplateType typeCatalog)
        {
            foreach (SPList list in Lists)
                if (list.BaseTemplate == typeCatalog)
                    return list;
            throw new SPException("The web has no catalog of type " + typeCatalog + ".");
        }

        /// <summary>
        /// The items of the lists the query names (by id) in this web, or with a Webs scope in its
        /// sub webs too, that match its Where clause: one row each with the web and list ids, the
        /// item id and the fields the query asks for.
        /// </summary>
        public System.Data.DataTable GetSiteData(SPSiteDataQuery query)
        {
            System.Data.DataTable table = new System.Data.DataTable();
            table.Columns.Add("WebID");
            table.Columns.Add("ListID");
            table.Columns.Add("ID");
            List<string> fields = new List<string>();
            if (!string.IsNullOrEmpty(query.ViewFields))
            {
                foreach (System.Xml.Linq.XElement fieldRef in System.Xml.Linq.XElement.Parse("<v>" + query.ViewFields + "</v>").Elements("FieldRef"))
                {
                    string name = (string)fieldRef.Attribute("Name");
                    if (!table.Columns.Contains(name))
                        table.Columns.Add(name);
                    fields.Add(name);
                }
            }
            List<string> listIds = new List<string>();
            if (!string.IsNullOrEmpty(query.Lists))
            {
                foreach (System.Xml.Linq.XElement list in System.Xml.Linq.XElement.Parse(query.Lists).Elements("List"))
                    listIds.Add(((string)list.Attribute("ID")).Trim('{', '}'));
            }
            List<SPWeb> webs = new List<SPWeb> { this };
            if (!string.IsNullOrEmpty(query.Webs))
            {
                for (int i = 0; i < webs.Count; i++)
                    foreach (SPWeb sub in webs[i].Webs)
                        webs.Add(sub);
            }
            foreach (SPWeb web in webs)
            {
                foreach (SPList list in web.Lists)
                {
                    if (!listIds.Exists(id => new Guid(id) == list.ID))
                        continue;
                    foreach (SPListItem item in list.GetItems(new SPQuery { Query = query.Query }))
                    {
                        if (query.RowLimit > 0 && table.Rows.Count >= query.RowLimit)
                            return table;
                        System.Data.DataRow row = table.NewRow();
                        row["WebID"] = web.ID.ToString("B");
                        row["ListID"] = list.ID.ToString("B");
                        row["ID"] = item.ID;
                        foreach (string field in fields)
                            if (list.Fields.ContainsField(field))
                                row[field] = item[field];
                        table.Rows.Add(row);
                    }
                }
            }
            return table;
        }

        public SPSite Site { get; private set; }

        public SPWeb ParentWeb { get; private set; }

        public bool AllowUnsafeUpdates { get; set; }

        public SPFolderCollection Folders { get; private set; }

        public bool IsRootWeb
        {
            get { return ParentWeb == null; }
        }

        /// <summary>
        /// The site definition the web was made from.
        /// </summary>
        public string WebTemplate { get; set; }

        public int UIVersion { get; set; }

        /// <summary>
        /// The webs are this process's own, so its user administers them.
        /// </summary>
        public bool UserIsSiteAdmin
        {
            get { return true; }
        }

        public bool UserIsWebAdmin
        {
            get { return true; }
        }

        public SPFeatureCollection Features { get; private set; }

        public SPGroupCollection SiteGroups
        {
            get { return Site.Groups; }
        }

        public SPGroupCollection Groups
        {
            get { return Site.Groups; }
        }

        public SPGroup AssociatedOwnerGroup { get; set; }

        public SPGroup AssociatedMemberGroup { get; set; }

        public SPGroup AssociatedVisitorGroup { get; set; }

        public SPUserCollection SiteAdministrators
        {
            get { return Site.Administrators; }
        }

        public SPUserCollection SiteUsers
        {
            get { return Site.Users; }
        }

        public SPUserCollection AllUsers
        {
            get { return Site.Users; }
        }

        /// <summary>The user this process runs as.</summary>
        public SPUser CurrentUser
        {
            get { return EnsureUser(Environment.UserDomainName + "\\" + Environment.UserName); }
        }

        /// <summary>The users of the web: here those of its site collection.</summary>
        public SPUserCollection Users
        {
            get { return Site.Users; }
        }

        public SPRoleDefinitionCollection RoleDefinitions { get; } = new SPRoleDefinitionCollection();

        /// <summary>
        /// Whether the user, or a group that holds the user, is assigned a permission level that
        /// grants all the rights asked.
        /// </summary>
        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            foreach (SPRoleAssignment assignment in RoleAssignments.Assignments)
            {
                SPUser user = assignment.Member as SPUser;
                SPGroup group = assignment.Member as SPGroup;
                bool holdsUser = user != null ? string.Equals(user.LoginName, login, StringComparison.OrdinalIgnoreCase) : group.Users.Find(login) != null;
                if (!holdsUser) continue;
                foreach (SPRoleDefinition definition in assignment.RoleDefinitionBindings.Definitions)
                {
                    if ((definition.BasePermissions & permissionMask) == permissionMask)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The user with the login name, added to the site collection first if needed.
        /// </summary>
        public SPUser EnsureUser(string logonName)
        {
            SPUser user = Site.Users.Find(logonName);
            if (user == null)
            {
                user = new SPUser(logonName, logonName) { ID = Site.Users.Count + 1 };
                Site.Users.Add(user);
            }
            return user;
        }

        public void Close()
        {
        }

        public bool QuickLaunchEnabled { get; set; }

        public Navigation.SPNavigation Navigation { get; private set; }

        /// <summary>
        /// The list templates of the web: the generic list and the document library.
        /// </summary>
        public SPListTemplate[] ListTemplates
        {
            get { return new[] { new SPListTemplate("Custom List", SPListTemplateType.GenericList), new SPListTemplate("Document Library", SPListTemplateType.DocumentLibrary) }; }
        }

        public SPFile GetFile(string strUrl)
        {
            return new SPFile(strUrl);
        }

        public SPListCollection Lists { get; private set; }

        public SPWebCollection Webs { get; private set; }

        internal SPWeb FindWeb(string relativeUrl)
        {
            foreach (SPWeb web in Webs)
            {
                string rest = web.Url.Substring(Site.Url.Length).Trim('/');
                if (string.Equals(rest, relativeUrl, StringComparison.OrdinalIgnoreCase))
                    return web;
                SPWeb found = web.FindWeb(relativeUrl);
                if (found != null)
                    return found;
            }
            return null;
        }

        public override string ToString()
        {
            return Title;
        }

        public void Update()
        {
        }

        public void Dispose()
        {
        }
    }
}
