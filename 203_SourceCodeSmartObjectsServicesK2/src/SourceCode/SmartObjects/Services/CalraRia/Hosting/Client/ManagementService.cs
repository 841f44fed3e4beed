using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Exceptions;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Model;
using SourceCode.SmartObjects.Services.K2Management.Properties;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.Security.Claims.Management.Runtime.Operations;
using SourceCode.Security.UserRoleManager.Client.APIClient;
using SourceCode.Security.UserRoleManager.Client.Model;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    /// <summary>
    /// The SmartForms SmartObject Management Service.
    /// </summary>
    public class ManagementService : K2ManagementServer<SecurityManagementAPI>
    {

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagementService"/> class.
        /// </summary>
        public ManagementService(BrokerBase brokerBase)
            : base(brokerBase)
        {
        }

        #endregion

        #region Domains

        /// <summary>
        /// Adds the domain.
        /// </summary>
        /// <param name="Domain">The domain.</param>
        /// <exception cref="ArgumentNullException">
        /// If null is provided, or one of the required string properties is null or whitespace.
        /// </exception>
        public void AddDomain(Domain Domain)
        {
            // validate the arguments
            if (Domain == null) throw new ArgumentNullException("Domain");
            // The whitespace checks run before any connection is opened, so a bad argument never
            // reaches the server and leaves no partial configuration behind.
            if (string.IsNullOrWhiteSpace(Domain.SecurityLabel)) throw new ArgumentNullException("Security Label");
            if (string.IsNullOrWhiteSpace(Domain.NetBiosName)) throw new ArgumentNullException("NetBIOS Name");
            if (string.IsNullOrWhiteSpace(Domain.LDAPPath)) throw new ArgumentNullException("LDAP Path");

            // retrieve the role and auth inits
            var baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // RoleInit is written before AuthInit. If the second write fails, the data source
                // stays registered in RoleInit without a matching AuthInit domain, and nothing
                // here undoes it.
                var roleInit = baseAPIServer.GetRoleInit(Domain.SecurityLabel);
                roleInit.AddDataSource(Domain.NetBiosName, Domain.LDAPPath);
                // The whole RoleInit document is read, changed and written back as one string, so
                // two concurrent edits to the same label can overwrite each other.
                baseAPIServer.SetSecurityLabelItem(Domain.SecurityLabel, "RoleInit", roleInit.ToString(SaveOptions.None));

                // AuthInit is fetched only after RoleInit has been saved, so each document is read
                // just before its own write.
                var authInit = baseAPIServer.GetAuthInit(Domain.SecurityLabel);
                authInit.AddDomain(Domain.NetBiosName);
                baseAPIServer.SetSecurityLabelItem(Domain.SecurityLabel, "AuthInit", authInit.ToString(SaveOptions.None));
            }
        }

        /// <summary>
        /// Adds the group provider. Use this method to create a new configuration of the shared claims group provider
        /// </summary>
        /// <param name="GroupProvider">The group provider.</param>
        /// <exception cref="ArgumentNullException">
        /// Group Provider
        /// or
        /// Security Group Provider Site Url
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The name of group provider to use in the security label must be unique
        /// </exception>
        public void AddGroupProvider(SharePointGroupProvider GroupProvider)
        {
            // validate the arguments
            if (GroupProvider == null) throw new ArgumentNullException("GroupProvider");
            // Only null is rejected here. An empty or whitespace SiteUrl passes this check, and
            // SecurityLabel and Name are not checked at all.
            if (GroupProvider.SiteUrl == null) throw new ArgumentNullException("GroupProvider.SiteUrl");

            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Provider names are compared case-insensitively, so "Sales" and "sales" count as
                // the same provider and the second add throws.
                var existingProviderNames = server.GetLabelGroupProviders(GroupProvider.SecurityLabel);
                if (existingProviderNames.Any(p => p.Equals(GroupProvider.Name, StringComparison.OrdinalIgnoreCase))) throw new InvalidOperationException(Resources.ErrorGroupProviderAlreadyExists);

                // The provider init is parsed before the provider exists under this name, so
                // GroupProviderInit.Parse must accept whatever the server returns for an unknown
                // provider.
                var providerInit = GroupProviderInit.Parse(server.GetGroupProviderInit(GroupProvider.SecurityLabel, GroupProvider.Name));
                // The provider is registered only when SetProviderUri reports true. When it
                // returns false, the call ends silently with no provider added and no exception.
                if (providerInit.SetProviderUri(GroupProvider.SiteUrl, GroupProvider.SecurityLabel))
                    server.AddLabelSecurityProvider(GroupProvider.SecurityLabel, GroupProvider.Name, "SourceCode.Security.Providers.SharePoint.GroupProvider", providerInit.ToString());
            }
        }

        /// <summary>
        /// Deletes the domain.
        /// </summary>
        /// <param name="Domain">The domain.</param>
        public void DeleteDomain(Domain Domain)
        {
            // broker call
            var server = GetBaseAPIServer();
            // Unlike AddDomain, there is no argument validation here, so a null Domain fails with
            // a NullReferenceException on first use.
            using (server.Connection)
            {
                // Removal follows the same RoleInit-then-AuthInit order as AddDomain, so a failure
                // between the two writes leaves the data source gone but the AuthInit domain still
                // present.
                var roleInit = server.GetRoleInit(Domain.SecurityLabel);
                roleInit.DeleteDataSource(Domain.NetBiosName);
                server.SetSecurityLabelItem(Domain.SecurityLabel, "RoleInit", roleInit.ToString(SaveOptions.None));

                var authInit = server.GetAuthInit(Domain.SecurityLabel);
                // AuthInit removal takes the security label as well as the NetBIOS name, while
                // RoleInit removal takes only the name.
                authInit.DeleteDomain(Domain.SecurityLabel, Domain.NetBiosName);
                server.SetSecurityLabelItem(Domain.SecurityLabel, "AuthInit", authInit.ToString(SaveOptions.None));
            }
        }

        /// <summary>
        /// Delete the existing claims group provider configuration
        /// </summary>
        /// <param name="SecurityLabel">The security label which the provider is configured for</param>
        /// <param name="ProviderName">The provider configuration name to be removed</param>
        /// <exception cref="ArgumentNullException">
        /// Group Provider SecurityLabel
        /// or
        /// Group Provider Name
        /// </exception>
        public void DeleteGroupProvider(string SecurityLabel, string ProviderName)
        {
            // validate the arguments
            if (string.IsNullOrWhiteSpace(SecurityLabel)) throw new ArgumentNullException("SecurityLabel");
            if (string.IsNullOrWhiteSpace(ProviderName)) throw new ArgumentNullException("ProviderName");

            // remove the existing group provider
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var providerNames = server.GetLabelGroupProviders(SecurityLabel);
                // Removing a provider that is not configured, or when the label has no providers,
                // is a silent no-op rather than an error.
                if (providerNames != null && providerNames.Any(p => p.Equals(ProviderName, StringComparison.OrdinalIgnoreCase)))
                    server.RemoveLabelSecurityProvider(SecurityLabel, ProviderName);
            }
        }

        /// <summary>
        /// Gets the domain.
        /// </summary>
        /// <param name="Domain">The domain.</param>
        /// <returns><see cref="Domain"/>.</returns>
        public Domain GetDomain(Domain Domain)
        {
            var server = GetBaseAPIServer();
            // The result is computed before the using block disposes the connection, so the
            // returned Domain does not depend on the open connection.
            using (server.Connection) return server.GetRoleInit(Domain.SecurityLabel).GetDomain(Domain.NetBiosName);
        }

        /// <summary>
        /// Gets the domains.
        /// </summary>
        /// <param name="SecurityLabel">The security label.</param>
        /// <returns>
        /// <see cref="IEnumerable{Domain}" />.
        /// </returns>
        public Domain[] GetDomains(string SecurityLabel)
        {
            var server = GetBaseAPIServer();
            // With no null check on GetRoleInit, an unknown label fails here with a
            // NullReferenceException instead of the ApplicationException raised by
            // SaveDomainSettings.
            using (server.Connection) return server.GetRoleInit(SecurityLabel).GetDomains();
        }

        /// <summary>
        /// Gets the domain settings.
        /// </summary>
        /// <param name="SecurityLabel">The security label.</param>
        /// <returns><see cref="DomainSettings"/>.</returns>
        public DomainSettings GetDomainSettings(string SecurityLabel)
        {
            var server = GetBaseAPIServer();
            using (server.Connection) return server.GetRoleInit(SecurityLabel).GetDomainSettings();
        }

        /// <summary>
        /// Gets the claims group provider configurations which are configured against the security label
        /// </summary>
        /// <param name="SecurityLabel">The security label</param>
        /// <returns>collection of claims group providers configured against the label</returns>
        public SharePointGroupProvider[] GetGroupProviders(string SecurityLabel)
        {
            var server = GetBaseAPIServer();
            // ToArray forces every provider's init to be fetched while the connection is still
            // open. A lazy sequence returned from inside the using block would run after disposal.
            using (server.Connection) return server.GetLabelGroupProviders(SecurityLabel).Select(providerName => SharePointGroupProvider.Create(providerName, GroupProviderInit.Parse(server.GetGroupProviderInit(SecurityLabel, providerName)))).ToArray();
        }

        #endregion

        #region Licensed Users

        /// <summary>
        /// Gets the licensed users.
        /// </summary>
        /// <returns>
        /// A <see cref="LicensedUser"/> array.
        /// </returns>
        public LicensedUser[] GetLicensedUsers()
        {
            // The list is filled inside the using block but returned after it, so every row is
            // converted before the connection closes.
            var userData = new List<LicensedUser>();
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var table = server.GetClearedSecurityCredentialCache();
                foreach (System.Data.DataRow row in table.Rows)
                {
                    var user = LicensedUser.Convert(row);
                    // DisplayName is set to the raw user name, and no display-name lookup is made
                    // for licensed users.
                    user.DisplayName = user.UserName;
                    userData.Add(user);
                }
            }

            return userData.ToArray();
        }

        /// <summary>
        /// Removes the licensed user.
        /// </summary>
        /// <param name="credentialId">The credential id.</param>
        public void RemoveLicensedUser(string credentialId)
        {
            var server = GetBaseAPIServer();
            // Passing the credential id straight through means any validation of a null or unknown
            // id is left to RemoveCredential.
            using (server.Connection) server.RemoveCredential(credentialId);
        }

        public void RemoveLicensedUsers(LicensedUser[] LicensedUsers)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Credentials are removed one at a time over one connection. A failure partway
                // through leaves the earlier removals in place, and a null array throws on
                // enumeration.
                foreach (var credential in LicensedUsers)
                {
                    server.RemoveCredential(credential.CredentialID.ToString());
                }
            }
        }

        #endregion

        #region SmartBox Admin

        /// <summary>
        /// Gets the SmartBox-level administrators.
        /// </summary>
        /// <returns>
        /// A <see cref="SmartBoxAdmin" /> array.
        /// </returns>
        public SmartBoxAdmin[] GetSmartBoxAdmin()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // generate an empty table
                var table = SmartBoxAdmin.GetDataTable();

                // load the user mappings
                var userMappings = SmartBoxAdmin.GetEnumerable(server.GetApplicationUserMappings(table, "SmartBox", "SmartBoxService"), "User", CacheClient.UserRoleManager);

                // load the group mappings
                var groupMappings = SmartBoxAdmin.GetEnumerable(server.GetApplicationRoleMappings(table, "SmartBox", "SmartBoxService"), "Group", CacheClient.UserRoleManager);

                // merge both the user and group mappings
                var smartObjectAdmins = userMappings.Union(groupMappings).ToArray();

                // update display name and save the current configuration
                foreach (var smartObjectAdmin in smartObjectAdmins)
                {
                    // This overwrites any display name set while building the mappings, so the
                    // cache lookup always wins.
                    smartObjectAdmin.DisplayName = CacheClient.UserRoleManager.GetUserGroupDisplayName(smartObjectAdmin.Name);
                }

                return smartObjectAdmins;
            }
        }

        /// <summary>
        /// Get List of User Names which have the required permissions on the Web API SmartBox objects
        /// </summary>
        /// <returns>Array of String (UserNames)</returns>
        public string[] GetWebApiAdmins()
        {
            var repository = new Data.SecurityManagementRepository();
            // A user is listed only if they hold the given methods on each of these objects. The
            // exact matching rule lives in the repository query.
            var objectPermissions = new Dictionary<string, string[]>()
            {
                { "SmartObjects_WebEndpointPublishing_Management_Settings", new[]{ "Save", "Load", "GetList"}},
                { "com_K2_API_Common_SmartObject_AllowedOrigins", new[]{ "Create", "Save", "Delete", "Load", "GetList"}},
                { "com_K2_API_Common_SmartObject_PublishedObjects", new[]{ "Create", "Save", "Delete", "Load", "GetList"}}
            };
            var returnValue = repository.GetUsersWithSmartBoxObjectPermissions(objectPermissions);
            // A null result from the repository becomes an empty array, so callers never receive
            // null.
            return returnValue?.ToArray() ?? new string[0];
        }

        /// <summary>
        /// Gets the SmartBox-level Object administrators.
        /// </summary>
        /// <param name="ObjectName">The smartobject FullName.</param>
        /// <returns>
        /// A <see cref="SmartBoxObjectAdmin" /> array.
        /// </returns>
        public SmartBoxObjectAdmin[] GetSmartBoxObjectAdmin(string ObjectName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // generate an empty table
                var table = SmartBoxObjectAdmin.GetDataTable();

                // load the user mappings
                var userMappings = SmartBoxObjectAdmin.GetEnumerable(server.GetObjectUserMappings(table, ObjectName, "SmartBox", "SmartBoxService"), "User");

                //load the group mappings
                var groupMappings = SmartBoxObjectAdmin.GetEnumerable(server.GetObjectRoleMappings(table, ObjectName, "SmartBox", "SmartBoxService"), "Group");

                // merge both the user and group mappings
                var smartObjectAdmins = userMappings.Union(groupMappings).ToArray();

                // update display name and save the current configuration
                foreach (var smartObjectAdmin in smartObjectAdmins)
                {
                    smartObjectAdmin.DisplayName = CacheClient.UserRoleManager.GetUserGroupDisplayName(smartObjectAdmin.Name);
                }

                return smartObjectAdmins;
            }
        }

        /// <summary>
        /// Saves the SmartBox-level administrators.
        /// </summary>
        /// <param name="SmartBoxAdmins">The SmartBox admins.</param>
        /// <param name="Delete">if set to <c>true</c> [delete].</param>
        /// <returns><c>true</c> if both the user and group mappings were saved, <c>false</c> otherwise.</returns>
        public bool SaveSmartBoxAdmin(SmartBoxAdmin[] SmartBoxAdmins, bool Delete = false)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // save user mappings
                var table = SmartBoxAdmin.GetDataTable(SmartBoxAdmins, "User", Delete);
                // Both saves are always attempted. The non-short-circuit & is used, so the group
                // save runs even when the user save fails.
                var result1 = server.SaveApplicationUserMappings(table, "SmartBox", "SmartBoxService");

                // save group mappings
                table = SmartBoxAdmin.GetDataTable(SmartBoxAdmins, "Group", Delete);
                // The role save takes an extra empty-string argument that the user save does not
                // have.
                var result2 = server.SaveApplicationRoleMappings(table, string.Empty, "SmartBox", "SmartBoxService");

                // True only when both saves succeed. A false result does not say which one failed
                // or undo the one that succeeded.
                return result1 & result2;
            }
        }

        /// <summary>
        /// Saves the SmartBox Object-level administrators.
        /// </summary>
        /// <param name="ObjectName">fullname of the smartobject.</param>
        /// <param name="SmartBoxObjectAdmins">The SmartBox Object admins.</param>
        /// <param name="Delete">if set to <c>true</c> [delete].</param>
        /// <returns><c>true</c> if both the user and group mappings were saved, <c>false</c> otherwise.</returns>
        public bool SaveSmartBoxObjectAdmin(string ObjectName, SmartBoxObjectAdmin[] SmartBoxObjectAdmins, bool Delete = false)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // save user mappings
                var table = SmartBoxObjectAdmin.GetDataTable(SmartBoxObjectAdmins, "User", Delete);
                // The object name is passed unchecked, so a null or empty name goes straight to
                // the server.
                var result1 = server.SaveObjectUserMappings(table, ObjectName, "SmartBox", "SmartBoxService");

                // save group mappings
                table = SmartBoxObjectAdmin.GetDataTable(SmartBoxObjectAdmins, "Group", Delete);
                var result2 = server.SaveObjectRoleMappings(table, ObjectName, "SmartBox", "SmartBoxService");

                // As with the application-level save, both saves always run and the results are
                // combined with &.
                return result1 & result2;
            }
        }

        #endregion

        #region SmartObject Admin

        /// <summary>
        /// Gets the SmartObjects administrators.
        /// </summary>
        /// <returns>
        /// A <see cref="SmartObjectAdmin" /> array.
        /// </returns>
        public SmartObjectAdmin[] GetSmartObjectAdmin()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // generate an empty table
                var table = SmartObjectAdmin.GetDataTable();

                // load the user mappings
                var userMappings = SmartObjectAdmin.GetEnumerable(server.GetApplicationUserMappings(table, "SmartObjects", "SmartObjects"), "User");

                // load the group mappings
                var groupMappings = SmartObjectAdmin.GetEnumerable(server.GetApplicationRoleMappings(table, "SmartObjects", "SmartObjects"), "Group");

                // merge both the user and group mappings
                var smartObjectAdmins = userMappings.Union(groupMappings).ToArray();

                // update display name and save the current configuration
                foreach (var smartObjectAdmin in smartObjectAdmins)
                {
                    smartObjectAdmin.DisplayName = CacheClient.UserRoleManager.GetUserGroupDisplayName(smartObjectAdmin.Name);
                }

                return smartObjectAdmins;
            }
        }

        /// <summary>
        /// Saves the SmartObject administrators.
        /// </summary>
        /// <param name="SmartObjectAdmins">The SmartObject admins.</param>
        /// <param name="Delete">if set to <c>true</c> [delete].</param>
        /// <returns><c>true</c> if both the user and group mappings were saved, <c>false</c> otherwise.</returns>
        public bool SaveSmartObjectAdmin(SmartObjectAdmin[] SmartObjectAdmins, bool Delete = false)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // save user mappings
                var table = SmartObjectAdmin.GetDataTable(SmartObjectAdmins, "User", Delete);
                var result1 = server.SaveApplicationUserMappings(table, "SmartObjects", "SmartObjects");

                // save group mappings
                table = SmartObjectAdmin.GetDataTable(SmartObjectAdmins, "Group", Delete);
                var result2 = server.SaveApplicationRoleMappings(table, string.Empty, "SmartObjects", "SmartObjects");

                return result1 & result2;
            }
        }

        #endregion

        #region UserGroup Find Settings

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public FindUserSettings GetFindUserSettings()
        {
            var server = GetBaseAPIServer<SourceCode.SmartObjects.Services.Management.ServiceManagementServer>();
            using (server.Connection)
            {
                // The user-search settings are read from the service instance configuration XML
                // identified by this constant GUID, not from the security label items.
                return FindUserSettings.Create(XDocument.Parse(server.GetServiceInstance(Constants.URMServiceInstanceGuid)));
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public void SaveFindUserSettings(FindUserSettings FindUserSettings)
        {
            var server = GetBaseAPIServer<SourceCode.SmartObjects.Services.Management.ServiceManagementServer>();
            using (server.Connection)
            {
                // get the current service configuration for K2 Underlying Security
                var xml = XDocument.Parse(server.GetServiceInstance(Constants.URMServiceInstanceGuid));

                // update the RoleInit
                var update = FindUserSettings.SaveTo(xml);

                // if there was a change, update the service instance
                if (update) server.UpdateServiceInstance(Constants.URMServiceInstanceGuid, xml.ToString(SaveOptions.None));
            }
        }
        #endregion

        #region Domain Settings

        /// <summary>
        /// Saves the domain settings.
        /// </summary>
        /// <param name="SecurityLabel">The security label.</param>
        /// <param name="DomainSettings">The domain settings.</param>
        /// <exception cref="ApplicationException">
        /// </exception>
        public void SaveDomainSettings(string SecurityLabel, DomainSettings DomainSettings)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // load the role init with the domains
                var roleInit = server.GetRoleInit(SecurityLabel);

                // validate the current configuration
                if (roleInit == null) throw new ApplicationException((Resources.ErrorFailedToLoadRoleInit) + " " + SecurityLabel);

                // save the domain settings
                roleInit.SaveDomainSettings(DomainSettings);

                // save the security label item
                server.SetSecurityLabelItem(SecurityLabel, "RoleInit", roleInit.ToString(SaveOptions.None));
            }
        }

        /// <summary>
        /// Sets the domain.
        /// </summary>
        /// <param name="OriginalNetBiosName">Original name of the net bios.</param>
        /// <param name="NewDomain">The domain.</param>
        /// <exception cref="ArgumentNullException">
        /// If null is provided, or one of the required string properties is null or whitespace.
        /// </exception>
        public void SetDomain(string OriginalNetBiosName, Domain NewDomain)
        {
            // validate the arguments
            if (NewDomain == null) throw new ArgumentNullException("Domain");
            if (string.IsNullOrWhiteSpace(NewDomain.SecurityLabel)) throw new ArgumentNullException("Security Label");
            if (string.IsNullOrWhiteSpace(NewDomain.NetBiosName)) throw new ArgumentNullException("NetBIOS Name");
            if (string.IsNullOrWhiteSpace(NewDomain.LDAPPath)) throw new ArgumentNullException("LDAP Path");
            // An empty original name means the domain keeps its own NetBIOS name, so the call
            // updates the LDAP path in place instead of renaming.
            if (string.IsNullOrWhiteSpace(OriginalNetBiosName)) OriginalNetBiosName = NewDomain.NetBiosName;

            // retrieve the role init
            var baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // SetDomain changes only RoleInit. AuthInit is left alone, even if the NetBIOS
                // name changes.
                var roleInit = baseAPIServer.GetRoleInit(NewDomain.SecurityLabel);
                roleInit.SetDataSource(OriginalNetBiosName, NewDomain.NetBiosName, NewDomain.LDAPPath);
                baseAPIServer.SetSecurityLabelItem(NewDomain.SecurityLabel, "RoleInit", roleInit.ToString(SaveOptions.None));
            }
        }

        #endregion

        #region Group Provider
        /// <summary>
        /// Updates the existing configured claims group provider
        /// </summary>
        /// <param name="GroupProvider">The group provider</param>
        /// <exception cref="ArgumentNullException">
        /// Group Provider
        /// or
        /// Security Group Provider Site Url
        /// </exception>        
        /// <exception cref="LabelNotFoundException"></exception>
        public void UpdateGroupProvider(SharePointGroupProvider GroupProvider)
        {
            // validate the arguments
            if (GroupProvider == null) throw new ArgumentNullException("GroupProvider");
            if (GroupProvider.SiteUrl == null) throw new ArgumentNullException("GroupProvider.SiteUrl");

            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var existingProviderNames = server.GetLabelGroupProviders(GroupProvider.SecurityLabel);
                // This mirrors AddGroupProvider: an update needs an existing name under the same
                // case-insensitive match, or it throws.
                if (!existingProviderNames.Any(p => p.Equals(GroupProvider.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new LabelNotFoundException("SecurityManagementAPI", Resources.ErrorSecurityGroupProviderNotFound, GroupProvider.Name);

                var providerInit = GroupProviderInit.Parse(server.GetGroupProviderInit(GroupProvider.SecurityLabel, GroupProvider.Name));
                // When SetProviderUri returns false, no update is sent and the method returns
                // normally.
                if (providerInit.SetProviderUri(GroupProvider.SiteUrl, GroupProvider.SecurityLabel))
                    server.UpdateLabelSecurityProvider(GroupProvider.SecurityLabel, GroupProvider.Name, providerInit.ToString());
            }
        }

        /// <summary>
        /// Validates the Group provider configuration
        /// </summary>
        /// <param name="GroupProvider">The group provider</param>
        /// <returns><see cref="GroupProviderValidation"/> which indicates the validity of the configuration</returns>
        /// <exception cref="ArgumentNullException">
        /// Group Provider
        /// </exception>
        public GroupProviderValidation ValidateGroupProvider(SharePointGroupProvider GroupProvider)
        {
            // validate the arguments
            if (GroupProvider == null) throw new ArgumentNullException("GroupProvider");

            var validation = new GroupProviderValidation();

            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The name check here uses the same case-insensitive match as add and update. It
                // reports only whether the name exists and does not check the site URL.
                if (server.GetLabelGroupProviders(GroupProvider.SecurityLabel).Any(p => p.Equals(GroupProvider.Name, StringComparison.OrdinalIgnoreCase)))
                    validation.GroupProviderStatus = GroupProviderStatus.SecurityGroupProviderAlreadyExists;
                else
                    validation.GroupProviderStatus = GroupProviderStatus.SecurityGroupProviderNotFound;
            }

            return validation;
        }

        #endregion Group Provider
    }
}
