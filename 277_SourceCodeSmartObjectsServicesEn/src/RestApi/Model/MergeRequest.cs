using Newtonsoft.Json;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    /// <summary>
    /// Merge request data.
    /// </summary>
    internal class MergeRequest
    {
        /// <summary>
        /// Id to merge to.
        /// </summary>
        [JsonProperty("id")]
        internal string Id
        {
            get;
            set;
        }

        /// <summary>
        /// Ids to merge.
        /// </summary>
        [JsonProperty("mergeIds")]
        internal List<string> MergeIds
        {
            get;
            set;
        }
    }
}
