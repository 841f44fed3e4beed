namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring
{
    /// <summary>
    /// Represents the featureSetting object under instance config settings
    /// </summary>
    public class FeatureSettings
    {
        /// <summary>
        /// Gets/Sets the instance display name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets/Sets the instance instance display key
        /// </summary>
        public string InstanceDisplayKey { get; set; }

        /// <summary>
        /// Gets/Sets the instance detail page property key
        /// </summary>
        public string DetailKey { get; set; }

        /// <summary>
        /// Gets/Sets the instance key value used for listing
        /// </summary>
        public string HiddenKey { get; set; }
    }
}
