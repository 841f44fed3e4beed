/*
 * Holds a feature as returned by the API. Every value is set once through the constructor, and
 * DtoExtensions derives the status from the DTO's IsActive flag.
 */
namespace SourceCode.Configuration.Api.Models.Response
{
    public class FeatureResponse
    {
        public FeatureResponse(string name, string displayName, string description, FeatureStatus status)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
            Status = status;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public FeatureStatus Status { get; }
    }
}
