/*
 * Carries the fields for registering a feature, serialized under the lower-camel names set by each
 * DataMember attribute.
 */
using System.Runtime.Serialization;

namespace SourceCode.Configuration.Client.Models
{
    [DataContract]
    public sealed class FeatureRequest
    {
        [DataMember(Name = "featureName")]
        public string FeatureName { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "isActive")]
        public bool IsActive { get; set; }
    }
}
