// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A web of a site collection with its lists and sub-webs, held in memory.
    /// </summary>
    public class SPWeb : IDisposable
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

        public SPRoleAssignmentCollection RoleAssignments { get; } = new SPRoleAssignmentCollection();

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
