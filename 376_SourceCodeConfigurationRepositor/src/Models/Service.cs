namespace SourceCode.Configuration.Repository.Models
{
    /// <summary>
    /// A running instance of a service type, as it last announced itself.
    /// </summary>
    public class Service
    {
        public int Id { get; set; }

        public Guid ServiceTypeId { get; set; }

        public ServiceType ServiceType { get; set; }

        public string Name { get; set; }

        public int Port { get; set; }

        public bool IsRunning { get; set; }

        public DateTime LastUpdate { get; set; }
    }
}
