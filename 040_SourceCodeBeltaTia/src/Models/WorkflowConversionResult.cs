/*
 * Describes the outcome of converting one workflow file: whether it succeeded, a message, the
 * converted definition, and identifying details such as names, category, site, list and ids.
 * ConversionResponse reads Success from each of these to derive its overall status.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.BeltaTia.Models
{
    public class WorkflowConversionResult
    {
        /// <summary>
        /// Every field except Success is a reference or nullable type marked Ignore, so unset ones
        /// are left out of the JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FileName { get; set; }
        /// <summary>
        /// Not marked Ignore and never null, so it is always written; ConversionResponse checks it
        /// across all workflows to choose Success, Failure or PartialSuccess.
        /// </summary>
        public bool Success { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ConvertedDefinition { get; set; }
        /// <summary>
        /// Nullable so an absent id is omitted rather than written as 0.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Id { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string WorkflowName { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? CategoryId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CategoryName { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Path { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Owner { get; set; }
        /// <summary>
        /// Kept as a string, so its format is whatever the code filling it sets.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CreatedDate { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? DesignerVersion { get; set; }
        /// <summary>
        /// Nullable Guids here and below are omitted when unset instead of being written as a
        /// default value.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? SiteID { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SiteUrl { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ListID { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? WorkflowID { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ListName { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string StartEvents { get; set; }
        /// <summary>
        /// Unlike the lists in ConversionResponse, this one has no default, so it stays null and is
        /// omitted unless assigned.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<System.Collections.Generic.KeyValuePair<string, object>> ContextData { get; set; }
    }
}
