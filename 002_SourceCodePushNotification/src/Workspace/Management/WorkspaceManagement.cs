using System;
using System.Collections.Generic;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workspace.Management.Features;

namespace SourceCode.Workspace.Management
{
    /// <summary>
    /// The client of the workspace management server hosted by the host server: the environment's
    /// settings, its id, its features and whether push notifications are licensed. Each call goes
    /// over the open connection.
    /// </summary>
    public class WorkspaceManagement : BaseAPI
    {
        private const string SERVER_TYPE_NAME = "SourceCode.Workspace.Management.WorkspaceManagementServer";

        public string GetSetting(SettingType settingType)
        {
            return (string)RemoteSessionCall(SERVER_TYPE_NAME, "GetSetting", settingType.ToString());
        }

        public Guid GetEnvironmentId()
        {
            return new Guid((string)RemoteSessionCall(SERVER_TYPE_NAME, "GetEnvironmentId"));
        }

        public IEnumerable<IFeature> GetFeatures()
        {
            return (Feature[])RemoteSessionCall(SERVER_TYPE_NAME, "GetFeatures");
        }

        public bool CheckPushFeatureStatus()
        {
            return (bool)RemoteSessionCall(SERVER_TYPE_NAME, "CheckPushFeatureStatus");
        }
    }
}
