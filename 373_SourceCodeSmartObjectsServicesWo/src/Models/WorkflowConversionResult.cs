using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Models
{
    /// <summary>
    /// Container for the outcome of importing and converting a workflow definition.
    /// </summary>
    public class WorkflowConversionResult
    {
        /// <summary>
        /// Name of the processed file.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FileName { get; set; }

        /// <summary>
        /// Indicates whether the conversion completed successfully.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Human-readable message summarizing the outcome.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        /// <summary>
        /// The converted workflow definition payload.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public JObject ConvertedDefinition { get; set; }

        /// <summary>
        /// The Id of the workflow
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Id { get; set; } = null;
        /// <summary>
        /// Name of the Workflow
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string WorkflowName { get; set; } = null;
        /// <summary>
        /// The CategoryId of the workflow
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? CategoryId { get; set; } = null;
        /// <summary>
        /// Name of the Category
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CategoryName { get; set; } = null;
        /// <summary>
        /// Path to the Category
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Path { get; set; } = null;
        /// <summary>
        /// Owner
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Owner { get; set; } = null;
        /// <summary>
        /// Created Date
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CreatedDate { get; set; } = null;
        /// <summary>
        /// Title
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; } = null;
        /// <summary>
        /// Designer Version 
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? DesignerVersion { get; set; } = null;
        /// <summary>
        /// Id of the SharePoint Site
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? SiteID { get; set; } = null;
        /// <summary>
        /// Url of the SharePoint site
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SiteUrl { get; set; } = null;
        /// <summary>
        /// Id of the SharePoint List
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ListID { get; set; } = null;
        /// <summary>
        /// Id of the Workflow
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? WorkflowID { get; set; } = null;
        /// <summary>
        /// Name of the SharePoint List
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ListName { get; set; } = null;
        /// <summary>
        /// Start events of the workflow
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string StartEvents { get; set; } = null;


        /// <summary>
        /// This contains all the Workflows metadata
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<KeyValuePair<string, object>> ContextData { get; set; }
    }
}
