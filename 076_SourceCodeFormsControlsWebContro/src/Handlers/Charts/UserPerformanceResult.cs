/*
 * Carries one user's chart row of duration and instance counts, with JsonProperty attributes
 * mapping several C# names to the underscored keys used in the JSON.
 */
using Newtonsoft.Json;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Charts
{
    public class UserPerformanceResult
    {
        [JsonProperty("Destination_User")]
        public string DestinationUser { get; set; }
       
        public int Duration { get; set; }
        
        public int InstanceCount { get; set; }

        /// <summary>
        /// Read and written under the JSON key Max_Value and kept as a string, while MaxDuration is
        /// a separate int with no mapping.
        /// </summary>
        [JsonProperty("Max_Value")]
        public string MaxDurationString { get; set; }

        public string ProcessVersion { get; set; }

        public string FormattedDuration { get; set; }

        [JsonProperty("ShortDestination_User")]
        public string DestinationUserDisplay { get; set; }
        
        public int FormattedInstances { get; set; }
        
        public int MaxInstanceCount { get; set; }
        
        public int MaxDuration { get; set; }

        [JsonProperty("Full_User")]
        public string FullUser { get; set; }

        /// <summary>
        /// Read-only; it always yields "False".
        /// </summary>
        public string NoRecords => false.ToString();
    }
}
