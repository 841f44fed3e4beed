/*
 * Describes the outcome of converting one workflow file: a success flag, a message, the converted
 * definition as JSON, and identifying details such as site, list, category and owner. Every
 * property except Success is dropped from serialized JSON when null, so consumers must treat
 * missing keys as unset.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace SourceCode.BeltaTia.Conversion.Models
{
	public class WorkflowConversionResult
	{
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string FileName { get; set; }

		/// <summary>
		/// This is the only property without a null-ignore setting; ConversionResponse.Success
		/// combines these flags across workflows into Success, PartialSuccess or Failure.
		/// </summary>
		public bool Success { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Message { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public JObject ConvertedDefinition { get; set; }

		/// <summary>
		/// The numeric identifiers are nullable so that, when unknown, they are left out of the
		/// JSON instead of being written as zero.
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

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string CreatedDate { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Title { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? DesignerVersion { get; set; }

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
		/// Holds extra key-value pairs for each workflow; unlike ConversionResponse.ContextData,
		/// this list starts out null rather than empty.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public List<KeyValuePair<string, object>> ContextData { get; set; }
	}
}
