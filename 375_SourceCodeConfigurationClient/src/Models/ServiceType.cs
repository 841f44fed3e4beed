/*
 * Describes a service type as the service returns it: string id, display name, endpoint, enabled
 * flag and a timeout in minutes.
 */
using System.Runtime.Serialization;

namespace SourceCode.Configuration.Client.Models
{
    [DataContract(Name = "ServiceType")]
    public sealed class ServiceType
    {
        /// <summary>
        /// The id is a string here, while ServiceTypeResponse holds a Guid ID.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "endpoint")]
        public string Endpoint { get; set; }

        [DataMember(Name = "enabled")]
        public bool Enabled { get; set; }

        [DataMember(Name = "timeoutInMinutes")]
        public int TimeoutInMinutes { get; set; }
    }
}
