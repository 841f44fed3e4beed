using System;
using System.Runtime.Serialization;

namespace SourceCode.Configuration.Client.Models
{
    /// <summary>
    /// Property names here are PascalCase with a Guid id, unlike the camelCase string-id
    /// ServiceType that the client methods use.
    /// </summary>
    [DataContract]
    public class ServiceTypeResponse
    {
        /// <summary>
        /// Private setters let the serializer assign the values while callers can only read
        /// them.
        /// </summary>
        [DataMember(Name = "ID")]
        public Guid ID { get; private set; }
        [DataMember(Name = "DisplayName")]
        public string DisplayName { get; private set; }
        [DataMember(Name = "Endpoint")]
        public string Endpoint { get; private set; }
        [DataMember(Name = "Enabled")]
        public bool Enabled { get; private set; }
        [DataMember(Name = "TimeoutInMinutes")]
        public int TimeoutInMinutes { get; private set; }
    }
}
