/*
 * A plain auto-property implementation of IScimData with no validation or defaults, so every
 * string starts as null.
 */
using SourceCode.Sync.Abstractions.Enums;

namespace SourceCode.Sync.Identity.Interfaces
{
    public class ScimData : IScimData
    {
        public string Name { get; set;}

        public string ProviderInstanceID { get; set; }

        public string ResourceId { get; set; }

        public ResourceMethod ResourceMethod { get; set; }

        public ResourceType ResourceType { get; set; }

        public string ResourceContent { get; set; }
    }
}
