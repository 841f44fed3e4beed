namespace SourceCode.Configuration.Repository.Models
{
    /// <summary>
    /// A kind of service of one environment; its services are removed with it.
    /// </summary>
    public class ServiceType
    {
        public Guid Id { get; set; }

        public Guid EnvironmentId { get; set; }

        public string DisplayName { get; set; }

        public string Endpoint { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// A service of this type that has not announced itself for this long counts as stopped.
        /// </summary>
        public int TimeoutInMinutes { get; set; }

        public List<Service> Services { get; set; }
    }
}
