using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    /// <summary>
    /// Deleted record response.
    /// </summary>
    internal class DeletedRecord
    {
        /// <summary>
        /// Deleted date.
        /// </summary>
        [JsonProperty("deletedDate")]
        internal DateTime? DeletedDate
        {
            get;
            set;
        }
        /// <summary>
        /// Id of deleted item.
        /// </summary>
        [JsonProperty("id")]
        internal string Id
        {
            get;
            set;
        }
    }

    /// <summary>
    /// List of deleted record responses.
    /// </summary>
    internal class DeletedRecordsResponse
    {
        /// <summary>
        /// List of deleted records.
        /// </summary>
        [JsonProperty("deletedRecords")]
        internal List<DeletedRecord> DeletedRecords
        {
            get;
            set;
        }
        /// <summary>
        /// Earliest date in association with returned deleted records.
        /// </summary>
        [JsonProperty("earliestDateAvailable")]
        internal string EarliestDateAvailable
        {
            get;
            set;
        }
        /// <summary>
        /// Latest date covered in set of returned data.
        /// </summary>
        [JsonProperty("latestDateCovered")]
        internal string LatestDateCovered
        {
            get;
            set;
        }
    }
}
