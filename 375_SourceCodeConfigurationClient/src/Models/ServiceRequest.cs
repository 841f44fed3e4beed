/*
 * Request body for registering a service, built from a name and a port sent under the "name" and
 * "port" keys.
 */
using System.Runtime.Serialization;

namespace SourceCode.Configuration.Client.Models
{
    [DataContract]
    public class ServiceRequest
    {
        [DataMember(Name = "name")]
        public string Name;

        [DataMember(Name = "port")]
        public int Port;

        public ServiceRequest(string name, int port)
        {
            Name = name;
            Port = port;
        }
    }
}
