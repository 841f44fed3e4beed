/*
 * Reads push notification settings from the workspace management server on every property access.
 * Each getter makes a new WorkspaceManagement, opens a connection with the stored connection
 * string, reads one setting and disposes the connection. Nothing is cached, so each read costs a
 * server round trip. The parameterless constructor takes the connection string from the HostServer
 * entry in the application configuration.
 */
using System;
using System.Configuration;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workspace.Management;

namespace SourceCode.PushNotification
{
    public class AzureConfigNotificationSettings:IAzurePushConfiguration, ICheckPushEnabled
    {
        private string _connectionString;

        /// <summary>
        /// If there is no HostServer entry, the indexer returns null and reading ConnectionString
        /// throws NullReferenceException before the chained constructor runs.
        /// </summary>
        public AzureConfigNotificationSettings()
            : this(ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString)
        {
        }

        public AzureConfigNotificationSettings(string connString)
        {
            if (string.IsNullOrEmpty(connString))
            {
                throw new ArgumentNullException("connString");
            }
            _connectionString = connString;
        }

        public string PushConnectionString
        {
            get
            {
                var workspaceManagement = new WorkspaceManagement();
                using (BaseAPIConnection connection = workspaceManagement.CreateConnection())
                {
                    connection.Open(_connectionString);
                    return workspaceManagement.GetSetting(SettingType.PushConnectionString);
                }
            }
        }
        public string HubName
        {
            get
            {
                var wmgt = new WorkspaceManagement();
                using (BaseAPIConnection connection = wmgt.CreateConnection())
                {
                    connection.Open(_connectionString);
                    return wmgt.GetSetting(SettingType.PushHubName);
                }
            }
        }

        public bool IsPushEnabled
        {
            get
            {
               
                var wmgt = new WorkspaceManagement();
                using (BaseAPIConnection connection = wmgt.CreateConnection())
                {
                    connection.Open(_connectionString);                    
                    bool pushEnabled;
                    // A missing or unparsable setting leaves pushEnabled false. So this returns
                    // true only when the server feature check passes and the setting reads "true".
                    bool.TryParse(wmgt.GetSetting(SettingType.PushEnabled)?.ToLower(), out pushEnabled);
                    return wmgt.CheckPushFeatureStatus() && pushEnabled;
                }
            }
        }
    }
}
