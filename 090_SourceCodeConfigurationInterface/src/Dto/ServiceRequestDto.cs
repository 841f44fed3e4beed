/*
 * Holds the name and port that a caller supplies when registering a service under a service type.
 */
namespace SourceCode.Configuration.Interfaces.Dto
{
    public class ServiceRequestDto
    {
        public string Name { get; }

        public int Port { get; }

        public ServiceRequestDto(string name, int port)
        {
            Name = name;
            Port = port;
        }
    }
}
