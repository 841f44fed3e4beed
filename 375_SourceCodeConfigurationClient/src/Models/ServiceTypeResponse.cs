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
        /// Get-only auto-properties have no setter that a serializer could call through the
        /// property.
        /// </summary>
        [DataMember(Name = "ID")]
        public Guid ID { get; }
        [DataMember(Name = "DisplayName")]
        public string DisplayName { get; }
        [DataMember(Name = "Endpoint")]
        public string Endpoint { get;  }
        [DataMember(Name = "Enabled")]
        public bool Enabled { get; }
        [DataMember(Name = "TimeoutInMinutes")]
        public int TimeoutInMinutes { get;  }
    }
}
