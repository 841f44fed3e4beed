namespace SourceCode.Configuration.Interfaces.Dto
{
    /// <summary>
    /// class representing a feature to be added to configuration system
    /// </summary>
    public class FeatureRegisterRequestDto
    {
        /// <summary>
        /// Public fields, not properties, so serializers that only handle properties will skip
        /// these values.
        /// </summary>
        public string Name;
        public string DisplayName;
        public string Description;
        public bool IsActive;

        /// <summary>
        /// The parameter is named enabled but is stored in IsActive, so both names refer to one
        /// flag.
        /// </summary>
        public FeatureRegisterRequestDto(string name, string displayName, string description, bool enabled)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
            IsActive = enabled;
        }
    }
}
