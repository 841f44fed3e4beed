using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management;
using System.Security.Principal;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Xml;

using SourceCode.SharePoint.Utilities;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
#pragma warning disable  //Disable to remove ASP.NET 5 Redundant warning temporarily until better solution is discovered
#pragma warning restore 1591
namespace SourceCode.SharePoint
{
    /// <summary>
    /// Wraps a context for site, group and role queries; it disposes that context only when it
    /// created it.
    /// </summary>
    public class Security : IDisposable
    {
        /// <summary>
        /// CALRELIO Token Security Method delegate.
        /// </summary>
        public delegate void K2TokenSecurityMethod();

        private K2SPContext _context = new K2SPContext();
        private Boolean _allowDispose = true;

        /// <summary>
        /// Basic constructor which elevates the context provided by the CodeContext
        /// </summary>
        public Security()
        {
            this._context.InitializeElevatedContext();
        }

        /// <summary>
        /// Constructor meant to accept a native K2SPContext.
        /// </summary>
        /// <param name="context"></param>
        public Security(K2SPContext context)
        {
            this._context = context;
            // A context passed in belongs to the caller, so Dispose leaves it alone.
            this._allowDispose = false; // The CodeContext should dispose this later if need be.
        }

        public Security(SPSite site) : this(site.Url)
        {
        }

        /// <summary>
        /// This special constructor uses both Administration and Elevated contexts to "hydrate" a fully
        /// administrator context.  By design, the elevation occurs first so the contexts do not really
        /// overlap until the hydration stage.
        /// </summary>
        /// <param name="siteUrl"></param>
        public Security(String siteUrl)
        {
            // Admin context is initialised before the elevated one for the given site.
            this._context.InitializeAdminContext();
            this._context.InitializeElevatedContext(siteUrl);
        }
        #region Public Site, Group and Role API methods

        /// <summary>
        /// GetSiteUsers() retrives a list of logins (a.k.a. loginname) for users in the current web.
        /// To encourage reuse, this function can be reimplemented with a lambda func<> param that uses SPListItems
        /// for easier, type-safe evaluation as to which users ought to be returned.
        /// Examples:
        /// - to retrieve the list of users that have particular role assignments in the web.
        /// - to retrieve users in the web but within particular AD groups/OUs
        /// - etc.
        /// </summary>
        public string[] GetSiteUsers()
        {
            List<string> users = new List<string>();

            // Users of the current web only, not every user of the site collection.
            foreach (SPUser user in this._context.Web.Users)
            {
                users.Add(user.LoginName);
            }

            return users.ToArray();
        }

        /// <summary>
        /// GroupsWithSpecificRoles retrieves a list of groups that have a specific role type.  This is the "top-level" call for all of the Group/Role interaction. 
        /// It also supports sending in a List of Role Types to query against.
        /// Also direct callers to the K2SPServicePermissions.
        /// </summary>
        /// <param name="roleTypes"></param>
        /// <returns></returns>
        public string[] GetGroupsWithSpecificRoles(List<SPRoleType> roleTypes)
        {
            List<string> qualifiedGroups = new List<string>(), tempGroups;
            foreach (SPRoleType roleType in roleTypes)
            {
                tempGroups = new List<string>(GetGroupsWithSpecificRole(roleType));
                foreach (string tg in tempGroups)
                {
                    // Duplicates are dropped so a group holding several requested roles is listed
                    // once, in first-seen order.
                    if (!qualifiedGroups.Contains(tg))
                        qualifiedGroups.Add(tg);
                }
            }
            return qualifiedGroups.ToArray();
        }

        public string[] GetGroupsWithSpecificRole(SPRoleType roleType)
        {
            // Instantiate Qualified List
            List<string> qualifiedGroups = new List<string>();

            // Get ContributeRoleDef Role Definition based on SPRoleType provided in argument [roleType].
            SPRoleDefinition roleDef = this._context.Site.RootWeb.RoleDefinitions.GetByType(roleType);

            foreach (SPGroup group in this._context.Site.RootWeb.SiteGroups)
            {
                // Check if the group has any roles set attemping to make querying group roles only
                // when necessary; instead of querying all groups which can be slow in some cases.
                if (group.Roles.Count > 0)
                {
                    // Roles are read from the root web's assignments, so the result describes the
                    // site collection root, not a subweb with unique permissions.
                    SPRoleAssignment roleAssignment = this._context.Site.RootWeb.RoleAssignments.GetAssignmentByPrincipal(group);
                    if (roleAssignment.RoleDefinitionBindings.Contains(roleDef))
                    {
                        qualifiedGroups.Add(group.Name);
                    }
                }
            }
            return qualifiedGroups.ToArray();
        }

        public bool DoesGroupHaveAnyOneSpecificRole(string groupName, List<SPRoleType> roleTypes)
        {
            foreach (SPRoleType roleType in roleTypes)
            {
                if (DoesGroupsHaveSpecificRole(groupName, roleType))
                    return true;
            }
            return false;
        }

        public bool DoesGroupsHaveSpecificRole(string groupName, SPRoleType roleType)
        {
            bool status = false;
            // The group is looked up by name in the current web, while roles are read from the
            // root web.
            SPGroup group;
            try
            {
                group = this._context.Web.SiteGroups[groupName];
            }
            catch (SPException)
            {
                return false;
            }
            SPRoleDefinition roleDef = null;
            SPRoleAssignment roleAssignment = null;

            if (group != null)
            {
                try
                {
                    roleAssignment = this._context.Site.RootWeb.RoleAssignments.GetAssignmentByPrincipal(group);
                }
                catch (ArgumentException)
                {
                    return false;
                }
                roleDef = this._context.Site.RootWeb.RoleDefinitions.GetByType(roleType);
                // A group with no roles returns false without inspecting its assignment.
                if (group.Roles.Count > 0)
                {
                    if (roleAssignment.RoleDefinitionBindings.Contains(roleDef))
                        status = true;
                }
            }

            return status;
        }

        /// <summary>
        /// GetSiteCollectionAdministrators() retrives a list of logins (a.k.a. loginname) for users that are setup as Site Collection Administrators.
        /// </summary>
        /// <returns>Returns string array of site collection administrators</returns>
        public string[] GetSiteCollectionAdministrators()
        {
            List<string> admins = new List<string>();

            foreach (SPUser user in this._context.Web.Users)
            {
                if (user.IsSiteAdmin)
                {
                    admins.Add(user.LoginName);
                }
            }

            return admins.ToArray();
        }

        /// <summary>
        /// DoesUserHavePermissions() retrieves a boolean indicator as to the status of a single permission
        /// for a given MOSS user "loginname".
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public bool DoesUserHavePermissions(string userName, SPBasePermissions permission)
        {
            return this._context.Web.DoesUserHavePermissions(userName, permission);
        }

        public bool DoesUserHavePermissions(string userName, SPRoleType roleType)
        {
            SPRoleDefinition roleDef = this._context.Site.RootWeb.RoleDefinitions.GetByType(roleType);
            // The role is reduced to its base permission mask; the user passes if it holds all of
            // those permissions by any route.
            return this._context.Web.DoesUserHavePermissions(userName, roleDef.BasePermissions);
        }

        /// <summary>
        /// UserIsSiteAdministrator() retrives a boolean answer as to the status of a MOSS user's ability to administrator the SharePoint site.
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public bool UserIsSiteAdministrator(string userName)
        {
            // The calling account must itself be a site admin, otherwise this throws instead of
            // answering.
            if (!(this._context.Web.UserIsSiteAdmin))
            {
                throw new UnauthorizedAccessException();
            }

            foreach (SPUser user in this._context.Web.SiteAdministrators)
            {
                // Login names are compared case-insensitively.
                if (user.LoginName.Equals(userName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// CurrentUserIsSiteAdministrator() takes the current user and passes it to the IsUserSiteAdminUsingWebSvc function for analysis; returns
        /// a boolean answer as to the status of a MOSS user's ability to administrator the SharePoint site.
        /// </summary>
        public bool CurrentUserIsSiteAdministrator()
        {
            try
            {
                // Checks the process's Windows identity against the usergroup web service;
                // UnauthorizedAccessException is mapped to false.
                return this.IsUserSiteAdminUsingWebSvc(WindowsIdentity.GetCurrent().Name);
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }


        /// <summary>
        /// AddUserToSiteAdministratorsGroup() Adds user to Site Administrators Group (a.k.a. Site Collection Administrators)
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="email"></param>
        /// <param name="displayName"></param>
        /// <param name="notes"></param>
        public void AddUserToSiteAdministratorsGroup(string userName, string email, string displayName, string notes)
        {
            SPUser targetUser = EnsureUserSPUser(this._context.Web, userName, email, displayName, notes);
            // Both the user and the web are updated so the admin flag is saved.
            targetUser.IsSiteAdmin = true;
            targetUser.Update();
            this._context.Web.Update();
        }

        // Placeholder function to convert to SPRoleDefinition
        public void AddUser(string username, SPRoleType roleType)
        {
            SPRoleDefinition roleDef = this._context.Site.RootWeb.RoleDefinitions.GetByType(roleType);
            this.AddUser(username, roleDef);
        }

        // Primary function has roleDef passed-in and not resolved at this point.
        public void AddUser(string username, SPRoleDefinition roleDef)
        {
            // The user is created or resolved first, since a role assignment needs an existing
            // principal.
            SPUser user = EnsureUserSPUser(this._context.Web, username, "", "", "");

            SPRoleAssignment roleAssignment = new SPRoleAssignment(user);

            roleAssignment.RoleDefinitionBindings.Add(roleDef);
            // Adding the assignment applies the role immediately; no explicit web update is made
            // here.
            this._context.Web.RoleAssignments.Add(roleAssignment);
        }
        #endregion

        #region Public Static Servie utility methods

        public class Entity
        {
            private string _Name;

            private string _SPLoginName;

            private string _ClaimType;

            private string _OriginalIssuer;

            private string _SecurityLabel;

            private string _ValueType;

            public Entity()
            {

            }

            public Entity(string name, string originalIssuer)
            {
                this.Name = name;
                this.OriginalIssuer = originalIssuer;
            }

            public Entity(string name, string originalIssuer, string claimType, string valueType)
            {
                this.Name = name;
                this.ClaimType = claimType;
                this.OriginalIssuer = originalIssuer;
                this.ValueType = valueType;
            }

            public string Name
            {
                get { return this._Name; }
                set { this._Name = value; }
            }

            public string SPLoginName
            {
                get { return this._SPLoginName; }
                set { this._SPLoginName = value; }
            }

            public string ClaimType
            {
                get { return this._ClaimType; }
                set { this._ClaimType = value; }
            }

            public string OriginalIssuer
            {
                get { return this._OriginalIssuer; }
                set { this._OriginalIssuer = value; }
            }

            public string OriginalIssuerPipeName
            {
                get
                {
                    if (String.IsNullOrEmpty(this.OriginalIssuer))
                    {
                        this.OriginalIssuer = String.Empty;
                    }
                    return this.OriginalIssuer + "|" + this.Name;
                }
            }

            public string SecurityLabel
            {
                get { return this._SecurityLabel; }
                set { this._SecurityLabel = value; }
            }

            public string ValueType
            {
                get { return this._ValueType; }
                set { this._ValueType = value; }
            }

        }

        public class FQNEntity : Entity
        {
            private string _FQN;

            private bool _IsEveryone;

            private bool _IsDomainGroup;

            private bool _IsSPGroup;

            public string FQN
            {
                get { return this._FQN; }
                set { this._FQN = value; }
            }

            public bool IsEveryone
            {
                get { return this._IsEveryone; }
                set { this._IsEveryone = value; }
            }

            public bool IsDomainGroup
            {
                get { return this._IsDomainGroup; }
                set { this._IsDomainGroup = value; }
            }

            public bool IsSPGroup
            {
                get { return this._IsSPGroup; }
                set { this._IsSPGroup = value; }
            }

            public PermissionsTypes PermissionsType
            {
                get
                {
                    // Everyone, domain groups and SharePoint groups all count as Group; anything
                    // else is User.
                    if (this.IsEveryone || this.IsDomainGroup || this.IsSPGroup)
                        return PermissionsTypes.Group;
                    else
                        return PermissionsTypes.User;
                }
            }

            public enum PermissionsTypes
            {
                User = 0,
                Group = 1, // Contains an "Everyone" or Active Directory group or SP group
            }
        }

        /// <summary>
        /// Resolves the current user of the web into an Entity structure.
        /// </summary>
        /// <param name="targetWeb">Web whose current user is resolved.</param>
        /// <returns></returns>
        public static Entity ResolveEntity(SPWeb targetWeb)
        {
            return ResolveEntity(targetWeb.CurrentUser.LoginName, targetWeb);
        }

        public static Entity ResolveEntity(IIdentity entity, SPWeb targetWeb)
        {
            return ResolveEntity(entity.Name, targetWeb);
        }

        public static Entity ResolveEntity(string entity, SPWeb targetWeb)
        {
            Entity ue = new Entity();
            // The SharePoint system account is replaced by the application pool account, since
            // that is the Windows identity doing the work.
            if (entity.Equals("sharepoint\\system", StringComparison.OrdinalIgnoreCase))
            {
                entity = targetWeb.Site.WebApplication.ApplicationPool.Username.ToString();
            }

            ue.Name = entity;
            // Every entity resolved here is labelled with the "Windows" issuer, whatever the login
            // form.
            ue.OriginalIssuer = "Windows";
            return ue;
        }

        public static SPUser EnsureUserSPUser(SPWeb targetWeb, string userName, string email, string displayName, string notes)
        {
            SPUser user = null;

            // Under forms authentication EnsureUser is not used; the user is searched for
            // case-insensitively in AllUsers and added if absent, using the given email, display
            // name and notes.
            if (targetWeb.Site.WebApplication.Policies.AuthenticationMode == AuthenticationMode.Forms)
            {
                foreach (SPUser u in targetWeb.AllUsers)
                {
                    if (u.LoginName.Equals(userName, StringComparison.OrdinalIgnoreCase))
                    {
                        user = u;
                        break;
                    }
                }
                if (user == null)
                {
                    targetWeb.AllUsers.Add(userName, email, displayName, notes);
                    user = targetWeb.AllUsers[userName];
                }
            }
            else
            {
                // Under other authentication modes the given email, display name and notes are
                // ignored.
                user = targetWeb.EnsureUser(userName);
            }

            return user;
        }

        /// <summary>
        /// IsUserSiteAdminUsingWebSvc() queries the UserGroups MOSS web service for determining if a given user is site administrator
        /// in the current application context; this is done via a raw HTTP POST.
        /// This function is meant to imitate the UserGroup.ashx web service but harness the elevation/impersonation logic to make sure
        /// that the Application Object Cache is also valid. NOTE: The Object Cache can only be elevated through the usage of an elevated
        /// HttpContext via a SharePoint WebService.
        /// </summary>
        /// <param name="userName"></param>
        /// <returns>Returns a boolean value as to whether the given user is a site admin or not.</returns>
        public bool IsUserSiteAdminUsingWebSvc(string userName)
        {
            try
            {
                String siteUrl = this._context.Site.Url;
                Stream permissionsXml = null;
                StreamReader readerStream = null;
                CredentialCache credCache = Utils.GetDefaultCredentialCache(siteUrl);

                try
                {
                    // The default credentials are tried first; only on a 401 is the application
                    // pool credential cache tried.
                    permissionsXml = GetPermissionsXmlFromWebSvc(siteUrl, credCache);
                }
                catch (WebException ex)
                {
                    // WindowsIdentity-based authentication available?
                    if (ex.Response != null)
                    {
                        if ((ex.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                        {
                            try
                            {
                                credCache = Utils.GetSPAppPoolCredentialCache(siteUrl);
                                permissionsXml = GetPermissionsXmlFromWebSvc(siteUrl, credCache);
                            }
                            catch (WebException webEx)
                            {
                                if (webEx.Response != null)
                                {
                                    if ((webEx.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                                    {
                                        // Throw an error as the CurrentWindowsIdentity and the SharePoint AppPool credentials do not work - report back to the caller as such
                                        throw new UnauthorizedAccessException("The current user does not have the required permission to verify rights of the specified user.");
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string exMsg = ex.Message;
                }

                // If both requests failed, permissionsXml is null; the reader then throws and the
                // outer catch turns that into false.
                readerStream = new StreamReader(permissionsXml);
                XmlTextReader permsReader = new XmlTextReader(readerStream);
                // DTDs are prohibited and no resolver is set, so the response cannot pull in
                // external entities.
                permsReader.DtdProcessing = DtdProcessing.Prohibit;
                permsReader.XmlResolver = null;
                try
                {
                    while (permsReader.Read())
                    {
                        if (permsReader.HasAttributes)
                        {
                            if (permsReader.MoveToAttribute("LoginName"))
                            {
                                // IsSiteAdmin is read only on the element whose LoginName matches
                                // case-insensitively; the first match reporting "true" returns.
                                if (permsReader.Value.Equals(userName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    permsReader.MoveToAttribute("IsSiteAdmin");
                                    if (permsReader.Value.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    permsReader.Close();
                }
            }
            catch
            {
                // Suppress if you are unable to determine whether of not the user masked is a site administrator
            }
            return false;
        }

        public static Stream GetPermissionsXmlFromWebSvc(string siteUrl, CredentialCache credCache)
        {
            const string _USERGROUP_ASMX_GETUSERCOLLECTIONFROMSITE_ENVELOPE = @"<soap:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'   xmlns:xsd='http://www.w3.org/2001/XMLSchema'   xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'>  <soap:Body>    <GetUserCollectionFromSite xmlns='http://schemas.microsoft.com/sharepoint/soap/directory/' />  </soap:Body></soap:Envelope>";
            // The service path is appended directly, so siteUrl must not end with a slash.
            string serviceUri = siteUrl + "/_vti_bin/usergroup.asmx";

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(serviceUri);
            request.Headers.Add(@"SOAPAction", "http://schemas.microsoft.com/sharepoint/soap/directory/GetUserCollectionFromSite");
            request.ContentType = "text/xml;charset=\"utf-8\"";
            request.Accept = "text/xml";
            request.Method = "POST";
            // The length is the byte count of the envelope without a BOM, which matches what
            // StreamWriter writes by default as UTF-8.
            request.ContentLength = new UTF8Encoding(false).GetByteCount(_USERGROUP_ASMX_GETUSERCOLLECTIONFROMSITE_ENVELOPE);

            request.Credentials = credCache;

            using (Stream stream = request.GetRequestStream())
            {
                using (StreamWriter sw = new StreamWriter(stream))
                {
                    sw.Write(_USERGROUP_ASMX_GETUSERCOLLECTIONFROMSITE_ENVELOPE);
                }
            }
            WebResponse response = request.GetResponse();
            // The response stream is handed to the caller, which must dispose it to free the
            // connection.
            return response.GetResponseStream();
        }

        /// <summary>
        /// CALRELIO Workspace will call this method which simply runs the delegate method passed-in as an argument.
        /// </summary>
        /// <param name="method">CALRELIO Token Security Method.</param>
        /// <param name="targetSiteUrl">The target site url.</param>
        internal static void RunWithElevatedPrivileges(K2TokenSecurityMethod method, String targetSiteUrl)
        {
            System.Security.Principal.IPrincipal currentPrincipal = System.Threading.Thread.CurrentPrincipal;
            // isClaimsSite is never set true here, so the principal is never restored by this
            // finally block.
            Boolean isClaimsSite = false;
            
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    method();
                }
                finally
                {
                    if (isClaimsSite)
                    {
                        System.Threading.Thread.CurrentPrincipal = currentPrincipal;
                    }
                }
            });
        }

        internal static void RunWithElevatedPrivileges(K2TokenSecurityMethod method)
        {
            System.Security.Principal.IPrincipal currentPrincipal = System.Threading.Thread.CurrentPrincipal;
            Boolean isClaimsSite = false;
            
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    method();
                }
                finally
                {
                    if (isClaimsSite)
                    {
                        System.Threading.Thread.CurrentPrincipal = currentPrincipal;
                    }
                }
            });
        }

        #endregion

        public void Dispose()
        {
            // Disposes only a context this instance created; a context given to the constructor is
            // left open.
            if (this._allowDispose)
                this._context.Dispose();
        }
    }
}
