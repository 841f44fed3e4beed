namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// The host's configuration manager as the services that need more of the configuration ask for
    /// it; null from the host when its configuration manager is not one.
    /// </summary>
    public interface IConfigurationManager2 : IConfigurationManager
    {
        /// <summary>The configured service type of that id, or null.</summary>
        ServiceType GetServiceType(string serviceTypeId);
    }
}
