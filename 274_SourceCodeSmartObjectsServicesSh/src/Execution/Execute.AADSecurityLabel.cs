/*
 * Makes sure the Azure AD security label named by AadProviderName exists with the expected
 * RoleInit and AuthInit XML, built from the resource ID, audiences and app settings. An existing
 * label is compared with those values and rewritten in place when a check calls for it; the label
 * is added when it is missing or when no check accepted it. After every write the label's role and
 * authentication providers are reloaded. AADLabelUpgradeCheck decides whether an existing label
 * belongs to an Azure AD or Microsoft Online OAuth resource by looking up the resource ID held in
 * its RoleInit.
 */
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.OAuth;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using System;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    /// <summary>
    /// Ms Azure Security Label
    /// </summary>
    public partial class Execute
    {
        /// <summary>
        /// Manage AAD Security Label
        /// </summary>
        /// <param name="resourceId">Resource Id</param>
        /// <param name="resourceAudience">Resource Audience</param>
        /// <param name="authInitResourceAudience">Auth Resource Audience</param>
        /// <returns>AAD</returns>
        private string ManageAADSecurityLabel(string resourceId, string resourceAudience, string authInitResourceAudience)
        {
            SecurityManagementAPI securityManagementAPI = new SecurityManagementAPI();
            object associatedRoleInit = null;
            string associatedAuthInit = null;
            object securityLabelId = null;
            bool associateCorrectAADAndOAuthLabels = false;
            string securityLabelName = AadProviderName;
            string securityLabelIconId = "6d571027-71aa-48ad-a43e-1e7ead123a5f";
            // This string is compared with the stored AuthInit as text, ignoring case, so any
            // change to this template makes existing labels fail the match.
            string authInit = string.Format("<AuthInit><OAuthResourceID>{0}</OAuthResourceID><OAuthResourceAudience>{1}</OAuthResourceAudience><ClientID>{2}</ClientID></AuthInit>", resourceId, authInitResourceAudience, GetAppSetting("MSOnlineNativeClientId", false));
            string securityLabelTypeId = "6d571027-71aa-48ad-a43e-1e7ead123a5f";
            // A null graph base URL setting becomes an empty string before being written into the
            // RoleInit XML.
            string roleInit = EnvironmentConfig.BuildAADRoleInit(resourceId, resourceAudience)
                .WithGraphClientBaseUrl(GetAppSetting("AADGraphClientBaseUrl", true) ?? string.Empty)
                .ToXml();

            using (securityManagementAPI.CreateConnection())
            {
                // The connection is opened against the host server and impersonates the caller
                // when pass-through applies, before any label is read.
                securityManagementAPI.Connection.Open(_hostServerConnectionString);
                securityManagementAPI.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                securityLabelId = securityManagementAPI.GetSecurityLabelItem(securityLabelName, "SecurityLabelID"); // Check if SecurityLabel exists
                if (securityLabelId != null)
                {
                    associatedRoleInit = securityManagementAPI.GetSecurityLabelItem(securityLabelName, "RoleInit");
                    associatedAuthInit = securityManagementAPI.GetSecurityLabelItem(securityLabelName, "AuthInit")?.ToString();

                    // Only a case-insensitive match of both XML strings counts as correct without
                    // any write.
                    if (associatedRoleInit.ToString().Equals(roleInit, StringComparison.InvariantCultureIgnoreCase) && associatedAuthInit.Equals(authInit, StringComparison.InvariantCultureIgnoreCase))
                    {
                        associateCorrectAADAndOAuthLabels = true;
                    }

                    // Ensure that the AAD security label existing is up to date with 4.5.1 configurations
                    if (AADLabelUpgradeCheck(securityManagementAPI, associatedRoleInit, securityLabelName))
                    {
                        // Runs whenever the check returns true, including for a label whose values
                        // already matched, so RoleInit is rewritten and both providers reloaded.
                        securityManagementAPI.SetSecurityLabelItem(securityLabelName, "RoleInit", roleInit);
                        securityManagementAPI.ReloadRoleProvider(securityLabelName);
                        securityManagementAPI.ReloadAuthenticationProvider(securityLabelName);
                        associateCorrectAADAndOAuthLabels = true;
                    }

                    // The stored AuthInit is parsed so its OAuthResourceAudience element can be
                    // compared below.
                    var parsedAssociatedAuthInit = XElement.Parse(associatedAuthInit.ToString());

                    // Ensures that the AuthInit value is set during 4.2 installation
                    if (!associatedAuthInit.Equals(authInit, StringComparison.InvariantCultureIgnoreCase) && string.Equals((string)parsedAssociatedAuthInit.Element("OAuthResourceAudience"), "https://graph.windows.net", StringComparison.InvariantCultureIgnoreCase))
                    {
                        securityManagementAPI.SetSecurityLabelItem(securityLabelName, "AuthInit", authInit);
                        securityManagementAPI.ReloadRoleProvider(securityLabelName);
                        securityManagementAPI.ReloadAuthenticationProvider(securityLabelName);
                        associateCorrectAADAndOAuthLabels = true;
                    }

                    // Ensures that the AuthInit value is set during 4.3 installation
                    if (associatedAuthInit.Equals("<AuthInit />", StringComparison.InvariantCultureIgnoreCase))
                    {
                        securityManagementAPI.SetSecurityLabelItem(securityLabelName, "AuthInit", authInit);
                        securityManagementAPI.ReloadRoleProvider(securityLabelName);
                        securityManagementAPI.ReloadAuthenticationProvider(securityLabelName);
                        associateCorrectAADAndOAuthLabels = true;
                    }
                }

                // False here means the label does not exist, or it exists but neither matched nor
                // met any rewrite condition; either way AddSecurityLabel is called with the full
                // set of values.
                if (!associateCorrectAADAndOAuthLabels)
                {
                    // Create and associate the AAD and OAuth security labels
                    securityManagementAPI.AddSecurityLabel(securityLabelName, securityLabelIconId, authInit, securityLabelTypeId, roleInit);
                    securityManagementAPI.ReloadRoleProvider(securityLabelName);
                    securityManagementAPI.ReloadAuthenticationProvider(securityLabelName);
                }
            }
            // The label name is returned whichever path was taken.
            return securityLabelName;
        }

        /// <summary>
        /// Perform checks if label is an AAD label
        /// </summary>
        /// <param name="securityManagement">Security Management</param>
        /// <param name="existingLabelRoleInit">Existing Label Role Init</param>
        /// <param name="securityLabelName">Security Label</param>
        /// <returns>Ture if Label is an AAD Label</returns>
        private bool AADLabelUpgradeCheck(SecurityManagementAPI securityManagement, object existingLabelRoleInit, string securityLabelName)
        {
            existingLabelRoleInit = securityManagement.GetSecurityLabelItem(securityLabelName, "RoleInit");
            var test = XElement.Parse(existingLabelRoleInit.ToString());
            if (test.Element("OAuthResourceID") != null)
            {
                Guid resourceId = Guid.Empty;
                if (Guid.TryParse(test.Element("OAuthResourceID").Value, out resourceId))
                {
                    OAuthManagement oAuthManagement = new OAuthManagement();
                    oAuthManagement.CreateConnection();
                    oAuthManagement.Connection.Open(_hostServerConnectionString);

                    // The connection opened above is disposed when this block ends, including on
                    // the early returns.
                    using (oAuthManagement.Connection)
                    {
                        OAuthResource oAuthResource = oAuthManagement.GetOAuthResource(resourceId);
                        if (oAuthResource != null)
                        {
                            if (oAuthResource.ResourceType.Equals(GetAppSetting("AADResourceType", false), StringComparison.InvariantCultureIgnoreCase)) { return true; }
                            if (oAuthResource.ResourceType.Equals(GetAppSetting("MSOnlineResourceType", false), StringComparison.InvariantCultureIgnoreCase)) { return true; }
                            if (oAuthResource.ResourceType.Equals(GetAppSetting("MSOnlineAppOnlyResourceType", false), StringComparison.InvariantCultureIgnoreCase)) { return true; }
                        }
                    }
                }
            }
            return false;
        }
    }
}
