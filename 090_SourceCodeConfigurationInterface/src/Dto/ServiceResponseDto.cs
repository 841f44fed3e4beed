/*
 * Snapshot of a registered service: its numeric ID, name, port, running flag, last-update text and
 * owning service type. Every property is set once, through the constructor.
 */
namespace SourceCode.Configuration.Interfaces.Dto
{
    public class ServiceResponseDto
    {
        public int ID { get; }

        public string Name { get; }

        public int Port { get; }

        public bool IsRunning { get; }

        /// <summary>
        /// This is a plain string, so no date format is enforced here.
        /// </summary>
        public string LastUpdate { get; }

        public ServiceTypeDto ServiceType { get; }

        public ServiceResponseDto(int id, string name, int port, bool isRunning, string lastUpdate, ServiceTypeDto serviceType)
        {
            ID = id;
            Name = name;
            Port = port;
            IsRunning = isRunning;
            LastUpdate = lastUpdate;
            ServiceType = serviceType;
        }
    }
}
