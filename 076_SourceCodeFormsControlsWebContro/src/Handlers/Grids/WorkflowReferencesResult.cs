/*
 * Represents one referenced SmartObject entry in a paged grid, holding names, values, method type,
 * properties and parameters as strings. Paging data follows the shared pattern of JsonIgnore typed
 * fields with string wrappers.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Grids
{
    public class WorkflowReferencesResult 
	{
		/// <summary>
		/// Written to JSON as Name rather than SmartObjectName.
		/// </summary>
		[JsonProperty("Name")]
		public string SmartObjectName { get; set; }

		public string DisplayName { get; set; }

		public string Value1 { get; set; }

		/// <summary>
		/// Value2 and Value3 are read-only and always empty, so only Value1 carries data.
		/// </summary>
		public string Value2
		{
			get { return String.Empty; }
		}

		public string Value3
		{
			get { return String.Empty; }
		}

		public string SMOMethodType { get; set; }

		/// <summary>
		/// Kept out of the JSON even though SMOMethodType is sent.
		/// </summary>
		[JsonIgnore]
		public string SMOMethodName { get; set; }

		public string Properties { get; set; }

		public string Parameters { get; set; }

        public string ProcessInstanceID { get; set; }

		[JsonIgnore]
		public int ItemCount { get; set; }

		[JsonProperty("count")]
		public string ItemCountString
		{
			get { return ItemCount.ToString(); }
			// int.Parse throws on null or non-numeric count values.
			set { ItemCount = int.Parse(value); }
		}

		[JsonIgnore]
		public int PageCount { get; set; }

		[JsonProperty("pagecount")]
		public string PageCountString
		{
			get { return PageCount.ToString(); }
			set { PageCount = int.Parse(value); }
		}

		[JsonIgnore]
		public bool HasNextPage { get; set; }

		[JsonProperty("hasNextPage")]
		public string HasNextPageString
		{
			get { return HasNextPage.ToString(); }
			set { HasNextPage = bool.Parse(value); }
		}
	}
}
