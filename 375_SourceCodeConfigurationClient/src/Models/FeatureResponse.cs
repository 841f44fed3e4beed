/*
 * Holds one feature as returned by the service, with its status read into FeatureState; the
 * feature's name comes from the "name" key, not "featureName".
 */
using System.Runtime.Serialization;

namespace SourceCode.Configuration.Client.Models
{
    [DataContract]
    public sealed class FeatureResponse
    {
        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "status")]
        public FeatureState Status { get; set; }
    }
}
