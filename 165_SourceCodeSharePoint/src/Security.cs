using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using SourceCode.SharePoint.Settings;
using System.Net;
using SourceCode.ServerManagement;
using System.Security.Principal;
using System.IO;
using SourceCode.Web.Utilities;
using System.Xml;
using System.Web.Configuration;
using System.Threading;
using SourceCode.SharePoint.Utilities;

namespace SourceCode.SharePoint
{
    /// <summary>
    /// Provides security methods for performing various operations.
    /// </summary>
    public class Security
        :
        IDisposable
    {
        /// <summary>
        /// This instance owns the default-created context and disposes it.
        /// </summary>
        private K2SPContext _context = new K2SPContext();
        private bool _allowDispose = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="Security"/> class.
        /// </summary>
        public Security()
        {
            _context.InitializeElevatedContext();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Security"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public Security(K2SPContext context)
        {
            _context = context;
            // A context passed in belongs to the caller, so Dispose leaves it open.
            _allowDispose = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Security"/> class.
        /// </summary>
        /// <param name="site">The site.</param>
        public Security(SPSite site)
            : this(site.Url)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Security"/> class.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        public Security(String siteUrl)
        {
            // The admin context is initialized before the elevated context for the given URL.
            _context.InitializeAdminContext();
            _context.InitializeElevatedContext(siteUrl);
        }

        /// <summary>
        /// Gets a users in the current context's web.
        /// </summary>
        /// <returns></returns>
        public String[] GetSiteUsers()
        {
            List<String> results = new List<String>();
            foreach (SPUser user in _context.Web.Users)
            {
                results.Add(user.LoginName);
            }
            return results.ToArray();
        }

        /// <summary>
        /// Gets the groups with specific roles.
        /// </summary>
        /// <param name="roleTypes">The role types.</param>
        /// <returns></returns>
        public String[] GetGroupsWithSpecificRoles(List<SPRoleType> roleTypes)
        {
            List<String> results = new List<String>();
            foreach (SPRoleType roleType in roleTypes)
            {
                foreach (String groupName in GetGroupsWithSpecificRole(roleType))
                {
                    // Removes duplicates across role types and keeps first-seen order. For
                    // example, a group holding both roles is listed once.
                    if (!results.Contains(groupName))
                    {
                        results.Add(groupName);
                    }
                }
            }
            return results.ToArray();
        }

        /// <summary>
        /// Gets a group name with a specific role.
        /// </summary>
        /// <param name="roleType">Type of the role.</param>
        /// <returns></returns>
        public String[] GetGroupsWithSpecificRole(SPRoleType roleType)
        {
            List<String> results = new List<String>();
            SPRoleDefinition roleDef = _context.Site.RootWeb.RoleDefinitions.GetByType(roleType);
            foreach (SPGroup group in _context.Site.RootWeb.SiteGroups)
            {
                // Groups with no roles are skipped before the assignment lookup, so the lookup
                // only runs for groups that have some assignment on the root web.
                if (group.Roles.Count > 0)
                {
                    if (_context.Site.RootWeb.RoleAssignments.GetAssignmentByPrincipal(group).RoleDefinitionBindings.Contains(roleDef))
                    {
                        results.Add(group.Name);
                    }
                }
            }
            return results.ToArray();
        }

        /// <summary>
        /// Does a group have any one of a list of specific roles.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="roleTypes">The role types.</param>
        /// <returns></returns>
        public Boolean DoesGroupHaveAnyOneSpecificRole(String groupName, List<SPRoleType> roleTypes)
        {
            foreach (SPRoleType role in roleTypes)
            {
                if (DoesGroupsHaveSpecificRole(groupName, role))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Does a group have a specific permission role.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="roleType">Type of the role.</param>
        /// <returns></returns>
        public Boolean DoesGroupsHaveSpecificRole(String groupName, SPRoleType roleType)
        {
            // The group is looked up in the current web's site groups, but the assignment and role
            // definition come from the root web.
            SPGroup group;
            try
            {
                group = _context.Web.SiteGroups[groupName];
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
                    roleAssignment = _context.Site.RootWeb.RoleAssignments.GetAssignmentByPrincipal(group);
                }
                catch (ArgumentException)
                {
                    return false;
                }
                roleDef = _context.Site.RootWeb.RoleDefinitions.GetByType(roleType);
                // A group with no roles returns false without checking bindings.
                if (group.Roles.Count > 0)
                {
                    if (roleAssignment.RoleDefinitionBindings.Contains(roleDef))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the site collection administrators.
        /// </summary>
        /// <returns></returns>
        public String[] GetSiteCollectionAdministrators()
        {
            List<String> admins = new List<String>();
            foreach (SPUser user in _context.Web.Users)
            {
                if (user.IsSiteAdmin)
                {
                    admins.Add(user.LoginName);
                }
            }
            return admins.ToArray();
        }

        /// <summary>
        /// Does the user have a certain permission.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="permission">The permission.</param>
        /// <returns></returns>
        public Boolean DoesUserHavePermissions(String userName, SPBasePermissions permission)
        {
            return _context.Web.DoesUserHavePermissions(userName, permission);
        }

        /// <summary>
        /// Does the user have a specific permission role.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="roleType">Type of the role.</param>
        /// <returns></returns>
        public Boolean DoesUserHavePermissions(String userName, SPRoleType roleType)
        {
            SPRoleDefinition roleDef = _context.Site.RootWeb.RoleDefinitions.GetByType(roleType);
            return _context.Web.DoesUserHavePermissions(userName, roleDef.BasePermissions);
        }

        /// <summary>
        /// Determines whether a user is a site collection administrator.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns>
        /// 	<c>true</c> if [is user site administrator] [the specified user name]; otherwise, <c>false</c>.
        /// </returns>
        public Boolean UserIsSiteAdministrator(String userName)
        {
            // Throws UnauthorizedAccessException unless the caller is a site collection admin, so
            // non-admins cannot probe other users' admin status.
            if (!_context.Web.UserIsSiteAdmin)
            { throw new UnauthorizedAccessException(); }
            foreach (SPUser site in _context.Web.SiteAdministrators)
            {
                // Login names are compared case-insensitively.
                if (site.LoginName.Equals(userName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Currents the user is site administrator.
        /// </summary>
        /// <returns></returns>
        public Boolean CurrentUserIsSiteAdministrator()
        {
            // Uses the process Windows identity name, not the SharePoint user. A permission
            // failure reported by the web-service check becomes false.
            try
            { return IsUserSiteAdminUsingWebSvc(System.Security.Principal.WindowsIdentity.GetCurrent().Name); }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Add's the user to site admin group.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="email">The email.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="notes">The notes.</param>
        public void AddUserToSiteAdministratorsGroup(String userName, String email, String displayName, String notes)
        {
            // In forms (claims) mode the user is looked up or added in AllUsers; in classic mode
            // EnsureUser is used.
            SPUser siteUser = Security.EnsureUserSPUser(_context.Web, userName, email, displayName, notes);
            // Both the user and the web are updated so the admin flag is saved.
            siteUser.IsSiteAdmin = true;
            siteUser.Update();
            _context.Web.Update();
        }

        /// <summary>
        /// Add's the user.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="roleType">Type of the role.</param>
        public void AddUser(String username, SPRoleType roleType)
        {
            SPRoleDefinition roleDef = _context.Site.RootWeb.RoleDefinitions.GetByType(roleType);
            AddUser(username, roleDef);
        }

        /// <summary>
        /// Add's the user.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="roleDef">The role def.</param>
        public void AddUser(String username, SPRoleDefinition roleDef)
        {
            // Email, display name and notes are empty, so a user added this way in forms mode has
            // only a login name.
            SPRoleAssignment roleAssignment = new SPRoleAssignment(Security.EnsureUserSPUser(_context.Web, username, "", "", ""));
            roleAssignment.RoleDefinitionBindings.Add(roleDef);
            // Adding a role assignment writes to the web at once; no separate Update is called.
            _context.Web.RoleAssignments.Add(roleAssignment);
        }

        /// <summary>
        /// Resolves the entity.
        /// </summary>
        /// <param name="targetWeb">The target web.</param>
        /// <returns></returns>
        public static Entity ResolveEntity(SPWeb targetWeb)
        {
            return Security.ResolveEntity(targetWeb.CurrentUser.LoginName, targetWeb);
        }

        /// <summary>
        /// Resolves the entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="targetWeb">The target web.</param>
        /// <returns></returns>
        public static Entity ResolveEntity(IIdentity entity, SPWeb targetWeb)
        {
            System.Web.Configuration.AuthenticationMode authenticationMode = System.Web.Configuration.AuthenticationMode.None;

            // The authentication mode is read through a site opened with the system account token,
            // and the site is disposed straight away. Only the enum value is kept.
            using (SPSite elevatedSite = new SPSite(targetWeb.Site.ID, targetWeb.Site.SystemAccount.UserToken))
            {
                authenticationMode = elevatedSite.WebApplication.Policies.AuthenticationMode;
            }

            // Forms mode here means the web application uses claims. The identity is then encoded
            // as a claim and resolved through the string overload's encoded-claim branch.
            if (authenticationMode.Equals(System.Web.Configuration.AuthenticationMode.Forms))
            {
                return ResolveEntity(Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local.GetUserIdentifierEncodedClaim(entity), targetWeb);
            }
            else
            {
                //IIdentity is guaranteed to be non-claims in classic mode 
                return ResolveEntity(entity.Name, targetWeb);
            }
        }

        /// <summary>
        /// Resolves the entity.
        /// </summary>
        /// <param name="pickerEntity">The picker entity.</param>
        /// <param name="targetWeb">The target web.</param>
        /// <returns></returns>
        public static Entity ResolveEntity(PickerEntity pickerEntity, SPWeb targetWeb)
        {
            // Picker entries without a claim go through full resolution by key. Entries with a
            // claim skip the elevated lookup and use the claim's value and issuer directly.
            if (pickerEntity.Claim == null)
            {
                return Security.ResolveEntity(pickerEntity.Key, targetWeb);
            }
            else
            {
                return new Entity(Security.ResolveEntityNameIfGroupSid(pickerEntity.Claim), pickerEntity.Claim.OriginalIssuer);
            }
        }

        /// <summary>
        /// Resolves the entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="targetWeb">The target web.</param>
        /// <returns></returns>
        public static Entity ResolveEntity(String entity, SPWeb targetWeb)
        {
            Entity workflowEntity = new Entity();
            //Resolve the App Pool user
            if (entity.Equals(@"sharepoint\system", StringComparison.OrdinalIgnoreCase))
            {
                entity = targetWeb.Site.WebApplication.ApplicationPool.Username.ToString();
            }

            //Do the rest of the tasks here elavated so that appropriate rights are available to run this operation.            
            using (SPSite elevatedSite = new SPSite(targetWeb.Site.ID, targetWeb.Site.SystemAccount.UserToken))
            {
                using (SPWeb elevatedWeb = elevatedSite.OpenWeb())
                {
                    Microsoft.SharePoint.Administration.Claims.SPClaim spClaim = null;

                    try
                    {
                        if (Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.IsEncodedClaim(entity))
                            spClaim = Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local.DecodeClaim(entity);
                        else
                        {
                            // The web's AllowUnsafeUpdates flag is saved and put back, so the
                            // elevated web is only opened for writes during EnsureUser.
                            bool result = elevatedWeb.AllowUnsafeUpdates;

                            elevatedWeb.AllowUnsafeUpdates = true;
                            SPUser siteUser = elevatedWeb.EnsureUser(entity);
                            // If EnsureUser throws, this restore is skipped. The web is disposed
                            // at the end of the using block anyway.
                            elevatedWeb.AllowUnsafeUpdates = result;

                            // Users in a claims web already have an encoded login name, which is
                            // decoded. Classic users are converted from the SPUser instead.
                            if (Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.IsEncodedClaim(siteUser.LoginName))
                                spClaim = Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local.DecodeClaim(siteUser.LoginName);
                            else
                                spClaim = Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local.ConvertSPUserToClaim(siteUser);
                        }

                        // Only claims issued by the local token service are checked further. For
                        // those, a Windows-provider claim or an "is authenticated" claim is not a
                        // usable name, so the display name of the ensured user is used instead.
                        if (spClaim.OriginalIssuer.ToLower().Equals(@"securitytokenservice"))
                        {
                            if ((spClaim.ClaimType.Equals(@"http://sharepoint.microsoft.com/claims/2009/08/isauthenticated") &&
                                 spClaim.Value.ToLower().Equals("true")) ||
                                (spClaim.ClaimType.Equals(@"http://schemas.microsoft.com/sharepoint/2009/08/claims/identityprovider") &&
                                 spClaim.Value.ToLower().Equals("windows")))
                            {
                                // Calls EnsureUser a second time on the original input; unsafe
                                // updates are no longer forced on here.
                                workflowEntity.Name = elevatedWeb.EnsureUser(entity).Name;
                            }
                            else
                            {
                                workflowEntity.Name = ResolveEntityNameIfGroupSid(spClaim);
                            }
                        }
                        else
                        {
                            workflowEntity.Name = ResolveEntityNameIfGroupSid(spClaim);
                        }

                        workflowEntity.ClaimType = spClaim.ClaimType;
                        workflowEntity.OriginalIssuer = spClaim.OriginalIssuer;
                        workflowEntity.ValueType = spClaim.ValueType;
                        
                    }
                    finally
                    {
                        spClaim = null;
                    }
                }
            }
            return workflowEntity;
        }

        /// <summary>
        /// Check if the SPClaim is a group and resolves the Sid into a human friendly name
        /// </summary>
        /// <param name="targetSPClaim"></param>
        /// <returns>Value of the SPClaim resolved into a human friendly name if its a sid</returns>
        public static string ResolveEntityNameIfGroupSid(Microsoft.SharePoint.Administration.Claims.SPClaim targetSPClaim)
        {
            // Only group SID claims are translated. Every other claim type returns its raw value
            // unchanged.
            if (targetSPClaim.ClaimType.Equals(@"http://schemas.microsoft.com/ws/2008/06/identity/claims/groupsid"))
            {
                string name;
                try
                {
                    // Any failure in the translation, such as an unknown or malformed SID, falls
                    // back to the raw SID string instead of throwing.
                    name = new SecurityIdentifier(targetSPClaim.Value).Translate(typeof(NTAccount)).Value;
                }
                catch
                {
                    name = targetSPClaim.Value;
                }
                return name;
            }
            else
            {
                return targetSPClaim.Value;
            }
        }

        /// <summary>
        /// Ensures the user S P user.
        /// </summary>
        /// <param name="targetWeb">The target web.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="email">The email.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="notes">The notes.</param>
        /// <returns></returns>
        public static SPUser EnsureUserSPUser(SPWeb targetWeb, String userName, String email, String displayName, String notes)
        {
            SPUser spUser = null;
            // In forms mode EnsureUser is not used. An exact case-insensitive login match is
            // searched first and the user is added only if none is found. This avoids a second
            // entry for the same account under a different claims encoding.
            if (targetWeb.Site.WebApplication.Policies.AuthenticationMode == AuthenticationMode.Forms)
            {
                foreach (SPUser existingUser in targetWeb.AllUsers)
                {
                    if (existingUser.LoginName.Equals(userName, StringComparison.OrdinalIgnoreCase))
                    {
                        spUser = existingUser;
                        break;
                    }
                }
                if (spUser == null)
                {
                    //if we still cannot find the claims specific user, we need to explicitly add it to the SPWeb I opted for adding the token authenticated user specifically otherwise we'll have users with the same [domain]\[user] but with different claims encodings under the same web creating potential ambiguities.
                    targetWeb.AllUsers.Add(userName, email, displayName, notes);
                    // The user is re-read by login name after Add to get the stored SPUser.
                    spUser = targetWeb.AllUsers[userName];
                }
            }
            else
                spUser = targetWeb.EnsureUser(userName);

            return spUser;
        }

        /// <summary>
        /// Is the user a site admin using web service.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns>
        /// 	<c>true</c> if [is user site admin using web SVC] [the specified user name]; otherwise, <c>false</c>.
        /// </returns>
        public Boolean IsUserSiteAdminUsingWebSvc(String userName)
        {
            try
            {
                String siteUrl = _context.Site.Url;
                StreamReader reader = null;

                //We'll use the Current User's credentials.
                CredentialCache cc = Utils.GetDefaultCredentialCache(siteUrl);
                try
                {
                    // The first attempt uses the default credentials. On HTTP 401 the request is
                    // retried with the application pool credentials, and a second 401 becomes
                    // UnauthorizedAccessException.
                    reader = new StreamReader(GetPermissionsXmlFromWebSvc(siteUrl, cc));
                }

                catch (WebException wex)
                {
                    //current user may not have sufficient permissions on the web service so it might throw an exception, so we'll use the app pool account's credentials.
                    if (wex.Response != null && (wex.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        try
                        {
                            cc = Utils.GetSPAppPoolCredentialCache(siteUrl);
                            reader = new StreamReader(GetPermissionsXmlFromWebSvc(siteUrl, cc));
                        }
                        catch (WebException appPoolWex)
                        {
                            if (appPoolWex.Response != null && (appPoolWex.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                            {
                                throw new UnauthorizedAccessException("The current user does not have the required permission to verify rights of the specified user.");
                            }
                        }
                    }
                }
                catch (Exception egen)
                {
                    egen.Message.ToString();
                }

                XmlTextReader xmlReader = new XmlTextReader(reader);
                // Resolving external resources is disabled, so the response cannot make the parser
                // fetch DTDs or entities.
                xmlReader.XmlResolver = null;
                try
                {
                    while (xmlReader.Read())
                    {
                        if (xmlReader.HasAttributes)
                        {
                            //The element that contains the user login name is irrelevant, all we need to retrieve is the one that stores information about the user.
                            if (xmlReader.MoveToAttribute("LoginName"))
                            {
                                if (xmlReader.Value.Equals(userName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // If IsSiteAdmin is missing, the move fails and Value stays the
                                    // LoginName, which is not "true" unless the login name itself is
                                    // "true".
                                    xmlReader.MoveToAttribute("IsSiteAdmin");
                                    if (xmlReader.Value.Equals("true", StringComparison.InvariantCultureIgnoreCase))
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
                    xmlReader.Close();
                }
            }
            catch {}
            return false;
        }

        /// <summary>
        /// Gets the permissions XML from web SVC.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="credCache">The cred cache.</param>
        /// <returns></returns>
        public static Stream GetPermissionsXmlFromWebSvc(String siteUrl, CredentialCache credCache)
        {
            //Use SPSite.WebService to retrieve all the users from the user group
            String webServiceUrl = siteUrl + @"/_vti_bin/usergroup.asmx";

            String soapString = @"<soap:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'   xmlns:xsd='http://www.w3.org/2001/XMLSchema'   xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'>" +
                                        "  <soap:Body>" +
                                          "    <GetUserCollectionFromSite xmlns='http://schemas.microsoft.com/sharepoint/soap/directory/' />" +
                                        "  </soap:Body>" +
                                       "</soap:Envelope>";

            HttpWebRequest wsRequest = (HttpWebRequest)WebRequest.Create(webServiceUrl);

            wsRequest.Headers.Add(@"SOAPAction", @"http://schemas.microsoft.com/sharepoint/soap/directory/GetUserCollectionFromSite");
            wsRequest.ContentType = @"text/xml;charset=""utf-8""";
            wsRequest.Accept = @"text/xml";
            wsRequest.Method = @"POST";
            // ContentLength must equal the UTF-8 byte count of the envelope. The StreamWriter
            // writes UTF-8 without a byte-order mark, so the counts match.
            wsRequest.ContentLength = Encoding.UTF8.GetByteCount(soapString);
            wsRequest.Credentials = credCache;

            using (Stream stm = wsRequest.GetRequestStream())
            {
                using (StreamWriter stmw = new StreamWriter(stm))
                {
                    stmw.Write(soapString);
                }
            }
            // The caller owns the returned response stream.
            return wsRequest.GetResponse().GetResponseStream();
        }

        /// <summary>
        /// K2s the token security method.
        /// </summary>
        public delegate void K2TokenSecurityMethod();

        /// <summary>
        /// Runs the with elevated privileges.
        /// </summary>
        /// <param name="method">The method.</param>
        internal static void RunWithElevatedPrivileges(K2TokenSecurityMethod method, String targetSiteUrl)
        {
            // The principal is captured before elevation, because inside the delegate it may be
            // replaced.
            IPrincipal currentUser = Thread.CurrentPrincipal;
            bool isClaimsSite = false;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    using (SPSite siteToProcess = new SPSite(targetSiteUrl))
                    {
                        isClaimsSite = siteToProcess.WebApplication.Policies.AuthenticationMode.Equals(AuthenticationMode.Forms);
                    }

                    // On claims sites the thread principal is swapped for the current Windows
                    // identity while the method runs. The finally block restores the captured
                    // principal even if the method throws.
                    if (isClaimsSite)
                        Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    method();
                }
                finally
                {
                    // Restores only when a swap was made; in classic mode the principal was never
                    // changed.
                    if (isClaimsSite)
                        Thread.CurrentPrincipal = currentUser;
                }
            });
        }

        /// <summary>
        /// Runs the with elevated privileges.
        /// </summary>
        /// <param name="method">The method.</param>
        internal static void RunWithElevatedPrivileges(K2TokenSecurityMethod method)
        {
            IPrincipal currentUser = Thread.CurrentPrincipal;
            bool isClaimsSite = false;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    // Needs a current request context; SPContext.Current must be non-null when
                    // this overload is called.
                    using (SPSite siteToProcess = new SPSite(SPContext.Current.Site.ID))
                    {
                        isClaimsSite = siteToProcess.WebApplication.Policies.AuthenticationMode.Equals(AuthenticationMode.Forms);
                    }

                    if (isClaimsSite)
                        Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    method();
                }
                finally
                {
                    if (isClaimsSite)
                        Thread.CurrentPrincipal = currentUser;
                }
            });
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Disposes only a context this instance created.
            if (_allowDispose)
            {
                _context.Dispose();
            }
        }

        /// <summary>
        /// Represents a claims entity.
        /// </summary>
        public class Entity
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Entity"/> class.
            /// </summary>
            public Entity()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Entity"/> class.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="originalIssuer">The original issuer.</param>
            public Entity(string name, string originalIssuer)
            {
                Name = name;
                OriginalIssuer = originalIssuer;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Entity"/> class.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="originalIssuer">The original issuer.</param>
            /// <param name="claimType"></param>
            public Entity(string name, string originalIssuer, string claimType, string valueType)
            {
                Name = name;
                ClaimType = claimType;
                OriginalIssuer = originalIssuer;
                ValueType = valueType;
            }

            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            /// <value>The name.</value>
            public String Name { get; set; }

            /// <summary>
            /// The claimed SP LoginName Value
            /// </summary>
            public String SPLoginName { get; set; }

            /// <summary>
            /// Gets or sets the claim type.
            /// </summary>
            /// <value>The type of the claim.</value>
            public String ClaimType { get; set; }

            /// <summary>
            /// Gets or sets the original issuer.
            /// </summary>
            /// <value>The original issuer.</value>
            public String OriginalIssuer { get; set; }

            /// <summary>
            /// Gets the original issuer pipe name.
            /// </summary>
            /// <value>The original issuer pipe name.</value>
            public String OriginalIssuerPipeName
            {
                get
                {
                    // A null issuer is stored back as empty, so reading this property changes
                    // OriginalIssuer.
                    if (String.IsNullOrEmpty(OriginalIssuer))
                        OriginalIssuer = String.Empty;

                    return OriginalIssuer + "|" + Name;
                }
            }

            /// <summary>
            /// Gets or sets the security label.
            /// </summary>
            /// <value>The security label.</value>
            public String SecurityLabel { get; set; }

            /// <summary>
            /// Gets or sets the type of the value.
            /// </summary>
            /// <value>The type of the value.</value>
            public String ValueType { get; set; }
            
        }

        /// <summary>
        /// Represents a fully qualified name claims entity.
        /// </summary>
        public class FQNEntity : Entity
        {
            /// <summary>
            /// the fully qualified name in k2 format
            /// </summary>
            public String FQN { get; set; }

            /// <summary>
            /// defines if the entity is the special everyone account
            /// </summary>
            public Boolean IsEveryone { get; set; }

            /// <summary>
            /// defines if the entity is a domain group (includes SP groups as well)
            /// </summary>
            public Boolean IsDomainGroup { get; set; }

            /// <summary>
            /// defines if the entity is a SP group
            /// </summary>
            public Boolean IsSPGroup { get; set; }

            /// <summary>
            /// represents that type of the entity (user or group)
            /// </summary>
            public PermissionsTypes PermissionsType
            {
                get
                {
                    // Everyone, domain groups and SharePoint groups are all treated as groups;
                    // anything else is a user.
                    if (IsEveryone || IsDomainGroup || IsSPGroup)
                        return PermissionsTypes.Group;
                    else
                        return PermissionsTypes.User;
                }
            }

            /// <summary>
            /// entity permission types
            /// </summary>
            public enum PermissionsTypes
            {
                /// <summary>
                /// represents a user
                /// </summary>
                User = 0,

                /// <summary>
                /// respresents a group
                /// </summary>
                Group = 1
            }
        }

        /// <summary>
        /// Represents a dictionary containing original issuers and their corresponding security labels,
        /// this was created to improve performance for calls to securitymanager.
        /// </summary>
        private static Dictionary<string, string> _originalIssuerSecurityLabel = new Dictionary<string, string>();

        /// <summary>
        /// Gets the cached security labels by original issuer.
        /// </summary>
        public static Dictionary<string, string> OriginalIssuerSecurityLabel
        {
            get
            {
                return _originalIssuerSecurityLabel;
            }
        }

        /// <summary>
        /// Gets the security label info for given K2 security label.
        /// </summary>
        /// <param name="securityLabel">The security label.</param>
        /// <returns></returns>
        public static List<Entity> GetSecurityLabelInfo(string securityLabel, string targetSiteUrl)
        {
            List<Entity> entities = new List<Entity>();
            Entity entity = null;
            ConnectionHelper connectionHelper = new ConnectionHelper();
            ConnectionSettings connectionSettings = new ConnectionSettings(targetSiteUrl);
            try
            {

                connectionSettings.LoadCurrentSettings();
                using (SecurityManagement securityManagement = new SecurityManagement(connectionHelper.GetWorkflowManagementConnectionString(connectionSettings.HostServer, connectionSettings.HostServerPort)))
                {
                    List<SecurityManagement.EntityInfo> entityInfo = securityManagement.GetSecurityLabelInfo(securityLabel);
                    foreach (SecurityManagement.EntityInfo info in entityInfo)
                    {
                        entity = new Entity();
                        entity.ClaimType = info.ClaimType;
                        entity.OriginalIssuer = info.OriginalIssuer;
                        entity.SecurityLabel = info.SecurityLabel;
                        entities.Add(entity);
                    }
                }
            }
            finally
            {
                connectionHelper = null;
                connectionSettings = null;
            }
            return entities;
        }

        /// <summary>
        /// Gets the issuer pipe name's info for given issuer pipe name.
        /// </summary>
        /// <param name="originalIssuer">The original issuer.</param>
        /// <returns></returns>
        public static Entity GetOriginalIssuerInfo(string originalIssuer, string targetSiteUrl)
        {
            Entity entity = new Entity();
            ConnectionHelper connectionHelper = new ConnectionHelper();
            ConnectionSettings connectionSettings = new ConnectionSettings(targetSiteUrl);
            try
            {
                connectionSettings.LoadCurrentSettings();
                using (ServerManagement.SecurityManagement securityManagement = new SecurityManagement(connectionHelper.GetWorkflowClientConnectionString(connectionSettings.HostServer, connectionSettings.HostServerPort)))
                {
                    ServerManagement.SecurityManagement.EntityInfo entityInfo = securityManagement.GetOriginalIssuerInfo(originalIssuer);
                    // A null result means no issuer mapping exists on the server, and this is
                    // reported as an exception rather than an empty entity.
                    if (entityInfo == null)
                    {
                        throw new Exception("[K2SPSecurity.GetOriginalIssuerInfo]: The K2 Server has not been configured for claims based support. Please ensure that you have configured the K2 server as specified in K2 Help: Installation and Configuration > Configuration > SharePoint > Claims-based Authentication.");
                    }
                    entity.ClaimType = entityInfo.ClaimType;
                    entity.OriginalIssuer = entityInfo.OriginalIssuer;
                    entity.SecurityLabel = entityInfo.SecurityLabel;
                }
                return entity;
            }
            finally
            {
                connectionHelper = null;
                connectionSettings = null;
            }
        }

        /// <summary>
        /// Gets the issuer pipe name's info for given issuer pipe name.
        /// </summary>
        /// <param name="originalIssuer">The original issuer.</param>
        /// <returns></returns>
        public static Entity GetOriginalIssuerInfo(string originalIssuer, string targetSiteUrl, string claimMapType)
        {
            Entity entity = new Entity();
            ConnectionHelper connectionHelper = new ConnectionHelper();
            ConnectionSettings connectionSettings = new ConnectionSettings(targetSiteUrl);
            try
            {
                connectionSettings.LoadCurrentSettings();
                using (ServerManagement.SecurityManagement securityManagement = new SecurityManagement(connectionHelper.GetWorkflowClientConnectionString(connectionSettings.HostServer, connectionSettings.HostServerPort)))
                {
                    ServerManagement.SecurityManagement.EntityInfo entityInfo = securityManagement.GetOriginalIssuerInfo(originalIssuer, claimMapType);
                    if (entityInfo == null)
                    {
                        throw new Exception("[K2SPSecurity.GetOriginalIssuerInfo]: The K2 Server has not been configured for claims based support. Please ensure that you have configured the K2 server as specified in K2 Help: Installation and Configuration > Configuration > SharePoint > Claims-based Authentication.");
                    }
                    entity.ClaimType = entityInfo.ClaimType;
                    entity.OriginalIssuer = entityInfo.OriginalIssuer;
                    entity.SecurityLabel = entityInfo.SecurityLabel;
                }
                return entity;
            }
            finally
            {
                connectionHelper = null;
                connectionSettings = null;
            }
        }

        /// <summary>
        /// Gets the security label for the given issuer from within the context of the target site, when not found here, SP and Classic are returned and stored
        /// </summary>
        /// <param name="issuer"></param>
        /// <param name="targetSiteUrl"></param>
        /// <returns></returns>
        private static String GetSecurityLabel(String issuer, String targetSiteUrl)
        {
            String securityLabel;

            // The remote lookup runs outside the lock, so two threads can both miss the cache and
            // fetch the same issuer. Only the dictionary reads and writes are locked.
            lock (Security.OriginalIssuerSecurityLabel)
            {
                if (Security.OriginalIssuerSecurityLabel.TryGetValue(issuer, out securityLabel))
                    return securityLabel;
            }

            // Throws when the server has no info for the issuer (see GetOriginalIssuerInfo), so
            // nothing is cached in that case either.
            securityLabel = Security.GetOriginalIssuerInfo(issuer, targetSiteUrl).SecurityLabel;

            // An empty label is never cached. The next call for the same issuer queries the server
            // again instead of reusing an empty result.
            if (String.IsNullOrEmpty(securityLabel))
            {
                throw new Exception("[K2SPSecurity.GetSecurityLabel]: " + SourceCode.Web.Utilities.ResourceHelper.GetResource("k2wss", "OriginalIssuerSecurityLabelLookupError_Text"));
            }

            // ContainsKey guards the Add, because another thread may have stored the same issuer
            // after the first lock was released. Without it, Add would throw on the duplicate key.
            lock (Security.OriginalIssuerSecurityLabel)
            {
                if (!Security.OriginalIssuerSecurityLabel.ContainsKey(issuer))
                    Security.OriginalIssuerSecurityLabel.Add(issuer, securityLabel);
            }

            // Returns the cached entry rather than the local value, so every caller gets the label
            // that was stored first.
            return Security.OriginalIssuerSecurityLabel[issuer];
        }

        /// <summary>
        /// Gets the K2 fully qualified name from a given SecurityEntity
        /// </summary>
        /// <param name="userEntity"></param>
        /// <param name="targetSiteUrl"></param>
        /// <returns></returns>
        public static string GetK2FQNFromEntity(Entity userEntity, string targetSiteUrl)
        {
            string fqn = userEntity.Name;
            // Without an issuer the bare name is returned and no label lookup or server call is
            // made.
            if (!String.IsNullOrEmpty(userEntity.OriginalIssuer))
            {
                string label = Security.GetSecurityLabel(userEntity.OriginalIssuer, targetSiteUrl);
                // GetSecurityLabel throws rather than return an empty value, so in practice the
                // else branch is taken.
                if (String.IsNullOrEmpty(label))
                {
                    fqn = userEntity.Name;
                }
                else
                {
                    fqn = new FQNameHelper(label, userEntity.Name).FQN;
                }
            }
            return fqn;
        }

        /// <summary>
        /// Gets the K2 fully qualified name from a given PickerEntity
        /// </summary>
        /// <param name="pickerEntity">the PickerEntity to resolve the K2 FQN from</param>
        /// <param name="targetSiteUrl">the target site URL</param>
        /// <returns>a K2 FQN entity</returns>
        public static FQNEntity GetFQNEntityFromPickerEntity(PickerEntity pickerEntity, string targetSiteUrl)
        {
            FQNEntity fqnEntity = new FQNEntity();
            Entity userEntity = null;
            
            // PrincipalType wins when present. The fallback on EntityType uses "SecGroup", while
            // PrincipalType uses "SecurityGroup".
            string principalType = (pickerEntity.EntityData["PrincipalType"] == null) ? null : pickerEntity.EntityData["PrincipalType"].ToString();
            if (String.IsNullOrEmpty(principalType))
            {
                fqnEntity.IsSPGroup = pickerEntity.EntityType.Equals("SharePointGroup", StringComparison.OrdinalIgnoreCase);
                // A SharePoint group is also flagged as a domain group.
                fqnEntity.IsDomainGroup = (fqnEntity.IsSPGroup || pickerEntity.EntityType.Equals("SecGroup", StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                fqnEntity.IsSPGroup = principalType.Equals("SharePointGroup", StringComparison.OrdinalIgnoreCase);
                fqnEntity.IsDomainGroup = (fqnEntity.IsSPGroup || principalType.Equals("SecurityGroup", StringComparison.OrdinalIgnoreCase));
            }
                
            // The Everyone check compares the picker description with a localized resource name,
            // ignoring case. It depends on the display language matching the resource.
            fqnEntity.IsEveryone = (pickerEntity.Description.ToUpper() == SourceCode.Web.Utilities.ResourceHelper.GetResource("k2wss", "ManageSecurityPage_EveryoneGroupName").ToUpper());

            // SharePoint groups are checked before Everyone, so a SharePoint group whose
            // description matches Everyone still gets an "SP" FQN.
            if (fqnEntity.IsSPGroup)
            {
                ConnectionHelper connectionHelper = new ConnectionHelper();
                ConnectionSettings connectionSettings = new ConnectionSettings(targetSiteUrl);
                try
                {
                    connectionSettings.LoadCurrentSettings();
                    // The connection uses WorkflowServer, unlike the other lookups in this class,
                    // which use HostServer.
                    using (ServerManagement.GroupProviderManagement securityManagement = new ServerManagement.GroupProviderManagement(connectionHelper.GetWorkflowClientConnectionString(connectionSettings.WorkflowServer, connectionSettings.HostServerPort)))
                    {
                        // The FQN is built from the "SP" label and "<provider name>\<picker key>".
                        fqnEntity.FQN = new FQNameHelper("SP", securityManagement.GetGroupProviderName("SP") + "\\" + pickerEntity.Key).FQN;
                    }
                }
                finally
                {
                    if (connectionHelper != null)
                        connectionHelper = null;
                    if (connectionSettings != null)
                        connectionSettings = null;
                }
            }
            else if (fqnEntity.IsEveryone)
            {
                fqnEntity.FQN = new FQNameHelper("everyone").FQN;
            }
            else
            {
                // Resolves against the current request's web rather than targetSiteUrl, so a
                // request context is required.
                userEntity = Security.ResolveEntity(pickerEntity, SPContext.Current.Web);
                fqnEntity.FQN = new FQNameHelper(Security.GetSecurityLabel(userEntity.OriginalIssuer, targetSiteUrl), userEntity.Name).FQN;
            }

            return fqnEntity;
        }

        /// <summary>
        /// Gets the claim type information including security lables and original issuer through the Security Management K2 Server Service.
        /// </summary>
        /// <returns></returns>
        public static List<Entity> GetClaimTypeInformation(string targetSiteUrl)
        {
            List<Entity> entities = new List<Entity>();
            Entity entity = null;
            ConnectionHelper connectionHelper = new ConnectionHelper();
            ConnectionSettings connectionSettings = new ConnectionSettings(targetSiteUrl);
            try
            {
                connectionSettings.LoadCurrentSettings();
                using (SecurityManagement claimTypeManagement = new SecurityManagement(connectionHelper.GetWorkflowManagementConnectionString(connectionSettings.HostServer, connectionSettings.HostServerPort)))
                {
                    List<SecurityManagement.EntityInfo> ctMgmts = claimTypeManagement.GetClaimTypeInformation();
                    // A null list from the server gives an empty result.
                    if (ctMgmts != null)
                    {
                        foreach (SecurityManagement.EntityInfo ctMgmt in ctMgmts)
                        {
                            entity = new Entity();
                            entity.SecurityLabel = ctMgmt.SecurityLabel;
                            entity.OriginalIssuer = ctMgmt.OriginalIssuer;
                            entity.ClaimType = ctMgmt.ClaimType;
                            entities.Add(entity);
                        }
                    }
                }
            }
            finally
            {
                connectionHelper = null;
                connectionSettings = null;
            }
            return entities;
        }

        /// <summary>
        /// Gets the default label from the USERROLE table.
        /// </summary>
        /// <returns>string</returns>
        public static string GetDefaultSecurityLabel(string targetSiteUrl)
        {
            ConnectionHelper connectionHelper = new ConnectionHelper();
            ConnectionSettings connectionSettings = new ConnectionSettings(targetSiteUrl);
            try
            {
                connectionSettings.LoadCurrentSettings();
                using (UserRoleManagement securityManagement = new UserRoleManagement(connectionHelper.GetWorkflowClientConnectionString(connectionSettings.HostServer, connectionSettings.HostServerPort)))
                {
                    return securityManagement.GetDefaultLabelName();
                }
            }
            finally
            {
                if (connectionHelper != null)
                    connectionHelper = null;
                if (connectionSettings != null)
                    connectionSettings = null;
            }
        }

        /// <summary>
        /// Gets SharePoint readable login names for a AD based K2 FQN identity
        /// </summary>
        /// <param name="k2FQN">should be in the format "K2:DOMAIN\\USER"</param>
        /// <returns>claims identities that represent SPUser objects (SPClaim.Claim.Value)</returns>
        public static List<Entity> GetSPEncodedLogins(String k2FQN, String[] claimTypesToIncludeOnly)
        {
            // Only the presence of a colon is checked; the label or login part may still be empty.
            if (!k2FQN.Contains(":"))
                    throw new Exception("[K2SPSecurity.GetSPEncodedLogins]: Not a valid K2 FQN");

            List<Entity> entities = new List<Entity>();
            // For example, "CALRELIO:DOMAIN\USER" gives label "CALRELIO" and login "DOMAIN\USER".
            // Text after a second colon is dropped.
            String label = k2FQN.Split(":".ToCharArray())[0];
            String loginName = k2FQN.Split(":".ToCharArray())[1];
            // The labels are looked up for the current request's site, so a request context is
            // required.
            List<Entity> siLabels = GetSecurityLabelInfo(label, SPContext.Current.Site.Url);

            //REM: This allows custom claim types to definitvely match specified claim types
            if (claimTypesToIncludeOnly != null && claimTypesToIncludeOnly.Length > 0)
            {
                List<Entity> tmpSILabels = new List<Entity>();
                foreach (Security.Entity siLabel in siLabels)
                {
                    foreach (String toInclude in claimTypesToIncludeOnly)
                    {
                        // When a claim type appears more than once in the filter list, the same
                        // entity is added once per match.
                        if (siLabel.ClaimType.Equals(toInclude, StringComparison.OrdinalIgnoreCase))
                            tmpSILabels.Add(siLabel);
                    }
                }
                siLabels.Clear();
                siLabels = tmpSILabels;
            }

            Microsoft.SharePoint.Administration.Claims.SPClaim claim = null;
            string spEncodedLogin = string.Empty;
            string issuerInfo = string.Empty;
            foreach (Security.Entity siLabel in siLabels)
            {
                issuerInfo = siLabel.OriginalIssuer;
                // An entity with a null OriginalIssuer throws here; an empty one throws the
                // explicit error below.
                if (!issuerInfo.Equals(string.Empty))
                {
                    // Issuers in "type:identifier" form are reformatted through SharePoint; plain
                    // issuers are used as they are.
                    if (issuerInfo.Contains(":"))
                        spEncodedLogin = Microsoft.SharePoint.Administration.Claims.SPOriginalIssuers.Format(
                            Microsoft.SharePoint.Administration.Claims.SPOriginalIssuers.GetIssuerType(issuerInfo),
                            Microsoft.SharePoint.Administration.Claims.SPOriginalIssuers.GetIssuerIdentifier(issuerInfo));
                    else
                    {
                        spEncodedLogin = issuerInfo;
                    }
                }
                else
                {
                    throw new Exception("[K2SPSecurity.GetSPEncodedLogins]: OriginalIssuer has no value");
                }
                claim = new Microsoft.SharePoint.Administration.Claims.SPClaim(siLabel.ClaimType, loginName, @"http://www.w3.org/2001/XMLSchema#string", spEncodedLogin);
                siLabel.SPLoginName = Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local.EncodeClaim(claim);
                if (siLabel.ClaimType == null)
                    siLabel.ClaimType = claim.ClaimType;
                // Returns the same Entity objects from the label lookup, with SPLoginName filled
                // in.
                entities.Add(siLabel);
            }
            return entities;
        }

        /// <summary>
        /// Gets a SPUser object from a K2 FQN entity
        /// </summary>
        /// <param name="k2FQN">should be in the format "LABEL:DOMAIN\\USER"</param>
        /// <returns>a SPUser object</returns>
        public static SPUser GetSPUserFromK2FQN(String k2FQN, String targetSiteUrl)
        {
            if (!k2FQN.Contains(":"))
                throw new Exception("[K2SPSecurity.GetSPUserFromK2FQN]: Not a valid K2 FQN");

            // Empty parts are removed, so "LABEL::user" still gives the login in the second slot.
            // "LABEL:" with no login leaves only one part, and reading the second part throws
            // IndexOutOfRangeException.
            String[] k2FQNParts = k2FQN.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            SPUser returnedSPUser;

            using (K2SPContext ctx = new K2SPContext()) //fixed to work with or without impersonation
            {
                ctx.InitializeElevatedContext(targetSiteUrl);
                if (ctx.Site.WebApplication.Policies.AuthenticationMode.Equals(AuthenticationMode.Forms)) //reading the WebApplication.Policies.DefaultPolicy for the user should provide a more reliable indicator of the current authentication mode of the target Web Application.
                {
                    String spUserLoginName = null;

                    //Looping through to resolve multiple original issuers for the label
                    foreach (var entity in Security.GetSecurityLabelInfo(k2FQNParts[0], targetSiteUrl))
                    {
                        // Errors are not thrown here, so every issuer mapped to the label is
                        // tried. The first login that EnsureUser accepts wins, and failures fall
                        // through to the next issuer.
                        spUserLoginName = Security.GetSPPrincipalLoginName(k2FQNParts[1], entity.OriginalIssuer, entity.ClaimType, false);
                        if (!string.IsNullOrEmpty(spUserLoginName))
                        {
                            try
                            {
                                returnedSPUser = ctx.Web.EnsureUser(spUserLoginName);
                                return returnedSPUser;
                            }
                            catch
                            {}
                        }
                    }
                    // Reached only when no issuer yields a user that can be ensured.
                    throw new Exception("[K2SPSecurity.GetSPUserFromK2FQN]: " + k2FQN + " could not be ensured on the target site: " + targetSiteUrl + ".");
                }
                else //in classic mode we can call EnsureUser with the K2 FQN directly
                {
                    returnedSPUser = ctx.Web.EnsureUser(k2FQNParts[1]);
                }
            }
            return returnedSPUser;
        }

        /// <summary>
        /// Generates an SP Encoded Claim for the given parameters, throwing on error.
        /// </summary>
        /// <param name="loginName">The user's AD name.</param>
        /// <param name="originalIssuer">The Original Issuer.</param>
        /// <param name="claimType">The claim type.</param>
        /// <returns>SPEncodedLogin</returns>
        public static String GetSPPrincipalLoginName(String loginName, String originalIssuer, String claimType)
        {
            return GetSPPrincipalLoginName(loginName, originalIssuer, claimType, true);
        }

        /// <summary>
        /// Generates an SP Encoded Claim for the given parameters.
        /// </summary>
        /// <param name="loginName">The user's AD name.</param>
        /// <param name="originalIssuer">The Original Issuer.</param>
        /// <returns>SPEncodedLogin</returns>
        public static String GetSPPrincipalLoginName(String loginName, String originalIssuer, String claimType, Boolean throwOnError)
        {
            try
            {
                // Group SID claims carry the SID, so the account name is translated to a SID
                // first. An unknown account fails into the catch below.
                if (claimType.Equals(@"http://schemas.microsoft.com/ws/2008/06/identity/claims/groupsid"))
                {
                    loginName = new NTAccount(loginName).Translate(typeof(SecurityIdentifier)).Value;
                }
                return Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local.EncodeClaim(new Microsoft.SharePoint.Administration.Claims.SPClaim(claimType, loginName, @"http://www.w3.org/2001/XMLSchema#string", Microsoft.SharePoint.Administration.Claims.SPOriginalIssuers.Format(Microsoft.SharePoint.Administration.Claims.SPOriginalIssuers.GetIssuerType(originalIssuer), Microsoft.SharePoint.Administration.Claims.SPOriginalIssuers.GetIssuerIdentifier(originalIssuer))));
            }
            catch (Exception ex)
            {
                Logger logger = new Logger();
                // The error is always logged. With throwOnError false the method returns null
                // instead of throwing.
                logger.LogError(LogSourceTypes.K2SharePointWebServices, "GetSPUersLoginNameFromClaimInfo - Unable to retrieve user login name from claims info: " + ex.Message + System.Environment.NewLine + "ClaimInfo: " + originalIssuer + " | " + claimType + " | " + loginName, throwOnError);
                if (throwOnError)
                    throw new Exception("[K2SPSecurity.GetSPPrincipalLoginName]: GetSPUersLoginNameFromClaimInfo - Unable to retrieve user login name from claims info: " + ex.Message + System.Environment.NewLine + "ClaimInfo: " + originalIssuer + " | " + claimType + " | " + loginName);
            }
            return null;
        }

        /// <summary>
        /// Indicates whether a specified loginName string represents an Internal Security token service user.
        /// </summary>
        /// <param name="loginName">A string containing the login name of a user who logs into the front-end Web server from the browser.</param>
        /// <returns>Returns true if the specified string represents a service and id combination.</returns>
        public static Boolean IsLocalSTSUser(String loginName)
        {
            // The login must be an encoded claim before its characters are inspected.
            if (Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.IsEncodedClaim(loginName) && loginName.ToUpper().ToCharArray()[5].Equals('S'))
            {
                return true;
            }
            return false;
        }
    }
}
