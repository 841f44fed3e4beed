namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// A service type of the host's configuration: the endpoint a design-time client calls it at.
    /// </summary>
    public class ServiceType
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Endpoint { get; set; }
        public bool Enabled { get; set; }
        public int TimeoutInMinutes { get; set; }
    }
}
