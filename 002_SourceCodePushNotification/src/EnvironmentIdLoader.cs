/*
 * Reads the environment id from the workspace management server. Each read of RetrieveUniqueId
 * opens and disposes a fresh connection and returns the Guid in its default hyphenated string
 * form.
 */
using System;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workspace.Management;

namespace SourceCode.PushNotification
{
    public class EnvironmentIdLoader:IUniqueIdLoader
    {
        private string _connectionString;

        /// <summary>
        /// Unlike AzureConfigNotificationSettings, the connection string is not checked here.
        /// </summary>
        public EnvironmentIdLoader(string connString)
        {
            _connectionString = connString;
        }

        public string RetrieveUniqueId 
        {
            get
            {
                var workspaceManagement = new WorkspaceManagement();
                using (BaseAPIConnection connection = workspaceManagement.CreateConnection())
                {
                    connection.Open(_connectionString);
                    Guid envID = workspaceManagement.GetEnvironmentId();
                    return envID.ToString();
                }
             }
        }
    }
}
