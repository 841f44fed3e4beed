/*
 * Body for adding or updating a service type; unlike the other request models, every member is
 * marked IsRequired for the DataContract serializer.
 */
using System.Runtime.Serialization;

namespace SourceCode.Configuration.Client.Models
{
    [DataContract]
    public class ServiceTypeRequest
    {
        [DataMember(Name = "displayName", IsRequired = true)]
        public string DisplayName;

        [DataMember(Name = "endpoint", IsRequired = true)]
        public string Endpoint;

        [DataMember(Name = "enabled", IsRequired = true)]
        public bool Enabled;

        [DataMember(Name = "timeoutInMinutes", IsRequired = true)]
        public int TimeoutInMinutes;
    }
}
