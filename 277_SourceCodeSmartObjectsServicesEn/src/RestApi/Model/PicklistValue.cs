using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    /// <summary>
    /// Picklist value.
    /// </summary>
    internal class PicklistValue
    {
        /// <summary>
        /// Is picklist active.
        /// </summary>
        [JsonProperty("active")]
        internal bool? Active
        {
            get;
            set;
        }

        /// <summary>
        /// Is default value.
        /// </summary>
        [JsonProperty("defaultValue")]
        internal bool? DefaultValue
        {
            get;
            set;
        }

        /// <summary>
        /// Label text.
        /// </summary>
        [JsonProperty("label")]
        internal string Label
        {
            get;
            set;
        }

        /// <summary>
        /// Valid for value.
        /// </summary>
        [JsonProperty("validFor")]
        internal string ValidFor
        {
            get;
            set;
        }

        /// <summary>
        /// Picklist value.
        /// </summary>
        [JsonProperty("value")]
        internal string Value
        {
            get;
            set;
        }
    }
}
