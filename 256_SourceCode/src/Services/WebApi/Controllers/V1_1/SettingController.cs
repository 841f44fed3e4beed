/*
 * Serves a read-only list of workspace settings as name/value pairs for a Web API GET request. Get
 * reads each value from the injected WorkspaceManagement and wraps it with ConstructSetting,
 * always in the same seven-entry order.
 */
using SourceCode.Client;
using SourceCode.Services.WebApi.Attributes;
using SourceCode.Services.WebApi.Models;
using SourceCode.Workspace.Management;
using System;
using System.Net.Http;
using System.Web.Http;

namespace SourceCode.Services.WebApi.Controllers.V1_1
{
    /// <summary>
    /// An attribute on the class applies this filter to every action of the controller, Get
    /// included.
    /// </summary>
    [K2WebApiAuthenticationFilter]
    public class SettingController : ApiController
    {
        private WorkspaceManagement workspaceManagement;

        /// <summary>
        /// Every read in Get goes through this injected instance.
        /// </summary>
        public SettingController(WorkspaceManagement workspaceManagement)
        {
            this.workspaceManagement = workspaceManagement;
        }

        /// <summary>
        /// Some names come from SettingType member names via ToString and others are literals, so
        /// renaming an enum member changes only the ToString-based names that clients see.
        /// </summary>
        public SettingCollection Get()
        {
            SettingCollection settingCollection = new SettingCollection();

            string settingValue = workspaceManagement.GetSetting(SettingType.HostServerConnectionString);
            settingCollection.Add(ConstructSetting(SettingType.HostServerConnectionString.ToString(), settingValue));

            string applicationTimeout = workspaceManagement.GetSetting(SettingType.ApplicationTimeout);
            settingCollection.Add(ConstructSetting("ApplicationTimeout", applicationTimeout));

            Guid environmentId = workspaceManagement.GetEnvironmentId();
            string environmentIdStr = string.Empty;
            // An unset id (Guid.Empty) is sent as an empty value rather than the all-zero guid
            // text; any other id uses the default hyphenated 36-character form.
            if (environmentId != Guid.Empty)
            {
                environmentIdStr = environmentId.ToString();
            }
            settingCollection.Add(ConstructSetting("EnvironmentId", environmentIdStr));

            string dataServiceApi = workspaceManagement.GetSetting(SettingType.DataServicesApi);
            settingCollection.Add(ConstructSetting(SettingType.DataServicesApi.ToString(), dataServiceApi));

            string hubListenAccess = workspaceManagement.GetSetting(SettingType.HubListenAccess);
            settingCollection.Add(ConstructSetting("HubListenAccess", hubListenAccess));

            string securityLabel = workspaceManagement.GetSetting(SettingType.SecurityLabel);
            settingCollection.Add(ConstructSetting(SettingType.SecurityLabel.ToString(), securityLabel));

            string webServerUrl = workspaceManagement.GetSetting(SettingType.WebServerUrl);
            settingCollection.Add(ConstructSetting(SettingType.WebServerUrl.ToString(), webServerUrl));

            return settingCollection;
        }

        /// <summary>
        /// Values are copied through unchanged, so a null from GetSetting stays null in the
        /// response.
        /// </summary>
        private Setting ConstructSetting(string settingName, string settingValue)
        {
            Setting setting = new Setting();
            setting.Name = settingName;
            setting.Value = settingValue;

            return setting;
        }
    }
}
