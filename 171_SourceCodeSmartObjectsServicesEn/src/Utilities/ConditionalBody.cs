namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Class op for objects serialization.
    /// </summary>
    public class ConditionalBody
    {
        /// <summary>
        /// Path
        /// </summary>
        public string path { get; set; }

        /// <summary>
        /// Tags
        /// </summary>
        public JArray tags { get; set; }

        /// <summary>
        /// Should Serialize path.
        /// </summary>
        /// <returns>Boolean</returns>
        public bool ShouldSerializepath() => !string.IsNullOrWhiteSpace(path);

        /// <summary>
        /// Should serialize tags.
        /// </summary>
        /// <returns>Boolean</returns>
        public bool ShouldSerializetags() => tags != null;
    }
}
