/*
 * Each method reads its inputs from the first service object's properties, calls K2 host server
 * management APIs or management SmartObjects, and returns a DataTable holding one result row, or
 * two rows in GetSmartFormsEnvironmentFields. All of them share the instance fields
 * _hostServerConnectionString and _serverMarshalling: connections are opened with that connection
 * string and, where ImpersonateIfPassThrough is called, made to act for the current session
 * cookie. ManageSmartFormsEnvironmentFields writes the two SmartForms field names as general
 * settings, and GetSmartFormsEnvironmentFields reads those same setting names back. Two methods
 * temporarily revert to the process identity and swap Thread.CurrentPrincipal, restoring the saved
 * principal in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Xml.Linq;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Logging;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Caching;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.Security.Claims;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.WebDesigner.Management;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// The steps run in a fixed order: read inputs, resolve the site realm, build the result
        /// schema, open an impersonated claims connection, then set up the security label, group
        /// provider, AAD provider, issuer, claim type mapping, claim type maps and issuer realms,
        /// and finally refresh the service identity. Later steps consume earlier results (label
        /// name, issuer, mapping), so the order cannot be rearranged. The finally block disposes
        /// the connection whether the steps succeed or throw.
        /// </summary>
        internal DataTable ManageAADConfiguration(ServiceInstance Service)
        {
            #region Param Defaults
            ClaimsManagement cm = new ClaimsManagement();

            string SiteUrl = string.Empty;
            string SecuritylabelName = string.Empty;
            Issuer issuer = null;
            ClaimTypeMapping newCTM = null;
            string associatedRealms = string.Empty;
            string resourceGUID = string.Empty;


            #region SP Realm Info
            string realm = string.Empty;
            #endregion

            XElement LabelResource = null;
            DataTable localResult = new DataTable("resultTable");
            DataRow result = null;
            #endregion Param Defaults

            try
            {
                #region Input Params
                SiteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
                // The value is read but not kept; ToString still throws NullReferenceException if
                // the property has no value, which fails the call before any server work starts.
                Service.ServiceObjects[0].Properties["SFSiteUrl"].Value.ToString();
                // resourceGUID
                resourceGUID = Service.ServiceObjects[0].Properties["k2_Int_Resource_Guid"].Value.ToString();
                #endregion

                #region SP Retrieve Site Info
                // The realm GUID of the SharePoint site drives the provider configuration, issuer,
                // claim type mapping and maps below.
                realm = SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GetSPSiteInfo(SiteUrl).RealmGuid;
                #endregion

                // Wrapping with the XElement copy constructor still yields an init element
                // containing one label element whose name attribute is "SP"; it is handed to
                // ManageGroupProvider.
                LabelResource = new XElement(new XElement((XName)"init", new XElement((XName)"label", new XAttribute((XName)"name", (object)"SP"))));

                #region Output Params
                // The invariant culture keeps formatting of the returned columns independent of
                // the server's locale.
                localResult.Locale = CultureInfo.InvariantCulture;
                localResult.Columns.Add("K2_Int_SecurityLabelName", typeof(string));
                localResult.Columns.Add("K2_Int_IssuerName", typeof(string));
                localResult.Columns.Add("K2_Int_IssuerDesc", typeof(string));
                localResult.Columns.Add("K2_Int_IssuerIssuer", typeof(string));
                localResult.Columns.Add("K2_Int_IssuerThumbprint", typeof(string));
                localResult.Columns.Add("K2_Int_IssuerUri", typeof(string));
                localResult.Columns.Add("K2_Int_IssuerUseForLogin", typeof(bool));
                localResult.Columns.Add("K2_Int_AssociatedRealms", typeof(string));

                // The row is only added to the table after every step succeeds; on an exception
                // nothing is returned and the exception propagates.
                result = localResult.NewRow();
                #endregion

                #region Process
                // The connection must be open and impersonating before it is passed to the issuer,
                // mapping, map and realm helpers, which all work through this cm instance.
                cm.CreateConnection();
                cm.Connection.Open(_hostServerConnectionString);
                cm.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                #region Managing SecurityLabel
                // The security label name returned here is reused for the group provider and the
                // claim type mapping.
                SecuritylabelName = ManageAADSecurityLabel(resourceGUID, GetAppSetting("AADResource",false),GetAppSetting("K2Resource",false));

                // The "*" argument and the SharePoint provider type name are passed as given,
                // together with the init XML built above.
                ManageGroupProvider(SecuritylabelName, "*", "SourceCode.Security.Providers.SharePoint.SharePointProvider", LabelResource);
                #endregion


                #region Managing aad Issuer

                // The AAD provider is configured for the realm before the issuer is managed; the
                // issuer returned is required by every later step.
                ConfigureAadProvider(realm);
                issuer = ManageAADIssuer(cm, realm);
                #endregion

                #region Managing AADClaimTypeMapping
                // The mapping ties the issuer to the security label; its result is the input to
                // the claim type maps.
                newCTM = ManageAADClaimTypeMapping(issuer, SecuritylabelName, cm, realm);
                #endregion

                #region Managing AADCliamTypeMaps
                ManageAADClaimTypeMaps(newCTM, SiteUrl, cm, realm);
                #endregion

                #region IssuerRealms
                // issuer.ID is dereferenced here and in the result row, so a null issuer ends the
                // method with a NullReferenceException.
                associatedRealms = ManageAADIssuerRealms(issuer.ID, cm);
                #endregion

                #region Refresh Service Identity
                // The identity refresh runs last, after all claim configuration changes have been
                // made.
                RefreshUserIdentity(Service);
                #endregion

                #endregion Process

                result["K2_Int_SecurityLabelName"] = SecuritylabelName;
                result["K2_Int_IssuerName"] = issuer.Name;
                result["K2_Int_IssuerDesc"] = issuer.Description;
                result["K2_Int_IssuerIssuer"] = issuer.IssuerName;
                result["K2_Int_IssuerThumbprint"] = issuer.Thumbprint;
                result["K2_Int_IssuerUri"] = issuer.Uri;
                result["K2_Int_IssuerUseForLogin"] = issuer.UseForLogin;
                result["K2_Int_AssociatedRealms"] = associatedRealms;
                localResult.Rows.Add(result);
                return localResult;
            }
            finally
            {
                #region Cleaning
                // The connection is disposed only if CreateConnection produced one; clearing the
                // locals afterwards does not affect a table already returned.
                if (cm.Connection != null)
                {
                    cm.Connection.Dispose();
                }
                cm = null;
                issuer = null;
                newCTM = null;
                LabelResource = null;
                result = null;
                #endregion
            }
        }

        /// <summary>
        /// The inputs come from the K2RoleName, K2Label and usernameProp properties; a property
        /// with no value throws before the overload runs.
        /// </summary>
        internal void AddUserToK2Role(ServiceInstance Service)
        {

            string roleName = Service.ServiceObjects[0].Properties["K2RoleName"].Value.ToString();
            string label = Service.ServiceObjects[0].Properties["K2Label"].Value.ToString();
            string userName = Service.ServiceObjects[0].Properties["usernameProp"].Value.ToString();
            AddUserToK2Role(Service, roleName, label, userName);
        }

        /// <summary>
        /// The account is first expressed as label plus user name. If the label's role provider is
        /// the Azure Active Directory provider, the name has no "@", SiteUrl, AppType and
        /// IsOnlineSite are all set, AppType is "appit" (any case), the site is not online, and the
        /// name has a provider part, then the name is swapped for a UPN from the user profile
        /// service. The user is then added to the role only if not already present.
        /// </summary>
        internal void AddUserToK2Role(ServiceInstance Service, string roleName, string label, string userName)
        {

            SourceCode.Hosting.Server.Interfaces.FQName accountFqn = new SourceCode.Hosting.Server.Interfaces.FQName(label, userName);

            // Load the role
            UserRoleManager roleManager = new UserRoleManager();
            roleManager.CreateConnection();
            // The connection opened here is disposed by the using block further down, which covers
            // the role lookup and update.
            roleManager.Connection.Open(_hostServerConnectionString);

            // The provider is identified by comparing the full type name of the label's role
            // provider context.
            var SecurityLabel = _serverMarshalling.GetSecurityManagerContext().GetRoleProviderContext(label);
            // Check if the provider on the security label is the Azure Active Directory security provider
            if (SecurityLabel.GetType().FullName.Equals("SourceCode.Security.Providers.AzureActiveDirectory.SecurityProvider") && !userName.Contains("@"))
            {
                var siteUrl = Service.ServiceObjects[0].Properties["SiteUrl"].Value == null ? String.Empty : Service.ServiceObjects[0].Properties["SiteUrl"].Value.ToString();
                var appType = Service.ServiceObjects[0].Properties["AppType"].Value == null ? String.Empty : Service.ServiceObjects[0].Properties["AppType"].Value.ToString();
                var isOnlineSiteStr = Service.ServiceObjects[0].Properties["IsOnlineSite"].Value == null ? String.Empty : Service.ServiceObjects[0].Properties["IsOnlineSite"].Value.ToString();
                if (!String.IsNullOrEmpty(siteUrl) && !String.IsNullOrEmpty(appType) && !String.IsNullOrEmpty(isOnlineSiteStr))
                {

                    bool isOnlineSite = false;
                    // An unparseable value leaves isOnlineSite false, so for example "yes" is
                    // handled as on-premises, while "True" or "true" parses as online.
                    bool.TryParse(isOnlineSiteStr, out isOnlineSite);
                    // UPN translation is required when configured for AppIt with Modern Authentication
                    if (String.Equals(appType, "appit", StringComparison.OrdinalIgnoreCase) && !isOnlineSite && accountFqn.HasProviderName)
                    {

                        if (String.IsNullOrEmpty(siteUrl))
                        {
                            throw new ArgumentNullException("SiteUrl");
                        }
                        var originalAccount = accountFqn.FullName; // Used for logging
                        // Only the user part changes; the translated account is paired with the
                        // same label again.
                        var translatedAccount = GetUPNFromUserProfileService(siteUrl, accountFqn.FullName);
                        accountFqn = new SourceCode.Hosting.Server.Interfaces.FQName(label, translatedAccount);
                        _logger.LogDebugMessage("Execute.AddUserToK2Role", string.Format(CultureInfo.InvariantCulture, "Translated account '{0}' to '{1}'", originalAccount, accountFqn.FQN));

                    }
                }
            }

            using (roleManager.Connection)
            {
                // A role that cannot be found stops the method with an exception naming both the
                // role and the account.
                Role role = roleManager.GetRole(roleName);

                if (role == null)
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_RoleDoesNotExist, roleName, accountFqn.FQN));
                }

                if (!role.RoleItems.OfType<UserItem>().Any(identity => identity.Name.Equals(accountFqn.FQN, StringComparison.OrdinalIgnoreCase)))
                {
                    // We need to check is the role contains the role item to prevent any duplicates
                    role.RoleItems.Add(new UserItem(accountFqn.FQN));
                    // The role is saved only when an item was actually added.
                    roleManager.UpdateRole(role);
                }
            }
        }

        /// <summary>
        /// Status in the result row reports one of three outcomes: "FormExist" with the report form
        /// URL, "GenerateReport" with the id of the stored list setting, or "GenerateAll". Unset
        /// columns stay DBNull.
        /// </summary>
        internal DataTable GetListReportFormUrl(ServiceInstance Service)
        {
            #region Param defaults
            SiteUrlManager manager = null;
            var formManager = new FormsManager();
            string listId = string.Empty;
            string listSmartObjectSystemName = string.Empty;

            DataTable settingDataTable = new DataTable("settingDataTable");
            #endregion

            #region Input Params
            // InstanceSiteUrl is used below to build the runtime URL, OriginalSiteUrl to look up
            // integration settings.
            manager = new SiteUrlManager(Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString());
            listId = Service.ServiceObjects[0].Properties["ListId"].Value.ToString();                               
            listSmartObjectSystemName = Service.ServiceObjects[0].Properties["ListSmartObjectSystemName"].Value.ToString();            
            #endregion

            #region Object Model
            DataTable localResult = new DataTable("resultTable");
            localResult.Locale = CultureInfo.InvariantCulture;
            localResult.Columns.Add("Status", typeof(string));
            localResult.Columns.Add("K2_Int_WFReportFormUrl", typeof(string));
            localResult.Columns.Add("K2_Int_SPListSettingGuid", typeof(Guid));

            DataRow result = localResult.NewRow();
            #endregion

            #region Logic

            // CheckFormExists on formManager depends on this opened, impersonated connection,
            // which is disposed when the using block ends, including on return.
            using (BaseAPIConnection baseAPIConnection = formManager.CreateConnection())
            {
                baseAPIConnection.Open(_hostServerConnectionString);
                baseAPIConnection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

            // The report form's system name is derived from the list SmartObject system name, so
            // an existing form is found by name alone.
            string reportFormName = GenerateSFObjectSystemName(ViewFormType.Report, listSmartObjectSystemName, string.Empty, SmartFormObjectType.Form);
            bool isListReportFormExist = formManager.CheckFormExists(reportFormName);
            if (isListReportFormExist)
            {
                result["Status"] = "FormExist";
                    // The URL is the runtime base for the site followed by "/Form/" and the
                    // vanity-encoded form name; for a runtime base R and form name N it is R/Form/
                    // followed by the encoded N.
                    result["K2_Int_WFReportFormUrl"] = string.Concat(GetSmartFormsRuntimeUrl(manager.InstanceSiteUrl), @"/Form/" + SourceCode.Forms.Utilities.UrlHelper.VanityEncode(reportFormName));
                    
            }
            else{
                // Only the site URL and list id are supplied as filters; new Guid throws
                // FormatException if ListId is not a valid GUID.
                settingDataTable = GetSharePointIntegrationSettingWithoutId(manager.OriginalSiteUrl, new Guid(listId), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
                if (settingDataTable.Rows.Count > 0)
                {
                    // Only the first setting row is checked. A DataRow column holding DBNull is
                    // not null, and Convert.ToString(DBNull.Value) returns an empty string, so a
                    // DBNull or empty SmartObjectName gives "GenerateAll".
                    if (settingDataTable.Rows[0]["SmartObjectName"] != null && String.IsNullOrEmpty(Convert.ToString(settingDataTable.Rows[0]["SmartObjectName"])))
                    {
                        result["Status"] = "GenerateAll";                        
                    }
                    else
                    {
                        result["Status"] = "GenerateReport";                        
                            // A setting row with a SmartObject name means only the report needs
                            // generating; its Id is copied into the Guid column.
                            result["K2_Int_SPListSettingGuid"] = settingDataTable.Rows[0]["Id"];
                    }
                }
                else
                {
                    // With no stored setting for the list, everything must be generated and the
                    // setting GUID column stays DBNull.
                    result["Status"] = "GenerateAll";                    
                }
            }
            localResult.Rows.Add(result);
            return localResult;
        }
            #endregion Logic
        }

        /// <summary>
        /// The list is read through the site's list management SmartObject, and its title,
        /// server-relative URL and entity type name rebuild the list SmartObject system name, whose
        /// GUID is looked up. The link scope is then checked at list level first and site
        /// collection level second, defaulting to "None".
        /// </summary>
        internal DataTable CheckSmOLinkedForWFDesigner(ServiceInstance Service)
        {
            #region Param Defaults
            SiteUrlManager manager = null;
            SmartPropertyCollection spc = null;
            WebDesignerManagementServer manageK2ConfigOps = new WebDesignerManagementServer();
            string K2Guid = string.Empty;

            DataTable localResult = new DataTable("resultTable");
            DataRow result = null;
            #endregion

            #region Input Params
            manager = new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());
            // Braces are stripped, so "{id}" becomes "id", matching the "siteUrl|listId" key used
            // in the list-level link check.
            string listId = Service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString().Replace("{", "").Replace("}", "");
            #endregion

            #region Process
            spc = ExecuteSmartObjectReadMethod(SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateManagmentSmartObjectSystemName(manager.InstanceSiteUrl, ManagmentSmartObjectType.List), "GetListById", new Dictionary<string, string>
            {
                {"K2_Int_SubSiteRelativeUrl", manager.SubSiteRelativeUrl}, {"Id", listId }
            }, false);
            // When the resulting string is empty, the link checks below are skipped and the scope
            // stays "None".
            K2Guid = SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GetSmartObjectGuid(SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateSmartObjectSystemName(manager.InstanceSiteUrl, SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateServiceObjectSystemName(manager.InstanceSiteUrl, spc["Title"].Value, spc["ServerRelativeUrl"].Value, spc["EntityTypeName"].Value)), _hostServerConnectionString).ToString();
            localResult.Locale = CultureInfo.InvariantCulture;
            localResult.Columns.Add("k2_Int_LinkSmOScope", typeof(string));

            result = localResult.NewRow();
            result["k2_Int_LinkSmOScope"] = "None";
            if (!string.IsNullOrEmpty(K2Guid))
            {
                manageK2ConfigOps.CreateConnection();
                manageK2ConfigOps.Connection.Open(_hostServerConnectionString);
                manageK2ConfigOps.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                // The using block disposes the connection opened just above after both link
                // checks.
                using (manageK2ConfigOps.Connection)
                {
                    // The list-level link takes precedence: if a SmartObject is linked at both
                    // scopes, the list/library label is returned.
                    if (manageK2ConfigOps.IsSmartObjectLinked(K2Guid, manager.OriginalSiteUrl + "|" + listId).Equals("1"))
                    {
                        result["k2_Int_LinkSmOScope"] = Properties.Resources.label_linkSmOScopeForListLib;
                    }
                    else if (manageK2ConfigOps.IsSmartObjectLinked(K2Guid, manager.OriginalSiteUrl).Equals("1"))
                    {
                        // This branch runs only when there is no list-level link and the site
                        // collection link check returns "1".
                        result["k2_Int_LinkSmOScope"] = Properties.Resources.label_linkSmOScopeForSiteColl;
                    }
                }
            }
            localResult.Rows.Add(result);
            #region Object Model
            return localResult;
            #endregion
            #endregion
        }

        /// <summary>
        /// The settings are loaded under the process identity, first from the K2 app site and, if
        /// either SmartForms field name is empty, again from the app settings site. Both names are
        /// returned in one row and written as UPDATE general settings for the site. The finally
        /// block disposes the settings and puts back the saved thread principal.
        /// </summary>
        internal DataTable ManageSmartFormsEnvironmentFields(ServiceInstance Service)
        {
            #region Param Defaults
            K24SPAppSettings settings = null;
            // Save the current thread principal
            IPrincipal originalUser = Thread.CurrentPrincipal;

            string k2AppSiteUrl = String.Empty;
            bool readFromK2AppSite = true;

            DataTable localResult = new DataTable("resultTable");
            DataRow result = null;
            #endregion

            try
            {

                // Passing IntPtr.Zero reverts the thread to the process identity until the context
                // is disposed at the end of this block; the thread principal itself is restored
                // only in finally.
                using (WindowsImpersonationContext context = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // Set the thread principal to the service account identity to prevent the AD principal from retrieving the AD user.
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    #region Input Params
                    string siteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
                    k2AppSiteUrl = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();
                    
                    // The first load reads from the K2 app site; the fallback below passes the
                    // inverted flag and the app settings site URL instead.
                    settings = new K24SPAppSettings(k2AppSiteUrl, this, siteUrl, K2SPVersion, readFromK2AppSite, false);
                    // Fall back to the app settings site when the fields are not available
                    if (string.IsNullOrEmpty(settings.EnvLibSmartFormsRuntimeFieldName) || string.IsNullOrEmpty(settings.EnvLibSmartFormsDesignerFieldName))
                    {
                        settings = new K24SPAppSettings(k2AppSiteUrl, this, Service.ServiceObjects[0].Properties["k2_Int_K2_App_Settings_Site_URL"].Value.ToString(), K2SPVersion, !readFromK2AppSite, false);
                    }
                    #endregion
                }
                #region Object Model
                localResult.Locale = CultureInfo.InvariantCulture;
                localResult.Columns.Add(K24SPAppSettings.SmartFormsEnvLibRuntimeFieldNameColumnName, typeof(string));
                localResult.Columns.Add(K24SPAppSettings.SmartFormsEnvLibDesignerFieldNameColumnName, typeof(string));

                result = localResult.NewRow();
                #endregion

                #region Process
                // The values are copied as loaded, so names that are empty after the fallback are
                // written and returned empty.
                result[K24SPAppSettings.SmartFormsEnvLibRuntimeFieldNameColumnName] = settings.EnvLibSmartFormsRuntimeFieldName;
                result[K24SPAppSettings.SmartFormsEnvLibDesignerFieldNameColumnName] = settings.EnvLibSmartFormsDesignerFieldName;

                // Both settings are stored against the instance URL of the settings' own site
                // manager, the same setting names GetSmartFormsEnvironmentFields reads.
                ManageGeneralSettings(settings.SiteUrlManager.InstanceSiteUrl, String.Empty, "SmartFormsRuntimeFieldName", result[K24SPAppSettings.SmartFormsEnvLibRuntimeFieldNameColumnName].ToString(), SettingSyncType.UPDATE, true);                
                ManageGeneralSettings(settings.SiteUrlManager.InstanceSiteUrl, String.Empty, "SmartFormsDesignerFieldName", result[K24SPAppSettings.SmartFormsEnvLibDesignerFieldNameColumnName].ToString(), SettingSyncType.UPDATE, true);                

                #endregion Process

                localResult.Rows.Add(result);
                return localResult;
            }
            finally
            {
                if (settings != null)
                {
                    settings.Dispose();
                }

                if (originalUser != null)
                {
                    // Revert the thread principal that was replaced during impersonation
                    Thread.CurrentPrincipal = originalUser;
                    originalUser = null;
                }
                // Clearing this local does not affect the table already handed back to the caller.
                localResult = null;
                result = null;
            }
        }
        
        /// <summary>
        /// Reads the two field-name general settings stored by ManageSmartFormsEnvironmentFields,
        /// resolves each to its URL, and returns two rows: the runtime field first, then the
        /// designer field.
        /// </summary>
        internal DataTable GetSmartFormsEnvironmentFields(ServiceInstance Service)
        {
            try
            {
                string SPURL = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
                var manager = new SiteUrlManager(SPURL);

                #region Object Model
                DataTable localResult = new DataTable("resulTable");
                localResult.Columns.Add("FieldType", typeof(string));
                localResult.Columns.Add("FieldName", typeof(string));
                localResult.Columns.Add("FieldValue", typeof(string));
                #endregion

                #region Process Smart forms environment fields      
                // Reading a general setting can raise IndexOutOfRangeException, which the catch
                // below turns into an exception with a resource message about the forms
                // environment settings.
                var smartFormsRuntimeFieldName = GetGeneralSetting(manager.InstanceSiteUrl, String.Empty, "SmartFormsRuntimeFieldName").Value;
                var smartFormsDesignerFieldName = GetGeneralSetting(manager.InstanceSiteUrl, String.Empty, "SmartFormsDesignerFieldName").Value;

                string runtimeUrl = ResolveSmartFormsRuntimeUrl(smartFormsRuntimeFieldName);
                string designerUrl = ResolveSmartFormsDesignerUrl(smartFormsDesignerFieldName);
                #endregion
                // The same row variable is reused; each row is added to the table before the
                // variable takes the next new row.
                DataRow result = localResult.NewRow();
                result["FieldType"] = "SmartFormsRuntimeField";
                result["FieldName"] = smartFormsRuntimeFieldName;
                result["FieldValue"] = runtimeUrl;
                localResult.Rows.Add(result);
                result = localResult.NewRow();
                result["FieldType"] = "SmartFormsDesignerField";
                result["FieldName"] = smartFormsDesignerFieldName;
                result["FieldValue"] = designerUrl;
                localResult.Rows.Add(result);

                return localResult;
            }
            catch (IndexOutOfRangeException)
            {
                // Append additional information when the index out of range exception occurs when reading the general setting from the Dynamic SmO
                throw new Exception(Properties.Resources.error_FormsEnvironmentNameGeneralSettings);
            }
        }
        
        /// <summary>
        /// A missing K2 app site URL is treated as an empty string. Under the process identity, the
        /// application management SmartObject's ManageK2ApplicationForms method runs with the
        /// subsite URL and app site URL, and two of its returned properties are copied into the
        /// single result row.
        /// </summary>
        internal DataTable ManageK2ApplicationForms(ServiceInstance Service)
        {
            #region Param defaults
            SiteUrlManager manager = null;
            SmartPropertyCollection spc = null;
            string k2AppSiteUrl = string.Empty;
            // Save the current thread principal
            IPrincipal originalUser = Thread.CurrentPrincipal;

            #endregion

            try
            {
                #region Input Params

                manager = new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());
                k2AppSiteUrl = (Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value == null) ? string.Empty : Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();

                #endregion

                #region Object Model
                DataTable localResult = new DataTable("resultTable");
                localResult.Locale = CultureInfo.InvariantCulture;
                localResult.Columns.Add(K24SPAppSettings.ApplicationFullControlColumnName, typeof(string));
                localResult.Columns.Add(K24SPAppSettings.FormsBaseURLColumnName, typeof(string));

                DataRow result = localResult.NewRow();
                #endregion

                #region Logic
                // The impersonation context restores the caller's Windows identity at the end of
                // this block; the thread principal is restored in finally.
                using (WindowsImpersonationContext context = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // Set the thread principal to the service account identity to prevent the AD principal from retrieving the AD user.
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    spc = ExecuteSmartObjectReadMethod(SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateManagmentSmartObjectSystemName(manager.InstanceSiteUrl, ManagmentSmartObjectType.Application), "ManageK2ApplicationForms", new Dictionary<string, string>(){
                {"K2_Int_SubSiteRelativeUrl", manager.SubSiteRelativeUrl}, {"K2AppSiteURL", k2AppSiteUrl}}, true);

                    result[K24SPAppSettings.ApplicationFullControlColumnName] = spc[K24SPAppSettings.ApplicationFullControlColumnName].Value;
                    result[K24SPAppSettings.FormsBaseURLColumnName] = spc[K24SPAppSettings.FormsBaseURLColumnName].Value;
                }
                // The row is added after the impersonation block ends; its values were already
                // copied from the SmartObject result inside it.
                localResult.Rows.Add(result);
                return localResult;

                #endregion Logic
            }
            finally
            {
                // The principal saved before impersonation is put back whether the SmartObject
                // call succeeded or threw.
                if (originalUser != null)
                {
                    // Revert the thread principal that was replaced during impersonation
                    Thread.CurrentPrincipal = originalUser;
                    originalUser = null;
                }
            }
        }
    }
}
