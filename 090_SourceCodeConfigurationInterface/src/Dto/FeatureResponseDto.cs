/*
 * Carries a stored feature back to callers: its name, display label, description and active flag.
 * The constructor's enabled argument is what sets IsActive.
 */
namespace SourceCode.Configuration.Interfaces.Dto
{
    /// <summary>
    /// represents a feature that is stored in configuration
    /// </summary>
    public class FeatureResponseDto
    {
        public string Name;
        public string DisplayName;
        public string Description;
        public bool IsActive;

        public FeatureResponseDto(string name, string displayName, string description, bool enabled)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
            IsActive = enabled;
        }
    }
}
