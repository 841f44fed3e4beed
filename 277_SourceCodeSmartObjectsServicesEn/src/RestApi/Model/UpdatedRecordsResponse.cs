using Newtonsoft.Json;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    /// <summary>
    /// Updated records response.
    /// </summary>
    internal class UpdatedRecordsResponse
    {
        /// <summary>
        /// Latest date covered.
        /// </summary>
        [JsonProperty("latestDateCovered")]
        internal string LatestDateCovered
        {
            get;
            set;
        }

        /// <summary>
        /// Updated record ids.
        /// </summary>
        [JsonProperty("ids")]
        internal List<string> UpdatedRecords
        {
            get;
            set;
        }
    }
}
