using Newtonsoft.Json;

namespace SourceCode.WebDesigner.Framework.Forms
{
    /// <summary>
    /// Model object for process wizard. Fields are shortened for JSON object serialization handling.
    /// </summary>
    [System.Serializable()]
    public class ProcessWizard
    {
        /// <summary>
        /// The short lower-case names form the JSON contract with the page script; renaming the C#
        /// property is safe but changing PropertyName breaks the client.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Model object for process wizard that adds category, excluded, and usercount fields.
    /// </summary>
    [System.Serializable()]
    public class ProcessWizardExtended : ProcessWizard
    {
        /// <summary>
        /// Derived types inherit "id" and "name", so one payload carries both the base keys and
        /// these extra ones.
        /// </summary>
        [JsonProperty(PropertyName = "category")]
        public string Category { get; set; }

        [JsonProperty(PropertyName = "excluded")]
        public bool Excluded { get; set; }

        [JsonProperty(PropertyName = "usercount")]
        public int UserCount { get; set; }
    }

    /// <summary>
    /// Model object for process wizard around users. Stores FQN, DisplayName instead of Name
    /// </summary>
    [System.Serializable()]
    public class ProcessWizardUser : ProcessWizard
    {
        /// <summary>
        /// A serialized user still carries the inherited "name" key next to "displayname".
        /// </summary>
        [JsonProperty(PropertyName = "fqn")]
        public string FQN { get; set; }

        [JsonProperty(PropertyName = "displayname")]
        public string DisplayName { get; set; }
    }
}
