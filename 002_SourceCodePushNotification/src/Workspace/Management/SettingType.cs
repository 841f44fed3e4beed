namespace SourceCode.Workspace.Management
{
    /// <summary>
    /// The environment settings the workspace management server keeps.
    /// </summary>
    public enum SettingType
    {
        HostServerConnectionString,
        ApplicationTimeout,
        DataServicesApi,
        HubListenAccess,
        SecurityLabel,
        WebServerUrl,
        PushConnectionString,
        PushHubName,
        PushEnabled,
    }
}
