using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    /// <summary>
    /// Merge request response.
    /// </summary>
    internal class MergeResponse
    {
        /// <summary>
        /// Errors.
        /// </summary>
        [JsonProperty("errors")]
        internal string[] Errors
        {
            get;
            set;
        }

        /// <summary>
        /// Id of response.
        /// </summary>
        [JsonProperty("id")]
        internal string Id
        {
            get;
            set;
        }

        /// <summary>
        /// Merged records by id.
        /// </summary>
        [JsonProperty("mergedRecordIds")]
        internal List<string> MergedRecordIds
        {
            get;
            set;
        }

        /// <summary>
        /// Was the merge a success?
        /// </summary>
        [JsonProperty("success")]
        internal bool Success
        {
            get;
            set;
        }

        /// <summary>
        /// Updated related ids.
        /// </summary>
        [JsonProperty("updatedRelatedIds")]
        internal List<string> UpdatedRelatedIds
        {
            get;
            set;
        }

        /// <summary>
        /// One line per error; returns an empty string when Errors is null.
        /// </summary>
        internal string GetErrorMessage()
        {
            var sb = new StringBuilder();
            if (Errors != null)
            {
                foreach (var error in Errors)
                {
                    sb.AppendLine(error);
                } 
            }
            return sb.ToString();
        }
    }
}
