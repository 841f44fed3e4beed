using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Xml.XPath;
using SourceCode.Authorization;
using SourceCode.Authorization.Interfaces;
using SourceCode.Common.Data;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.UserRoleManager.Management;

namespace SourceCode.Security.UserRoleManager.Runtime
{
    using System.Data;
    using System.Linq;
    using System.Net;
    using System.Xml;

    using IdentityReference = SourceCode.Authorization.IdentityReference;


    /// <summary>
    /// UserRoleManager server
    /// </summary>
    public class UserRoleManagerServer : IHostableServer, IUserRoleManagerServer
    {
        private const string SystemUserIdentityFQN = "K2SQL:System";
        private const string RoleContainerName = "Role";
        private const string SecurityAdministratorsRoleName = "Security Administrators";
        private const string AuthorizationGuidKey = "AuthorizationGuid";

        /// <summary>
        /// Logger intance
        /// </summary>
        private Logger _logger;
        /// <summary>
        /// Security Manager instance to get / set role provider labels of security framework
        /// </summary>
        private ISecurityManager _securityManager;
        /// <summary>
        /// Identity Manager instance
        /// </summary>
        internal IIdentityService _identityService;
        /// <summary>
        /// Authorization Service instance
        /// </summary>
        IAuthorizationService _authorizationService;
        /// <summary>
        /// Session cookie used to bridge the gap between two (hosted) services
        /// </summary>
        private string _sessionCookie;
        /// <summary>
        /// Configuration manager instance
        /// </summary>
        private IConfigurationManager _cfgMgr;
        /// <summary>
        /// Server marshaling instance
        /// </summary>
        private IServerMarshaling _serverMarshaling;
        /// <summary>
        /// Constant to represent a null value that is to be extraced from an NVPList
        /// </summary>
        internal const string SCNULL = "_scnull_";
        /// <summary>
        /// Connection string of the host server database
        /// </summary>
        private static string _conString = null;
        /// <summary>
        /// Bool value to determine if we have Integrated authentication on our SQL server.
        /// </summary>
        private bool _isSqlIntegrated = false;
        /// <summary>
        /// The label that is considered to be the default label for all URM calls
        /// </summary>
        private static string _defaultSessionLabel = null;
        /// <summary>
        /// The identity instance for the session user
        /// </summary>
        private IIdentityReference _identityReference;
        /// <summary>
        /// Gets the identity instance for the session user
        /// </summary>
        public IIdentityReference IdentityReference
        {
            // Resolved lazily and cached per instance: the first access looks up the session user
            // through the authorization service, so RegisterSession must have run first, and a
            // later RegisterSession with another cookie does not refresh the cached reference.
            get
            {
                if (_identityReference == null)
                    _identityReference = _authorizationService.GetIdentity(GetSessionUser(), IdentityType.User);
                return _identityReference;
            }
        }

        /// <summary>
        /// Gets the user identity by name.
        /// </summary>
        /// <param name="fqn">The user's unqualified or qualified name</param>
        /// <returns>A serialized instance of the <see cref="User"/> class</returns>
        public string GetUser(string fqn)
        {
            return this.GetUser(fqn, null);
        }

        /// <summary>
        /// Replaces the null placeholder in every property value with a null reference.
        /// </summary>
        /// <param name="properties">The properties to check</param>
        private static void EnsureProperties(IDictionary<string, object> properties)
        {
            // The keys are copied first because assigning through the indexer while enumerating
            // properties.Keys would invalidate the enumerator.
            var keys = new List<string>(properties.Keys);
            foreach (var key in keys)
            {
                // Null values are left as they are; any non-null value is cast to string, so a
                // non-string value such as an enum throws InvalidCastException here.
                if (properties[key] != null)
                    properties[key] = EnsureName((string)properties[key]);
            }
            keys.Clear();
        }

        /// <summary>
        /// Replaces the null placeholder with a null reference.
        /// </summary>
        /// <param name="name">The name to check</param>
        /// <returns>The name, or null if the name is the null placeholder</returns>
        private static string EnsureName(string name)
        {
            // Callers across the marshaling boundary send this placeholder instead of null, so
            // every public entry point that accepts names runs them through here before testing
            // for null or empty.
            if (name == SCNULL)
                return null;

            return name;
        }

        /// <summary>
        /// Gets the user identity by name.
        /// </summary>
        /// <param name="fqn">The user's unqualified or qualified name</param>
        /// <param name="extraData">Additional data for the request</param>
        /// <returns>A serialized instance of the <see cref="User"/> class</returns>
        public string GetUser(string fqn, string extraData)
        {
            fqn = EnsureName(fqn);

            this.FormatFQN(fqn);
            try
            {
                var user = (User)ResolveIdentity(fqn, extraData, IdentityType.User);
                if (user != null)
                    return user.Serialize();
                else
                    return null;

            }
            catch (Exception ex)
            {
                throw;

            }
        }

        /// <summary>
        /// Gets the group identity by name.
        /// </summary>
        /// <param name="fqn">The group's fully qualified name.</param>
        /// <returns>A serialized instance of the <see cref="Group"/> class.</returns>
        public string GetGroup(string fqn)
        {
            return GetGroup(fqn, null);
        }

        /// <summary>
        /// Gets the group identity by name.
        /// </summary>
        /// <param name="fqn">The user's unqualified or fqn</param>
        /// /// <param name="extraData">Addition data to the request</param>
        /// <returns>A serialized instance of the <see cref="Group"/> class</returns>
        public string GetGroup(string fqn, string extraData)
        {
            _logger.LogDebugMessage("URM", string.Format("URM - GetGroup(FQN) : FQN = {0};", fqn));
            fqn = EnsureName(fqn);
            this.FormatFQN(fqn);
            try
            {
                // extraData is accepted by this overload but not passed on; the group is always
                // resolved with null extra data.
                var group = (Group)this.ResolveIdentity(fqn, null, IdentityType.Group);

                if (group != null)
                    return group.Serialize();
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// Find all users in the specified group that match the specified properties.
        /// </summary>
        /// <param name="groupName">The fully qualified name of the group to search. Specify <see langword="null"/> or <see cref="String.Empty"/> to search all users.</param>
        /// <param name="properties">A collection of properties and values to search for matching users.</param>
        /// <param name="labelName">The label name of the role provider.</param>
        /// <returns>A serialzed instance of the <see cref="User"/> matching the criteria.</returns>
        public string FindUsers(string groupName, IDictionary<string, object> properties, string labelName)
        {
            return this.FindUsers(groupName, properties, labelName, null);
        }


        /// <summary>
        /// Find all users in the specified group that match the specified properties.
        /// </summary>
        /// <param name="groupName">The fully qualified name of the group to search. Specify <see langword="null"/> or <see cref="String.Empty"/> to search all users.</param>
        /// <param name="properties">A collection of properties and values to search for matching users.</param>
        /// <param name="labelName">The label name of the role provider.</param>
        /// <param name="extraData">Supplimentary data, mostly used for provider context info</param>
        /// <returns>A serialzed instance of the <see cref="User"/> matching the criteria.</returns>
        public string FindUsers(string groupName, IDictionary<string, object> properties, string labelName, string extraData)
        {
            try
            {
                // This check sits inside the try, so a missing label is logged and rethrown and
                // the finally block still impersonates although no revert happened.
                if (String.IsNullOrEmpty(labelName))
                    throw new ArgumentException("labelName parameter cannot be null or empty");

                groupName = EnsureName(groupName);
                EnsureProperties(properties);

                // Revert
                this.RevertToSelf();
                // Membership is expanded through both direct and indirect group hierarchy, so
                // users reached through nested groups are included; when the group is not found
                // the method falls through to the final return null.
                ICachedIdentity cachedIdentity = null;

                // Ensure we search at least at the specified roles' provider context

                if (!String.IsNullOrEmpty(groupName))
                {
                    FQName role = this._securityManager.GetFullyQualifiedName(labelName, groupName);
                    cachedIdentity = _identityService.GetIdentityFromName(role, IdentityType.Group, extraData);

                    if (cachedIdentity != null)
                        return this.SerializeUserCollection(new UserCollection(this._identityService.GetIdentityMembers(cachedIdentity.ID, IdentitySearchOptions.Users | IdentitySearchOptions.Recursive)), labelName);
                }
                else
                {
                    // Get All Users
                    //
                    properties["IdentityType"] = IdentityType.User;
                    properties["Label"] = labelName;

                    return SerializeUserCollection(new UserCollection(_identityService.FindIdentities(properties, IdentitySearchOptions.Users)), labelName);
                }

                return null;
            }
            catch (Exception ex)
            {
                LogMessage(GetType().ToString(), "FindUsers [string groupName, IDictionary<string, object> properties, string labelName, string extraData]", 1, new[] { ex.Message }, ex);
                throw;
            }
            finally
            {
                // Impersonate
                this.ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Find all groups for the specified user that match the specified properties.
        /// </summary>
        /// <param name="userName">The name of the user. Specify <see langword="null"/> or <see cref="String.Empty"/> to find all groups matching the search criteria.</param>
        /// <param name="properties">A collection of properties and values to search for matching users</param>
        /// <param name="labelName">The label name of the role provider</param>
        /// <returns>A serialzed instance of the <see cref="Group"/> matching the criteria</returns>
        public string FindGroups(string userName, IDictionary<string, object> properties, string labelName)
        {
            return this.FindGroups(userName, properties, labelName, null);
        }


        /// <summary>
        /// Find all users in the specified group that match the specified properties.
        /// </summary>
        /// <param name="userName">The user's unqualified or fully qualified name. Specify <see langword="null"/> or <see cref="String.Empty"/> to find all groups matching the search criteria.</param>
        /// <param name="properties">A collection of properties and values to search for matching users.</param>
        /// <param name="labelName">The label name of the role provider.</param>
        /// <param name="extraData">Supplimentary data, mostly used for provider context info</param>
        /// <returns>A serialzed instance of the <see cref="Group"/> matching the criteria.</returns>
        public string FindGroups(string userName, IDictionary<string, object> properties, string labelName, string extraData)
        {
            try
            {
                if (String.IsNullOrEmpty(labelName))
                    throw new ArgumentException("labelName parameter cannot be null or empty");

                RevertToSelf();
                userName = EnsureName(userName);
                EnsureProperties(properties);
                ICachedIdentity cachedIdentity = null;

                // Ensure we search at least at the specified roles' provider context
                if (!String.IsNullOrEmpty(userName))
                {
                    FQName user = this._securityManager.GetFullyQualifiedName(labelName, userName);
                    cachedIdentity = this._identityService.GetIdentityFromName(user, IdentityType.User, extraData);

                    // An unknown user yields null rather than an empty <groups/> document, unlike
                    // a known user with no groups.
                    if (cachedIdentity == null)
                        return null;

                    return this.SerializeGroupCollection(new GroupCollection(this._identityService.GetIdentityContainers(cachedIdentity.ID, IdentitySearchOptions.Groups | IdentitySearchOptions.Recursive)), labelName);
                }

                // With no user name, groups are found by label and by the caller's filter
                // properties.
                properties["IdentityType"] = IdentityType.Group;
                properties["Label"] = labelName;

                return this.SerializeGroupCollection(new GroupCollection(this._identityService.FindIdentities(properties, IdentitySearchOptions.Groups)), labelName);
            }
            catch (Exception ex)
            {
                // The method name logged here says FindUsers although the failure comes from
                // FindGroups.
                this.LogMessage(this.GetType().ToString(), "FindUsers [string groupName, IDictionary<string, object> properties, string labelName, string extraData]", 1, new string[] { ex.Message }, ex);
                throw;
            }
            finally
            {
                // Impersonate
                this.ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Retrieves group search filter values
        /// </summary>
        /// <param name="labelName">The label name of the role provider</param>
        /// <returns>Retrieves the list of supported filter names</returns>
        public Dictionary<string, string> QueryGroupProperties(string labelName)
        {
            // Validated before the try, so a missing label throws without any revert or
            // impersonate being issued.
            if (string.IsNullOrEmpty(labelName))
                throw new ArgumentException("labelName parameter cannot be null or empty");

            try
            {
                //Revert
                RevertToSelf();

                var items = this._identityService.QueryGroupProperties(labelName);
                var collection = new Dictionary<string, string>();

                // Every value must already be a string; the cast throws InvalidCastException for
                // any other type.
                foreach (var item in items)
                    collection[item.Key] = (string)item.Value;

                return collection;
            }
            finally
            {
                // Impersonate
                this.ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Retrieves user properties to search user
        /// </summary>
        /// <param name="labelName">The label name of the role provider</param>
        /// <returns>Retrieves the list of supported filter names</returns>
        public Dictionary<string, string> QueryUserProperties(string labelName)
        {
            if (string.IsNullOrEmpty(labelName))
                throw new ArgumentException("labelName parameter cannot be null or empty");

            try
            {
                // Revert
                RevertToSelf();

                var items = this._identityService.QueryUserProperties(labelName);
                var collection = new Dictionary<string, string>();

                foreach (var item in items)
                    collection[item.Key] = (string)item.Value;

                return collection;
            }
            finally
            {
                // Impersonate
                this.ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Gets the source of role and users that were configured
        /// </summary>
        /// <remarks>This will list role provider label associated with user roles</remarks>
        /// <returns>Arraylist of string values, <see cref="Arraylist"/></returns>
        public string[] GetLabels()
        {
            try
            {
                return _securityManager.ListAllRoleProviderLabels();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the source of role and group authentication 
        /// </summary>
        /// <remarks>This will list role provider label associated with user roles</remarks>
        /// <returns>Arraylist of string values, <see cref="Arraylist"/></returns>
        public string[] GetAuthLabels()
        {
            return _securityManager.ListAllAuthenticationProviderLabels();
        }

        /// <summary>
        /// Gets the fully qualifies assembly name of the role provider plugin by specified label 
        /// </summary>
        /// <param name="securityLabel">The label associated with role provider plugin.</param>
        /// <exception cref="System.Exception">Throws an error based on the error occured while this method is processed</exception>
        /// <returns>String representing fully qualifed name of a assembly as defined <see cref="System.TypeReference.AssemblyQualifiedName"/></returns>
        public string GetLabelProvider(string securityLabel)
        {
            try
            {
                // A label with no registered provider is expected to surface as an exception from
                // the security manager or from the GetType call below, and is logged by the outer
                // catch.
                var provider = _securityManager.GetRoleProviderContext(securityLabel);
                // Special logic add for CALRELIO userRole manager provider
                if (string.Equals(provider.GetType().ToString(),
                "SourceCode.Security.Providers.K2UMProvider.K2UMProvider", StringComparison.InvariantCultureIgnoreCase))
                {
                    // For this provider type the reported type is the one named by the
                    // implementation element in the label's RoleInit XML, not the provider's own
                    // type.
                    var roleInit = _securityManager.GetSecurityLabelItem("RoleInit", securityLabel).ToString();
                    StringReader sr = null;
                    try
                    {
                        sr = new StringReader(roleInit);
                        var docuemnt = new XPathDocument(sr);
                        // The XPath searches the whole document for the first implementation
                        // element and reads its type attribute; a missing element or unparsable
                        // XML is swallowed and reported as null rather than thrown.
                        return docuemnt.CreateNavigator().SelectSingleNode("//implementation").GetAttribute("type", "");
                    }
                    catch
                    {
                        return null;
                    }
                    finally
                    {
                        if (sr != null)
                            sr.Dispose();
                    }
                }
                else
                {
                    return provider.GetType().ToString();
                }
            }
            catch (Exception ex)
            {
                LogMessage(GetType().ToString(), "GetLabelProvider [string label]", 1, new string[] { ex.Message }, ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the session label associated with the current session of URM server
        /// </summary>
        /// <exception cref="System.Exception">Exception is thrown of the default label name is not a valid label against the system defined labels</exception>
        /// <returns>The session label associated with current URM server</returns>
        public string GetDefaultLabelName()
        {
            try
            {
                // Set only by Init, and static, so this succeeds in any instance once one instance
                // in the process has initialized.
                if (!string.IsNullOrEmpty(_defaultSessionLabel))
                    return _defaultSessionLabel;
                else
                    throw new Exception("Default security label could not be found. Please ensure CALRELIO server has started successfully.");
            }
            catch
            {
                throw;
            }
        }

        #region ResolveQueue

        /// <summary>
        /// Resolve the role.
        /// </summary>
        /// <param name="labelName">RoleManager provider name.</param>
        /// <param name="data">queue name.</param>
        /// <returns>a list of all the users in the role specified.</returns>
        public ArrayList ResolveQueue(string labelName, string data)
        {
            if (string.IsNullOrEmpty(labelName))
                throw new ArgumentException("labelName parameter cannot be null or empty");
            if (string.IsNullOrEmpty(data))
                throw new ArgumentException("data parameter cannot be nul or empty");

            try
            {
                // Without a registered session cookie there is no impersonation to undo, so the
                // revert is skipped; the finally block still calls ImpersonateLoggedInUser
                // unconditionally.
                if (!string.IsNullOrEmpty(_sessionCookie))
                    RevertToSelf();
                // A label in "label:name" form is trimmed to its label part before the provider
                // lookup; an unknown label throws LabelNotFoundException rather than returning
                // null.
                IRoleProvider ir = GetRoleProviderContext(labelName, "ResolveQueue");
                if (ir != null)
                {
                    return ir.ResolveQueue(data);
                }
            }
            finally
            {
                ImpersonateLoggedInUser();
            }
            return null;
        }

        /// <summary>
        /// Resolve a Role. Uses Cache to return the resultset.
        /// </summary>
        /// <param name="roleName">Name of the Role to be resolved.</param>
        /// <returns>Returns a serialized string of valid users in the Role.</returns>
        public string ResolveQueue(string roleName)
        {
            try
            {
                if (string.IsNullOrEmpty(roleName))
                    throw new ArgumentException("roleName parameter cannot be null or empty");

                // Always requests the cached path; the useCache flag is not consulted by the
                // overload it calls.
                return ResolveQueue(roleName, true);
            }
            catch (Exception ex)
            {
                LogMessage(GetType().ToString(), "ResolveQueue [string roleName]", 5, new[] { roleName }, ex);
                throw;
            }
        }

        /// <summary>
        /// Resolve a Role using Cache.
        /// </summary>
        /// <param name="roleName">Name of the Role to be resolved.</param>
        /// <param name="useCache">a flag that determines if the resolve has to go through the cache or not.</param>
        /// <returns>Returns a serialized string of valid users in the Role.</returns>
        public string ResolveQueue(string roleName, bool useCache)
        {
            try
            {
                if (string.IsNullOrEmpty(roleName))
                    throw new ArgumentException(Properties.Resources.errRoleNameNotEmpty);

                if (!string.IsNullOrEmpty(_sessionCookie))
                    RevertToSelf();


                ICollection<ICachedIdentity> users = null;

                // The role name is passed as given; unlike ResolveQueueEx, the null placeholder is
                // not translated here.
                var role = this._identityService.GetIdentityFromName(new FQName(roleName), IdentityType.Role, null);

                if (role != null)
                    users = this._identityService.GetIdentityMembers(role.ID, IdentitySearchOptions.Users | IdentitySearchOptions.Recursive);

                // An unknown role yields null, while a known role with no members yields an empty
                // <users></users> document.
                if (users != null)
                    return SerializeUserCollection(new UserCollection(users));
                else
                    return null;
            }
            catch (Exception ex)
            {
                this.LogMessage(this.GetType().ToString(), "ResolveQueue [string roleName, bool useCache]", 1, new string[] { ex.Message }, ex);
                throw;
            }
            finally
            {
                if (!string.IsNullOrEmpty(_sessionCookie))
                    // Impersonate
                    ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Resolves a Role.
        /// </summary>
        /// <param name="roleName">The role.</param>
        /// <returns>a list of resolved users</returns>
        public string[] ResolveQueueEx(string roleName)
        {
            try
            {
                if (string.IsNullOrEmpty(roleName))
                    throw new ArgumentException(Properties.Resources.errRoleNameNotEmpty);

                // A null list is turned into an empty array, so callers of this overload never
                // receive null.
                var items = this.ResolveQueueEx(roleName, true);

                if (items != null)
                    return items.ToArray();
                else
                    return new string[0];

            }
            catch (Exception ex)
            {
                LogMessage(GetType().ToString(), "ResolveQueueEx [string roleName]", 1, new string[] { ex.Message }, ex);
                throw;
            }
        }

        /// <summary>
        /// Resolve a Role using Cache.
        /// </summary>
        /// <param name="roleName">Name of the Role to be resolved.</param>
        /// <param name="useCache">The usecache.</param>
        /// <returns>
        /// Returns a serialized string of valid users in the Role.
        /// </returns>
        public List<string> ResolveQueueEx(string roleName, bool useCache)
        {
            try
            {
                if (string.IsNullOrEmpty(roleName))
                    throw new ArgumentException(Properties.Resources.errRoleNameNotEmpty);

                if (!string.IsNullOrEmpty(_sessionCookie))
                    this.RevertToSelf();
                // The placeholder check comes after the empty check, so "_scnull_" passes
                // validation and then becomes a null name handed to FQName.
                roleName = EnsureName(roleName);

                ICollection<ICachedIdentity> users = null;

                var role = this._identityService.GetIdentityFromName(new FQName(roleName), IdentityType.Role, null);

                if (role != null)
                    users = this._identityService.GetIdentityMembers(role.ID, IdentitySearchOptions.Users | IdentitySearchOptions.Recursive);

                // Always returns a list: an unknown role and a role without members both give an
                // empty list rather than null.
                var fqns = new List<string>();

                if (users != null)
                    foreach (var user in users)
                        fqns.Add(user.FullyQualifiedName.FQN);

                return fqns;
            }
            catch (Exception ex)
            {
                LogMessage(GetType().ToString(), "ResolveQueueEx [string roleName]", 1, new string[] { ex.Message }, ex);
                throw;
            }
            finally
            {
                // Impersonate
                this.ImpersonateLoggedInUser();
            }
        }

        #endregion

        #region Certificate

        /// <summary>
        /// Retrieves a list of certificates for a specified user.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// A list of certificates
        /// </returns>
        /// <exception cref="Exception"></exception>
        public List<byte[]> GetUserCertificates(string name)
        {
            try
            {
                RevertToSelf();
                // Resolved under the service identity; the label part of the qualified name
                // selects the provider, and providers that do not implement ICertificateProvider
                // raise the certs-not-supported message.
                FQName fqName = this._securityManager.GetFullyQualifiedName(name);

                var provider = this.GetRoleProviderContext(fqName.Label);
                var certs = new List<byte[]>();

                if (provider is ICertificateProvider)
                {
                    certs = ((ICertificateProvider)provider).GetUserCertificates(fqName.FullName);
                    // A provider returning null is passed through as null rather than as an empty
                    // list.
                    if (certs == null)
                        return null;
                }
                else
                    throw new Exception(string.Format(Properties.Resources.exCertsNotSupported, fqName.Label));

                return certs;
            }
            catch (Exception ex)
            {
                this.LogMessage(this.GetType().ToString(), "GetUserCertificates [string FQN]", 1, new string[] { "GetUserCertificates [string FQN] --> " + ex.Message }, ex);
                throw;
            }
            finally
            {
                ImpersonateLoggedInUser();
            }
        }

        #endregion


        /// <summary>
        /// Formats name of the role or group or user specified against the respective label. 
        /// </summary>
        /// <param name="name">Role or Group or User name</param>
        /// <param name="labelName">Label represeting the role provider</param>
        /// <returns>A string value representing formatted name</returns>
        public string FormatItemName(string name, string labelName)
        {
            try
            {
                if (string.IsNullOrEmpty(labelName))
                    throw new ArgumentException("labelName parameter cannot be null or empty");
                if (string.IsNullOrEmpty(name))
                    throw new ArgumentException("data parameter cannot be nul or empty");

                RevertToSelf();
                // A label given as "label:name" is cut to the label before the provider is
                // located; the name is formatted by that provider alone.
                return GetRoleProviderContext(labelName, "FormatItemName").FormatItemName(name);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Creates a new role in the user manager.
        /// </summary>
        /// <param name="roleName">The name of the role to create.</param>
        /// <param name="roleData">The serialized data to represent the role.</param>
        public void CreateRole(string roleName, string roleData)
        {
            this.CreateRole(roleName, roleData, Guid.Empty);
        }

        /// <summary>
        /// Creates a new role in the user manager.
        /// </summary>
        /// <param name="roleName">The name of the role to create.</param>
        /// <param name="roleData">The serialized data to represent the role.</param>
        /// <param name="authorizationGuid">Authorization guid</param>
        public void CreateRole(string roleName, string roleData, Guid authorizationGuid)
        {
            // Under integrated security the thread's impersonation token is dropped for the
            // duration of the using block, so identity store writes run as the process account;
            // with SQL authentication the using receives null and does nothing.
            using (_isSqlIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
            {
                try
                {
                    // Names of 255 characters or more are rejected, for example a 255-character
                    // name fails while 254 passes; a null name throws NullReferenceException here.
                    if (roleName.Length >= 255)
                        throw new Exception(Properties.Resources.exRoleNameLength);
                    var role = new Role();
                    role.LoadData(roleData);

                    //If there is an authorization id present in the role data, then we should use that value,
                    //else the current session user is supposed to be the owner of this role.
                    role.AuthorizationGuid = role.AuthorizationGuid.Equals(Guid.Empty) ? authorizationGuid : role.AuthorizationGuid;

                    // GetRoleIdentityFromRole returns null when the identity service cannot
                    // produce an identity for the name, in which case nothing is created and no
                    // error is raised.
                    var newRole = this.GetRoleIdentityFromRole(role);
                    if (newRole != null)
                    {
                        // The id passed here is read from the identity properties, which keep a
                        // non-empty id already stored for the role in preference to the one from
                        // roleData.
                        var sharedRole = _identityService.CreateRole(newRole.FullyQualifiedName, newRole.Dynamic, Guid.Parse(newRole.Properties[AuthorizationGuidKey].ToString()), newRole.ProviderData);
                        foreach (var roleItem in newRole.RoleItems)
                            sharedRole.RoleItems.Add(roleItem);

                        // Guid, Description and DisplayName are written onto the created role and
                        // saved in a second update, since CreateRole takes only name, dynamic
                        // flag, authorization id and provider data.
                        sharedRole.Properties["Guid"] = role.Guid;
                        sharedRole.Properties["Description"] = role.Description;
                        sharedRole.Properties["DisplayName"] = role.DisplayName;

                        _identityService.UpdateRole(sharedRole);

                        // When the session user is the system identity it owns the role's
                        // authorization object itself; anyone else has the Security Administrators
                        // role made owner and is then granted rights directly.
                        if (this.IdentityReference.FullyQualifiedName.FQN.Equals(SystemUserIdentityFQN, StringComparison.OrdinalIgnoreCase))
                            this.RegisterRoleWithAuthorization(sharedRole, this.IdentityReference, this.IdentityReference);
                        else
                        {
                            var adminIdentityReference = _authorizationService.GetIdentity(SecurityAdministratorsRoleName, IdentityType.Role);

                            // Looked up before registration so the check below can tell a freshly
                            // registered object from one that already existed under this
                            // authorization id.
                            var existingObject = _authorizationService.GetObject(Guid.Parse(sharedRole.Properties[AuthorizationGuidKey].ToString()));

                            var authorizationObject = this.RegisterRoleWithAuthorization(sharedRole, adminIdentityReference, this.IdentityReference);

                            // Rights are only granted on an authorization object registered for this role here;
                            // an object that already existed keeps the rights it was given before.
                            if (existingObject != null)
                                return;

                            // The rights the caller already holds on the object are read so that
                            // only missing UpdateSecurity, ModifyObject and Delete bits are granted.
                            var objectRight = _authorizationService.GetObjectRights(this.IdentityReference.ID, authorizationObject.ID);

                            var otherRights = 0L;

                            // Assignment rather than OR is fine here because otherRights is still
                            // zero at this point; the later checks OR their bits in.
                            if ((objectRight & (long)GeneralRights.UpdateSecurity) != (long)GeneralRights.UpdateSecurity)
                                otherRights = (long)GeneralRights.UpdateSecurity;
                            if ((objectRight & (long)GeneralRights.ModifyObject) != (long)GeneralRights.ModifyObject)
                                otherRights |= (long)GeneralRights.ModifyObject;
                            if ((objectRight & (long)GeneralRights.Delete) != (long)GeneralRights.Delete)
                                otherRights |= (long)GeneralRights.Delete;

                            // Nothing is granted when the caller already holds all three rights;
                            // the grant is recorded as made by the Security Administrators
                            // identity.
                            if (otherRights > 0)
                                _authorizationService.GrantObjectRights(this.IdentityReference.ID, authorizationObject.ID, otherRights, adminIdentityReference.ID);
                        }
                    }

                }
                catch (Exception ex)
                {
                    LogMessage(GetType().ToString(), "CreateRole", 1, new[] { ex.Message }, ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates a new role in the user manager.
        /// </summary>
        /// <param name="roleGuid">The unique identifier of the role to create.</param>
        /// <param name="roleName">The name of the role to create.</param>
        /// <param name="roleData">The serialized data to represent the role.</param>
        [Obsolete("This create role is deprecated. Use CreateRole(string, string, Guid) instead")]
        public void CreateRole(Guid roleGuid, string roleName, string roleData)
        {
            // roleGuid is ignored; the role's identifiers come from roleData or are left for the
            // two-argument overload to default.
            this.CreateRole(roleName, roleData);
        }

        /// <summary>
        /// Creates a new role in the user manager.
        /// </summary>
        /// <param name="roleData">The serialized to data to represent the roles.</param>
        public void CreateRoles(string roleData)
        {
            StringReader sr = null;
            try
            {
                sr = new StringReader(roleData);
                var xr = new XPathDocument(sr);
                // Each role element is created separately by its own CreateRole call, so a failure
                // stops the loop and leaves earlier roles in the batch created.
                var roles = xr.CreateNavigator().Select("roles/role");
                foreach (XPathNavigator navigator in roles)
                {
                    string name = navigator.GetAttribute("name", string.Empty);
                    string data = navigator.OuterXml;
                    // A role element with no name attribute yields an empty name, which passes
                    // this length check.
                    if (name.Length >= 255)
                        throw new Exception(Properties.Resources.exRoleNameLength);
                    CreateRole(name, data);
                }
            }
            catch (Exception ex)
            {
                LogMessage(GetType().ToString(), "CreateRoles", 1, new[] { ex.Message }, ex);
                throw;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the Role instance identity using a valid predicate clause
        /// </summary>
        /// <param name="roleName">The name of the role as defined in providers.</param>
        /// <param name="whereClause">A where clause that would be used to the create the predicate value for filtering the role identity.</param>
        /// <param name="orderByClause">A order by clause used in join condition for fetching member record from the identity provider storage</param>
        /// <param name="paramList">A comma separated list of parameter values that should be injected to the predicate value using whereClause</param>
        /// <param name="paranNames">A comma separated list of parameter names that should be injected to the predicate value using whereClause</param>
        /// <param name="WhereParamters">A NVP<String, String> list of key value pair of name and value, this would override the parameter list specified in the paramList arg</param>
        /// <param name="StartPage">The start page for the record set to fetch the data.</param>
        /// <param name="maxRows">Max no of rows to fetch against the query.</param>
        /// <exception cref="Exception">Thrown if the role with the provided name was not found.</exception>
        /// <returns>A list of objects of type <see cref="Role"/></returns>
        public Role GetRole(string roleName, string whereClause, string orderByClause, string paramList, string paranNames, Dictionary<string, object> WhereParamters, int StartPage, int maxRows)
        {
            try
            {
                // Only integrated security switches to the service identity here; with SQL
                // authentication the lookup runs under the caller's impersonation.
                if (this._isSqlIntegrated)
                    RevertToSelf();

                // Only roleName is used; the filtering and paging arguments are accepted but not
                // applied.
                var roleIdentity = this._identityService.GetRole(new FQName(roleName));

                if (roleIdentity != null)
                    return GetRoleFromIdentity(roleIdentity);

                return null;
            }
            catch (Exception ex)
            {
                LogMessage(GetType().ToString(), "GetRole[string roleName, string whereClause, string orderByClause, string paramList, string paranNames, Dictionary<string, object> WhereParamters, int StartPage, int maxRows]", 1, new[] { ex.Message }, ex);
                throw;
            }
            finally
            {
                if (this._isSqlIntegrated)
                    this.ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Gets the serialized Role instance identity using a valid predicate clause
        /// </summary>
        /// <param name="roleName">The name of the role as defined in providers.</param>
        /// <exception cref="Exception">Thrown if the role with the provided name was not found.</exception>
        /// <returns>A serialized instance of <see cref="Role"/></returns>
        public string GetRole(string roleName)
        {
            // The placeholder is translated outside the try, so it happens before any revert.
            roleName = EnsureName(roleName);

            try
            {
                if (this._isSqlIntegrated)
                    RevertToSelf();

                var roleIdentity = this._identityService.GetRole(new FQName(roleName));

                if (roleIdentity != null)
                    return this.GetRoleFromIdentity(roleIdentity).GetData();

                return null;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (this._isSqlIntegrated)
                    ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Gets the roles.
        /// </summary>
        /// <param name="roleNames">list of comma separated role names that are to be retrevied</param>
        /// <returns>A serialized list of objects of type <see cref="Role"/></returns>
        public string GetRoles(string[] roleNames)
        {
            var returnString = string.Empty;
            try
            {
                // The impersonation is restored in the finally block, whether or not
                // GetRolesFromDB throws.
                if (this._isSqlIntegrated)
                    RevertToSelf();
                returnString = GetRolesFromDB(roleNames);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (this._isSqlIntegrated)
                    ImpersonateLoggedInUser();
            }

            return returnString;
        }


        /// <summary>
        /// Gets the role names.
        /// </summary>
        /// <param name="searchableName">Name of the roles to search for.</param>
        /// <returns> A serialized list of objects of type <see cref="Role"/></returns>
        public string GetRoles(string searchableName)
        {
            var returnString = string.Empty;
            try
            {
                if (this._isSqlIntegrated)
                    RevertToSelf();
                returnString = GetRolesFromDBSearch(searchableName, 0, 0);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // As above, impersonation is restored whether or not the search throws.
                if (this._isSqlIntegrated)
                    ImpersonateLoggedInUser();
            }

            return returnString;
        }

        /// <summary>
        /// Gets the roles returns the roles for pageing
        /// </summary>
        /// <param name="pageNumber">Page number to start fetching the record from</param>
        /// <param name="pageSize">No of records to fetch for each set</param>        
        /// <returns>A serialized list of objects of type <see cref="Role"/></returns>
        public string GetRoles(int pageNumber, int pageSize)
        {
            var returnString = string.Empty;
            try
            {
                if (this._isSqlIntegrated)
                    RevertToSelf();
                // An empty name with paging values searches across all roles one page at a time; a
                // zero page number or size disables paging.
                returnString = GetRolesFromDBSearch(string.Empty, pageNumber, pageSize);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (this._isSqlIntegrated)
                    ImpersonateLoggedInUser();
            }

            return returnString;
        }


        /// <summary>
        /// Gets the roles returns the roles for pageing
        /// </summary>
        /// <param name="searchableName">
        /// Name of the roles to search for.
        /// </param>
        /// <param name="pageNumber">Page number to start fetching the record from</param>
        /// <param name="pageSize">No of records to fetch for each set</param>        
        /// <returns>A serialized list of objects of type <see cref="Role"/></returns>
        public string GetRoles(string searchableName, int pageNumber, int pageSize)
        {
            var returnString = string.Empty;
            try
            {
                if (this._isSqlIntegrated)
                    RevertToSelf();
                returnString = GetRolesFromDBSearch(searchableName, pageNumber, pageSize);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (this._isSqlIntegrated)
                    ImpersonateLoggedInUser();
            }

            return returnString;
        }

        /// <summary>
        /// Gets the list of role names available.
        /// </summary>
        /// <returns>array of role names <see cref="System.String[]"/></returns>
        public String[] GetRoleNameList()
        {
            try
            {
                // The revert depends on a session cookie here, not on integrated security as the
                // other role lookups do.
                if (!string.IsNullOrEmpty(this._sessionCookie))
                    RevertToSelf();

                var filters = new Dictionary<string, object>();
                filters["IdentityType"] = IdentityType.Role;
                // The filter specifies only the identity type, so every role the service returns
                // is listed by its fully qualified name.
                var roleIdentities = this._identityService.FindIdentities(filters, IdentitySearchOptions.Roles);

                var roles = new List<string>();
                if (roleIdentities != null)
                    foreach (var roleIdentity in roleIdentities)
                        roles.Add(roleIdentity.FullyQualifiedName.FQN);
                return roles.ToArray();
            }
            finally
            {
                if (!string.IsNullOrEmpty(this._sessionCookie))
                    ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Updates the role in the user manager.
        /// </summary>
        /// <param name="roleGuid">The unique identifier of the role to update.</param>
        /// <param name="roleName">The name of the role to create.</param>
        /// <param name="roleData">The serialized data to represent the role.</param>
        /// <exception cref="Exception">Thrown if the role with the given role guid was not found.</exception>
        public void UpdateRole(Guid roleGuid, string roleName, string roleData)
        {
            try
            {
                if (_isSqlIntegrated)
                    RevertToSelf();

                // The session user is read before any changes so it can be compared with the old
                // and new member lists.
                var user = GetSessionUser();

                // A missing role makes roleIdentity null, and UpdateRoleWithAuthorization
                // dereferences it before the null check below.
                var roleIdentity = this._identityService.GetRole(new FQName(roleName));

                // The authorization object is registered if missing before the Modify check; the
                // system identity becomes its owner, and for anyone else a null owner makes
                // UpdateRoleWithAuthorization use Security Administrators only when registering,
                // leaving an existing owner unchanged.
                if (this.IdentityReference.FullyQualifiedName.FQN.Equals(SystemUserIdentityFQN, StringComparison.OrdinalIgnoreCase))
                    this.UpdateRoleWithAuthorization(roleIdentity, this.IdentityReference, this.IdentityReference, true);
                else
                    this.UpdateRoleWithAuthorization(roleIdentity, null, this.IdentityReference, true);

                // IsAuthorized throws UnauthorizedActionException rather than returning false, so
                // only a null role reaches the generic update error.
                if (roleIdentity != null && this.IsAuthorized(roleIdentity, (long)GeneralRights.ModifyObject))
                {
                    var role = new Role();
                    role.LoadData(roleData);

                    // Callers may not remove themselves: the update proceeds when the caller is
                    // not a direct user member today, or when the new data still lists the caller
                    // as a user item; names are compared case-insensitively.
                    if (!roleIdentity.RoleItems.Any(x => x.Type == RoleItemType.User && string.Equals(x.FullyQualifiedName.FQN, user, StringComparison.OrdinalIgnoreCase))
                        || role.RoleItems.OfType<UserItem>().Any(x => string.Equals(x.Name, user, StringComparison.OrdinalIgnoreCase)))
                    {
                        // The identity is rebuilt from the new data, so the existing authorization
                        // id is kept if it is non-empty; roleGuid and roleName play no part beyond
                        // the lookup above.
                        roleIdentity = GetRoleIdentityFromRole(role);
                        _identityService.UpdateRole(roleIdentity);
                    }
                    else
                    {
                        throw new InvalidOperationException(Properties.Resources.exRemoveSelf);
                    }
                }
                else
                {
                    throw new Exception(Properties.Resources.exUpdateRoleError);
                }
            }
            catch (Exception ex)
            {
                LogMessage(GetType().ToString(), "UpdateRole", 1, new[] { ex.Message }, ex);
                throw;
            }
            finally
            {
                if (_isSqlIntegrated)
                    ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Updates the roles.
        /// </summary>
        /// <param name="roleData">The Serialized role data</param>
        public void UpdateRoles(string roleData)
        {
            StringReader sr = null;
            try
            {
                sr = new StringReader(roleData);
                var xr = new XPathDocument(sr);
                var roles = xr.CreateNavigator().Select("roles/role");
                foreach (XPathNavigator navigator in roles)
                {
                    // The guid attribute is required; a missing or malformed value throws
                    // FormatException and stops the batch, leaving earlier roles updated.
                    var roleGuid = new Guid(navigator.GetAttribute("guid", string.Empty.ToString()));
                    var name = navigator.GetAttribute("name", string.Empty);
                    var data = navigator.OuterXml;

                    UpdateRole(roleGuid, name, data);
                }
            }
            catch (Exception)
            {

                throw;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the role.
        /// </summary>
        /// <param name="roleGuid">The role guid to be deleted.</param>
        /// <param name="roleName">Name of the role.</param>
        public void DeleteRole(Guid roleGuid, string roleName)
        {
            try
            {
                if (this._isSqlIntegrated)
                    RevertToSelf();

                var role = this._identityService.GetRole(new FQName(roleName));

                // A missing role is skipped silently, while a role the caller may not delete
                // throws from IsAuthorized.
                if (role != null && this.IsAuthorized(role, (long)GeneralRights.Delete))
                {
                    // deregister from authorization service

                    this.DeregisterRoleFromAuthorization(role, this.IdentityReference, false);

                    _identityService.DeleteRole(role);

                }
            }
            catch (Exception ex)
            {
                LogMessage(GetType().ToString(), "DeleteRole", 1, new[] { ex.Message }, ex);
                throw;
            }
            finally
            {
                if (this._isSqlIntegrated)
                    ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Deletes the role.
        /// </summary>
        /// <param name="roleInfo">Guid and name of the roles to be deleted</param>
        public void DeleteRoles(Dictionary<Guid, string> roleInfo)
        {
            // Deletes one at a time with no rollback; a failure leaves the roles already processed
            // deleted.
            foreach (var roleGuid in roleInfo.Keys)
            {
                DeleteRole(roleGuid, roleInfo[roleGuid]);
            }
        }

        /// <summary>
        /// Gets the role instance from identity by converting the Role SharedCachedIdentity to Role instance.
        /// </summary>
        /// <param name="role">.</param>
        /// <returns>Role instance</returns>
        private Role GetRoleFromIdentity(IRole role)
        {
            if (role == null) return null;

            var result = new Role(role.FullyQualifiedName.FQN);
            // Missing Guid or authorization id properties are filled with new random values, so
            // repeated reads of such a role return different ids that are never saved.
            result.Guid = role.Properties.ContainsKey("Guid") ? new Guid(role.Properties["Guid"].ToString()) : System.Guid.NewGuid();
            result.AuthorizationGuid = role.Properties.ContainsKey(AuthorizationGuidKey) ? Guid.Parse(role.Properties[AuthorizationGuidKey].ToString()) : System.Guid.NewGuid();
            result.Description = role.Properties.ContainsKey("Description") ? (string)role.Properties["Description"] : string.Empty;
            result.ExpiryDate = role.ExpireOn;
            // Seconds are truncated to an int, so an interval of 90.7 seconds reads back as 90.
            result.Interval = (int)role.ExpireInterval.TotalSeconds;
            result.IsCacheable = true;
            result.ExtraData = role.ProviderData;
            result.IsDynamic = role.Dynamic;

            foreach (var item in role.RoleItems)
            {
                RoleItem roleItem = null;
                switch (item.Type)
                {
                    case RoleItemType.Group:
                        roleItem = new GroupItem(item.FullyQualifiedName.FQN);
                        roleItem.ExtraData = item.Data;
                        break;
                    case RoleItemType.SmartObject:
                        roleItem = new SmartObjectItem();
                        roleItem.LoadData(item.Data);
                        break;
                    case RoleItemType.User:
                        roleItem = new UserItem(item.FullyQualifiedName.FQN);
                        roleItem.ExtraData = item.Data;
                        break;
                    // Unknown and nested-role items are dropped, so data read back here and saved
                    // again loses them.
                    case RoleItemType.Unknown:
                        continue;
                    case RoleItemType.Role:
                        continue;
                }
                result.RoleItems.Add(roleItem);
            }

            return result;
        }

        /// <summary>
        /// Gets the cached identity from role.
        /// </summary>
        /// <param name="role">.</param>
        /// <returns>CachedIdentity instance</returns>
        private IRole GetRoleIdentityFromRole(Role role)
        {
            // The identity service gives back an identity for a role that does not exist yet too,
            // for CreateRole to use; the caller handles a null result.
            var roleIdentity = (IRole)this._identityService.GetIdentityFromName(new FQName(role.Name), IdentityType.Role, null, IdentitySearchOptions.None);

            if (roleIdentity != null)
            {
                roleIdentity.Properties["Description"] = role.Description;
                roleIdentity.Properties["Guid"] = role.Guid;
                // An existing non-empty authorization id is never replaced, which keeps the role
                // bound to the authorization object it was registered with.
                if (!roleIdentity.Properties.ContainsKey(AuthorizationGuidKey) || roleIdentity.Properties[AuthorizationGuidKey].Equals(Guid.Empty))
                    roleIdentity.Properties[AuthorizationGuidKey] = role.AuthorizationGuid;
                // Marked unresolved so membership is worked out again from the new items.
                roleIdentity.Resolved = false;
                roleIdentity.Dynamic = role.IsDynamic;
                // A zero interval falls back to 5 seconds for dynamic roles and 600 for static
                // ones; any other value is used in seconds.
                roleIdentity.ExpireInterval = new TimeSpan(0, 0, role.Interval == 0 ? (role.IsDynamic ? 5 : 600) : role.Interval);
                // With no expiry date the role expires Interval seconds from now using the raw
                // value, so a zero interval gives an immediate expiry even though the stored
                // interval above is 5 or 600.
                roleIdentity.ExpireOn = role.ExpiryDate == DateTime.MinValue ? DateTime.Now.Add(new TimeSpan(0, 0, role.Interval)) : role.ExpiryDate;
                roleIdentity.ProviderData = role.ExtraData;
                roleIdentity.Enabled = true;

                // type and data carry over between iterations, so an item of any other class
                // reuses the previous item's type and data, or User and null for the first item.
                RoleItemType type = RoleItemType.User;
                string data = null;
                foreach (RoleItem item in role.RoleItems)
                {
                    // determine provider type
                    if (item.GetType() == typeof(UserItem))
                    {
                        type = RoleItemType.User;
                        data = item.ExtraData;
                    }
                    else if (item.GetType() == typeof(GroupItem))
                    {
                        type = RoleItemType.Group;
                        data = item.ExtraData;
                    }
                    else if (item.GetType() == typeof(Role))
                    {
                        type = RoleItemType.Role;
                        data = item.ExtraData;
                    }
                    else if (item.GetType() == typeof(SmartObjectItem))
                    {
                        type = RoleItemType.SmartObject;
                        data = item.GetData();
                    }

                    // Items are appended to whatever the looked-up identity already holds.
                    var sharedItem = new IdentityRoleItem(new FQName(item.Name), type, data);

                    roleIdentity.RoleItems.Add(sharedItem);
                }
            }
            return roleIdentity;
        }

        /// <summary>
        /// Gets the roles in serialized format from DB.
        /// </summary>
        /// <param name="names">array of role names to fetch from DB</param>
        /// <returns>Serialized string of role list.</returns>
        private static string GetRolesFromDB(string[] names)
        {
            var strBuilder = new StringBuilder();
            for (int i = 0; i < names.Length; i++)
            {
                // Names are quoted with single quotes doubled and joined by commas, for example
                // ["a","b'c"] becomes 'a','b''c'; the whole list travels as one NVarChar parameter
                // to the stored procedure.
                var escapedName = names[i] == null ? null : names[i].Replace("'", "''");
                if (i == names.Length - 1)
                {
                    strBuilder.Append("'");
                    strBuilder.Append(escapedName);
                    strBuilder.Append("'");
                }
                else
                {
                    strBuilder.Append("'");
                    strBuilder.Append(escapedName);
                    strBuilder.Append("'");
                    strBuilder.Append(",");
                }
            }
            SqlDataReader reader = null;
            XmlWriter writer = null;

            try
            {
                var param = new SqlParameter("@roleNames", SqlDbType.NVarChar);
                param.Value = strBuilder.ToString();
                // The parameter is added without an explicit size, so the provider infers one from
                // the value.
                reader = SqlHelper.ExecuteReader(_conString, CommandType.StoredProcedure, "SelectRolesByName", param);
                if (reader != null)
                    return GetRolesReturnString(reader);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                if (writer != null)
                    writer.Close();

            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the roles return string.
        /// </summary>
        /// <param name="reader">Sql data reader instance</param>
        /// <returns>Serialized string of roles.</returns>
        private static string GetRolesReturnString(SqlDataReader reader)
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("<roles>");
            // Each row's first column holds one role's XML; NULL rows are skipped and the
            // fragments are wrapped in a single <roles> element.
            while (reader.Read())
            {
                var rData = reader.GetSqlXml(0);
                if (!rData.IsNull)
                    strBuilder.Append(rData.Value);
            }
            strBuilder.Append("</roles>");
            return strBuilder.ToString();
        }

        /// <summary>
        /// Gets the roles from DB in serialized format.
        /// </summary>
        /// <param name="searchableName">Name of the role to search for.</param>
        /// <param name="pageNumber">Page number to fetch records on.</param>
        /// <param name="pageSize">Page size of records to fetch.</param>
        /// <returns>Serialized list of role.</returns>
        private string GetRolesFromDBSearch(string searchableName, int pageNumber, int pageSize)
        {
            var filters = new Dictionary<string, object>();
            filters["IdentityType"] = IdentityType.Role;
            filters["Name"] = searchableName;

            // Paging filters are added only when both values are non-zero.
            if (pageNumber != 0 && pageSize != 0)
            {
                filters["RowCount"] = pageSize;
                filters["PageNumber"] = pageNumber;
            }

            var roleIdentities = this._identityService.FindIdentities(filters, IdentitySearchOptions.Roles);
            // A null result from the service gives an empty string, whereas an empty result gives
            // an empty <roles></roles> document.
            if (roleIdentities != null)
            {
                var strBuilder = new StringBuilder();
                strBuilder.Append("<roles>");
                foreach (IRole roleIdentity in roleIdentities)
                {
                    var role = GetRoleFromIdentity(roleIdentity);
                    if (role != null)
                        strBuilder.Append(role.GetData());
                }
                strBuilder.Append("</roles>");
                return strBuilder.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the list of roles names from DB.
        /// </summary>
        /// <returns>list arrya of rol enames.</returns>
        private static string[] GetListOfRoleNamesFromDB()
        {
            var listOfRoleNames = new List<string>();
            SqlDataReader reader = null;
            try
            {
                reader = SqlHelper.ExecuteReader(_conString, CommandType.StoredProcedure, "SelectRoleNamesList");
                if (reader != null)
                    while (reader.Read())
                        listOfRoleNames.Add(reader.GetString(0));
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
            return listOfRoleNames.ToArray();
        }

        /// <summary>
        /// Gets the role provider by locating the first instance of fully qualified provider label association with the supplied label 
        /// </summary>
        /// <param name="labelName">The id of a label</param>
        /// <returns>The instance of the role provider context if one was found; null otherwise. </returns>
        private IRoleProvider GetRoleProviderContext(string labelName)
        {
            IRoleProvider provider;
            // An empty label returns null instead of asking the security manager.
            if (string.IsNullOrEmpty(labelName))
                provider = null;
            else
                provider = this._securityManager.GetRoleProviderContext(labelName);

            return provider;

        }

        /// <summary>
        /// Converts to user instance.
        /// </summary>
        /// <param name="iUser">Identity instance values for the user</param>
        /// <param name="labelName">Label associated to the current role provider</param>
        /// <returns>user instance</returns>
        private User GetUserInstance(IUser iUser, string labelName)
        {
            if (iUser != null)
            {
                // Names without a label prefix get one, for example "jdoe" with label "CALRELIO"
                // becomes "CALRELIO:jdoe"; with an empty label the result is ":jdoe". The
                // provider's object is changed in place.
                if (!iUser.UserID.Contains(":"))
                    iUser.UserID = labelName + ":" + iUser.UserID;
                return new User(iUser.UserID, iUser.Properties);
            }
            else
                return null;
        }

        /// <summary>
        /// Converts to group instance.
        /// </summary>
        /// <param name="iGroup">Identity provider instance values for the group</param>
        /// <param name="labelName">Label assciated to the current role provider</param>
        /// <returns>group instance</returns>
        private Group GetGroupInstance(IGroup iGroup, string labelName)
        {
            try
            {
                if (iGroup != null)
                {
                    if (!iGroup.GroupID.Contains(":"))
                        iGroup.GroupID = labelName + ":" + iGroup.GroupID;
                    return new Group(iGroup.GroupID, iGroup.Properties);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                this.LogMessage(this.GetType().ToString(), "GetGroupInstance", 1, new string[] { ex.Message, ex.StackTrace }, ex);
                throw;
            }
        }

        /// <summary>
        /// Converts to group instance.
        /// </summary>
        /// <param name="iGroup">Identity provider instance values for the group</param>
        /// <param name="labelName">Label assciated to the current role provider</param>
        /// <param name="providerName">Provider name of the group, used to format groupName.</param>
        /// <returns>Returns the group instance</returns>
        private Group GetGroupInstance(IGroup iGroup, string labelName, string providerName)
        {
            try
            {
                if (iGroup != null)
                {
                    // With a provider name the group becomes label:provider\\group; without one
                    // the label is joined to the group with no colon.
                    if (!iGroup.GroupID.Contains(":") && !string.IsNullOrEmpty(providerName))
                        iGroup.GroupID = labelName + ":" + providerName + "\\" + iGroup.GroupID;
                    else if (!iGroup.GroupID.Contains(":") && string.IsNullOrEmpty(providerName))
                        iGroup.GroupID = labelName + iGroup.GroupID;
                    return new Group(iGroup.GroupID, iGroup.Properties, providerName);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                this.LogMessage(this.GetType().ToString(), "GetGroupInstance", 1, new string[] { ex.Message, ex.StackTrace }, ex);
                throw;
            }
        }

        /// <summary>
        /// Converts a set of provider specific user collection into an serializable format
        /// </summary>
        /// <param name="iUsers">The provider specific user collection.</param>
        /// <returns>Seriliazed string value for the set of users</returns>
        private string SerializeUserCollection(IUserCollection iUsers)
        {

            return this.SerializeUserCollection(iUsers, null);
        }

        /// <summary>
        /// Converts a set of provider specific user collection into an serializable format
        /// </summary>
        /// <param name="iUsers">The provider specific user collection.</param>
        /// <param name="labelName">The label of the role provider</param>
        /// <returns>Seriliazed string value for the set of users</returns>
        private string SerializeUserCollection(IUserCollection iUsers, string labelName)
        {
            if (iUsers != null)
            {
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append("<users>");
                foreach (IUser iUser in iUsers)
                {
                    // A null label is treated as empty, so unlabelled names still get a leading
                    // colon.
                    if(labelName == null)
                        strBuilder.Append(GetUserInstance(iUser, string.Empty).Serialize());
                    else
                        strBuilder.Append(GetUserInstance(iUser, labelName).Serialize());
                }
                strBuilder.Append("</users>");
                return strBuilder.ToString();
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Converts a set of provider specific group collection into an serializable format
        /// </summary>
        /// <param name="iGroups">The provider specific group collection.</param>
        /// <param name="labelName">Label of the role provider.</param>
        /// <returns>Seriliazed string value for the set of groups</returns>
        private string SerializeGroupCollection(IGroupCollection iGroups, string labelName)
        {
            try
            {
                if (iGroups != null)
                {
                    StringBuilder strBuilder = new StringBuilder();
                    strBuilder.Append("<groups>");
                    foreach (IGroup iGroup in iGroups)
                    {
                        strBuilder.Append(GetGroupInstance(iGroup, labelName).Serialize());
                    }
                    strBuilder.Append("</groups>");
                    return strBuilder.ToString();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                this.LogMessage(this.GetType().ToString(), "SerializeGroupCollection", 1, new string[] { ex.Message, ex.StackTrace }, ex);
                throw;
            }
        }

        /// <summary>
        /// Raise exception is FQN is not correctly formatted.
        /// </summary>
        /// <param name="fqn">A value representing the FQN</param>
        private void FormatFQN(string fqn)
        {
            // Only the presence of a colon is checked; neither the label nor the name part is
            // validated.
            if (string.IsNullOrEmpty(fqn) || !fqn.Contains(":"))
            {
                var fqnString = fqn == null ? "null" : fqn;

                throw new FormatException(string.Format("FQN not in correct format - label:userName [{0}]", fqnString));
            }
        }

        /// <summary>
        /// Reverts the current execution context back to calling user context
        /// </summary>
        private void RevertToSelf()
        {
            this._securityManager.RevertSessionUserToSelf(this._sessionCookie);
        }

        /// <summary>
        /// Impersonates the user associated with the current URM server context
        /// </summary>
        private void ImpersonateLoggedInUser()
        {
            this._securityManager.ImpersonateSessionUser(this._sessionCookie);
        }

        /// <summary>
        /// Get the session user name
        /// </summary>
        /// <returns>Session user name</returns>
        private string GetSessionUser()
        {
            return this._securityManager.GetSessionPrimaryCredentials(this._sessionCookie).FullyQualifiedName.FQN;
        }

        /// <summary>
        /// Get Shared Identity based on name, session user.
        /// </summary>
        /// <param name="name">Local or domain formatted Name of the identity.</param>
        /// <param name="extraData">Additional data.</param>
        /// <param name="type">a rolemanager identity type.</param>
        /// <returns>User or Group typed object.</returns>
        internal object ResolveIdentity(string name, string extraData, IdentityType type)
        {
            try
            {
                if (!string.IsNullOrEmpty(this._sessionCookie))
                    RevertToSelf();

                // Plain names are qualified by the security manager before lookup; types other
                // than User and Group return null even when found.
                var identity = this._identityService.GetIdentityFromName(this._securityManager.GetFullyQualifiedName(name), type, extraData);

                if (identity != null)
                {
                    switch (type)
                    {
                        case IdentityType.User:
                            return new User(identity.FullyQualifiedName.FQN, identity.Properties);
                        case IdentityType.Group:
                            return new Group(identity.FullyQualifiedName.FQN, identity.Properties);
                    }
                }
                return null;

            }
            finally
            {
                // Impersonate
                if (!string.IsNullOrEmpty(this._sessionCookie))
                    ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Gets the role provider by locating the first instance of fully qualified provider label association with the supplied label 
        /// </summary>
        /// <param name="labelName">The name label to locate the provider instance</param>
        /// <param name="source">The source method or class initiating this call</param>
        /// <exception cref="LabelNotFoundException">Thrown if a provider instance associated with the given label, <paramref name="labelName"/>, is not found.</exception>
        /// <returns>The instance of the role provider context if one was found if <paramref name="labelName"/> not found then exception <see cref="LabelNotFoundException"/></returns>
        private IRoleProvider GetRoleProviderContext(string labelName, string source)
        {
            // Everything from the first colon on is removed, so "CALRELIO:jdoe" looks up the
            // provider for "CALRELIO".
            if (labelName.Contains(":"))
                labelName = labelName.Remove(labelName.IndexOf(":"));

            IRoleProvider result = GetRoleProviderContext(labelName);
            if (result != null) return result;

            throw new LabelNotFoundException(source, String.Format(Properties.Resources.errorCouldNotLoadRoleProvider, labelName)) { LabelName = labelName };
        }

        /// <summary>
        /// logging the messanges to the host logger instance
        /// </summary>
        /// <param name="messageSource">The source where the exception has happened</param>
        /// <param name="methodName">Method name where the exception has happened</param>
        /// <param name="messageCode">Message code which helps to locate the message in reference files</param>
        /// <param name="messageParameters">Message parameters that would be injected to the formatted message value.</param>
        private void LogMessage(string messageSource, string methodName, long messageCode, string[] messageParameters)
        {
            LogMessage(messageSource, methodName, messageCode, messageParameters, null);
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="messageSource">The source where the exception has happened</param>
        /// <param name="methodName">Method name where the exception has happened</param>
        /// <param name="messageCode">Message code which helps to locate the message in reference files</param>
        /// <param name="messageParameters">Message parameters that would be injected to the formatted message value.</param>
        /// <param name="ex">The system exception instance or any class that derived from.</param>
        private void LogMessage(string messageSource, string methodName, long messageCode, string[] messageParameters, Exception ex)
        {
            try
            {
                // Logging failures are swallowed so that an error path never replaces the original
                // exception with a logging one.
                if (_logger != null)
                {
                    if (string.IsNullOrEmpty(messageSource))
                        messageSource = "URM SERVER";

                    // Produces for example "URM SERVER [CreateRole]" when no source is given.
                    messageSource = messageSource + " [" + methodName + "]";

                    if (ex == null)
                        _logger.LogMessage(messageSource, messageCode, messageParameters);
                    else
                        _logger.LogExceptionMsg(messageSource, messageCode, messageParameters, ex);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resolve an identity from a fully qualified name. An exception will be thrown if the name is not located in the directory service.
        /// </summary>
        /// <param name="fqn">The fully qualified name.</param>
        /// <param name="type">The expected identity type.</param>
        /// <param name="section">The identity section to resolve. This is only useful for extended group identities. Other identity types must be specified as <see cref="IdentitySection.None"/>.</param>
        /// <returns>The resulting resolution status. True on a successful resolution, false otherwise.</returns>
        /// <exception cref="AuthenticationException">Thrown if unauthorized to expire identities.</exception>
        public bool ResolveIdentity(FQName fqn, IdentityType type, IdentitySection section)
        {
            try
            {
                if (!string.IsNullOrEmpty(_sessionCookie))
                    RevertToSelf();

                return this._identityService.ResolveIdentity(fqn, type, section);
            }
            finally
            {
                if (!string.IsNullOrEmpty(_sessionCookie))
                    ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Expires identities that meet the criteria.
        /// </summary>
        /// <param name="options">The expiry options.</param>
        /// <exception cref="AuthenticationException">Thrown if unauthorized to expire identities.</exception>
        public void ExpireIdentities(IdentityExpireOptions options)
        {
            try
            {
                if (!string.IsNullOrEmpty(_sessionCookie))
                    RevertToSelf();

                _identityService.ExpireIdentities(options);
            }
            finally
            {
                if (!string.IsNullOrEmpty(_sessionCookie))
                    ImpersonateLoggedInUser();
            }
        }


        #region IHostableServer Members

        /// <summary>
        /// Accepted to satisfy the hosted server contract; the key pair is not stored or used
        /// anywhere in this class.
        /// </summary>
        public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
        {
            // no op
        }

        /// <summary>
        /// The cookie stored here drives RevertToSelf, ImpersonateLoggedInUser and GetSessionUser.
        /// Several methods skip the revert and impersonate pair when it is null or empty, so calls
        /// made before registration run under whatever identity the thread already has.
        /// </summary>
        public void RegisterSession(string SessionCookie)
        {
            _sessionCookie = SessionCookie;
        }

        public bool RequiresAuthenticaton()
        {
            return true;
        }

        /// <summary>
        /// Order matters: the security manager and configuration manager must be obtained before
        /// the connection string and default label are read below, and the logger before the first
        /// LogMessage call, although LogMessage tolerates a null logger.
        /// </summary>
        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            this._serverMarshaling = ServerMarshaling;
            this._logger = (Logger)ServiceMarshalling.GetHostedService(typeof(Logger));
            this._securityManager = ServerMarshaling.GetSecurityManagerContext();
            _identityService = (IIdentityService)ServiceMarshalling.GetHostedService(typeof(IIdentityService));
            _authorizationService = (IAuthorizationService)ServiceMarshalling.GetHostedService(typeof(IAuthorizationService));
            this._cfgMgr = ServerMarshaling.GetConfigurationManagerContext();

            this.LogMessage("URMSERVER", "Init", 5000, new string[] { });

            // The connection string is static, so it is read from configuration only by the first
            // instance initialized in the process; later instances reuse it even if their
            // configuration manager names a different connection.
            if (string.IsNullOrEmpty(_conString))
            {
                _conString = System.Configuration.ConfigurationManager.ConnectionStrings[this._cfgMgr.HostServerDBConnectionName].ConnectionString;
            }

            // Integrated security decides whether role reads and writes revert to the service
            // identity (RevertToSelf) or, in CreateRole, drop impersonation with
            // WindowsIdentity.Impersonate(IntPtr.Zero) so that SQL sees the process account rather
            // than the caller.
            SqlConnectionStringBuilder sqlConnBuilder = new SqlConnectionStringBuilder(_conString);
            _isSqlIntegrated = sqlConnBuilder.IntegratedSecurity;

            if (_isSqlIntegrated)
            {
                LogMessage("URMSERVER", "Init", 5001, new string[] { "Database access using Integrated security", sqlConnBuilder.DataSource });
            }
            else
            {
                LogMessage("URMSERVER", "Init", 5001, new string[] { "Database access using SQL Authentication with user ->" + sqlConnBuilder.UserID, sqlConnBuilder.DataSource });
            }
            // Like the connection string, the default label is static and fetched once;
            // GetDefaultLabelName throws until some instance has completed this step.
            if (string.IsNullOrEmpty(_defaultSessionLabel))
            {
                _defaultSessionLabel = _securityManager.GetDefaultSecurityLabel();
            }

            LogMessage("URMSERVER", "Init", 5002, new string[] { _defaultSessionLabel });
        }

        /// <summary>
        /// Initializes the specified security manager, identity service, authorization service and session cookie.
        /// </summary>
        /// <param name="securitymanager">The security manager.</param>
        /// <param name="identityservice">The identity service.</param>
        /// <param name="authorizationService">Authorization service.</param>
        /// <param name="sessioncookie">The session cookie.</param>
        internal void Init(ISecurityManager securitymanager, IIdentityService identityservice, IAuthorizationService authorizationService, string sessioncookie)
        {
            // Test and in-process entry point: it sets only the four dependencies, so the logger,
            // connection string, integrated flag and default label keep whatever values they
            // already have, and _isSqlIntegrated stays false on a fresh instance.
            this._securityManager = securitymanager;
            this._identityService = identityservice;
            this._authorizationService = authorizationService;
            this._sessionCookie = sessioncookie;
        }

        /// <summary>
        /// Determines whether the specified security label supports caching or not.
        /// </summary>
        /// <param name="securityLabel">The security label.</param>
        /// <returns>
        /// 	<c>true</c> if [is caching supported by label] [the specified security label]; otherwise, <c>false</c>.
        /// </returns>
        private bool DoesLabelSupportCaching(string securityLabel)
        {
            // Comparison ignores case, so "calrelio" also returns true; every other label returns
            // false.
            if (string.Equals(securityLabel, "CALRELIO", StringComparison.InvariantCultureIgnoreCase))
                return (true);
            return (false);
        }


        /// <summary>
        /// The authorization service reference is not cleared here, so methods that only check
        /// _authorizationService for null can still reach it after unload while the security
        /// manager and identity service are gone.
        /// </summary>
        public void Unload()
        {
            this._logger = null;
            this._securityManager = null;
            this._identityService = null;
            this._sessionCookie = null;
            this._cfgMgr = null;
            this._serverMarshaling = null;
        }

        #endregion

        #region IUserRoleRightsServer Members

        public long GetRoleClassRights(string roleName, string className)
        {
            if (string.IsNullOrEmpty(roleName))
                throw new ArgumentNullException("roleName");

            if (string.IsNullOrEmpty(className))
                throw new ArgumentNullException("className");

            if (this._authorizationService == null)
                throw new NullReferenceException("_authorizationService");

            var authorizationClass = this._authorizationService.GetClass(className);

            if (authorizationClass == null)
                throw new EntityNotFoundException(className, EntityType.Class);

            return this.GetRoleClassRights(roleName, authorizationClass.ID);
        }

        public long GetRoleClassRights(string roleName, System.Guid classID)
        {
            if (string.IsNullOrEmpty(roleName))
                throw new ArgumentNullException("roleName");

            // An empty class id is reported through ArgumentNullException even though a Guid is
            // never null.
            if (classID == System.Guid.Empty)
                throw new ArgumentNullException("classID");

            if (this._identityService == null)
                throw new NullReferenceException("_authorizationService");

            var roleID = this._identityService.GetIdentityIdFromName(new FQName(roleName), IdentityType.Role);

            return this._authorizationService.GetClassRights(roleID, classID);
        }

        #endregion

        #region Authorization

        internal IAuthorizationObject RegisterRoleWithAuthorization(IRole role, IIdentityReference ownerIdentity, IIdentityReference sessionUserIdentity)
        {
            if (this._authorizationService == null)
                throw new NullReferenceException("_authorizationService");

            // The role must already carry an authorization id property; otherwise indexing or
            // parsing throws here.
            var authorizationID = System.Guid.Parse(role.Properties[AuthorizationGuidKey].ToString());

            var authorizationObject = this._authorizationService.GetObject(authorizationID);

            if (authorizationObject == null)
            {
                var authorizationClass = this._authorizationService.GetClass(RoleContainerName);

                if (authorizationClass == null)
                    throw new EntityNotFoundException(RoleContainerName, EntityType.Class);

                // The container object is looked up with the class id, so the Role class and its
                // container object must share the same id.
                var roleContainerObject = this._authorizationService.GetObject(authorizationClass.ID);

                if (roleContainerObject == null)
                    throw new EntityNotFoundException(RoleContainerName, EntityType.Object);

                // The new object sits under the role container and both inherits and propagates
                // rights, so container-level grants apply to it.
                authorizationObject = new AuthorizationObject(authorizationID)
                {
                    Name = role.FullyQualifiedName.Name,
                    Class = authorizationClass,
                    ParentObject = roleContainerObject,
                    Inherit = true,
                    Propagate = true,
                    Owner = new IdentityReference(ownerIdentity.ID, ownerIdentity.FullyQualifiedName, ownerIdentity.Type)
                };

                // Registration is attributed to the session user while ownership may go to a
                // different identity.
                this._authorizationService.RegisterObject(authorizationObject, sessionUserIdentity.ID);
            }

            return authorizationObject;
        }

        /// <exception cref="EntityNotFoundException">An entity was not found. -or- A missing entity type is not found as an UnauthorizedActionException.</exception>
        internal IAuthorizationObject UpdateRoleWithAuthorization(IRole role, IIdentityReference ownerIdentity, IIdentityReference sessionUserIdentity, bool registerIfNotExists)
        {
            if (this._authorizationService == null)
                throw new NullReferenceException("_authorizationService");

            var authorizationID = System.Guid.Parse(role.Properties[AuthorizationGuidKey].ToString());

            var authorizationObject = this._authorizationService.GetObject(authorizationID);

            if (authorizationObject == null)
            {
                // The owner is passed to RegisterRoleWithAuthorization and then also compared
                // below, so a freshly registered object never needs an owner update.
                if (!registerIfNotExists)
                    throw new EntityNotFoundException(role.FullyQualifiedName.Name, EntityType.Object);

                if (ownerIdentity == null)
                    ownerIdentity = _authorizationService.GetIdentity(SecurityAdministratorsRoleName, IdentityType.Role);

                authorizationObject = this.RegisterRoleWithAuthorization(role, ownerIdentity, sessionUserIdentity);
            }

            bool doUpdate = false;

            // check name for update
            if (!authorizationObject.Name.Equals(role.FullyQualifiedName.Name))
            {
                authorizationObject.Name = role.FullyQualifiedName.Name;
                doUpdate = true;
            }

            // check owner for update
            if (ownerIdentity != null && authorizationObject.Owner.ID != ownerIdentity.ID)
            {
                authorizationObject.Owner = new IdentityReference(ownerIdentity.ID, ownerIdentity.FullyQualifiedName, ownerIdentity.Type);
                doUpdate = true;
            }

            // The object is written back only when the name or owner actually changed.
            if (doUpdate)
                this._authorizationService.UpdateObject(authorizationObject, sessionUserIdentity.ID);

            return authorizationObject;
        }

        /// <exception cref="EntityNotFoundException">Role not found.</exception>
        /// <exception cref="UnauthorizedActionException">Unauthorized to deregister role.</exception>
        internal void DeregisterRoleFromAuthorization(IRole role, IIdentityReference sessionUserIdentity, bool throwIfNotExists)
        {
            if (this._authorizationService == null)
                throw new NullReferenceException("_authorizationService");

            var authorizationID = System.Guid.Parse(role.Properties[AuthorizationGuidKey].ToString());

            var authorizationObject = this._authorizationService.GetObject(authorizationID);

            if (authorizationObject == null && throwIfNotExists)
                throw new EntityNotFoundException(role.FullyQualifiedName.Name, EntityType.Object);

            if (authorizationObject != null)
                this._authorizationService.DeregisterObject(authorizationID, sessionUserIdentity.ID);
        }

        /// <exception cref="ArgumentNullException">Win32 user not supplied. -or- Win32 user has an invalid FQN.</exception>
        internal bool IsAuthorized(IRole role, long rights)
        {
            if (role == null)
                throw new ArgumentNullException("role");

            // The id must be present on the role; a role without it cannot be checked and throws
            // before any lookup.
            if (!role.Properties.ContainsKey(AuthorizationGuidKey))
                throw new NullReferenceException(AuthorizationGuidKey);

            var sessionUser = this.GetSessionUser();

            if (string.IsNullOrEmpty(sessionUser))
                throw new ArgumentNullException("sessionUser");

            if (this._identityService == null)
                throw new NullReferenceException("_identityService");

            var sessionUserID = this._identityService.GetIdentityIdFromName(new FQName(sessionUser), IdentityType.User);

            if (this._authorizationService == null)
                throw new NullReferenceException("_authorizationService");

            // Returns true or throws; false is never returned, so callers treat any completion as
            // permission granted.
            if (this._authorizationService.IsAuthorizedForObject(sessionUserID, System.Guid.Parse(role.Properties[AuthorizationGuidKey].ToString()), rights))
                return true;

            throw new UnauthorizedActionException(sessionUserID, sessionUser, (GeneralRights)rights, role.DisplayName, RoleContainerName);
        }

        public bool IsAuthorized(string roleName, long rights)
        {
            if (string.IsNullOrEmpty(roleName))
                throw new ArgumentNullException("roleName");

            if (this._identityService == null)
                throw new NullReferenceException("_identityService");

            // An unknown role name gives null from the identity service, which the overload
            // rejects with ArgumentNullException.
            return this.IsAuthorized(this._identityService.GetRole(new FQName(roleName)), rights);
        }

        #endregion
    }
}
