/*
 * Base runtime result shared by activity, event and line results, with Json.NET attributes
 * deciding which fields are written.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Workflow.Runtime.ShapesView
{
    public class RuntimeResult : IRuntimeResult
    {
        #region Properties

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayName { get; set; }

        /// <summary>
        /// Complete is a non-nullable bool, so it is never null and is written even when false.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool Complete { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Status { get; set; }

        /// <summary>
        /// An unassigned date keeps the default DateTime.MinValue, so it is left out of the JSON;
        /// FinishDate works the same way.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public DateTime StartDate { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public DateTime FinishDate { get; set; }
        #endregion Properties
    }
}
