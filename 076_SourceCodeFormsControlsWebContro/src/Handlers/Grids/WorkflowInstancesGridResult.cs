/*
 * Represents one workflow-instance grid row whose values are all strings, with paging fields
 * exposed as strings in the same count, pagecount and hasNextPage pattern as the other grid
 * results.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Grids
{
	public class WorkflowInstancesGridResult
	{
		public string ProcInstID { get; set; }
		
		public string ProcName { get; set; }
        
        public string ProcFullName { get; set; }

		public string ProcOriginator { get; set; }

		public string ProcOriginatorFQN { get; set; }
		
		public string Folio { get; set; }
		
		public string StartDate { get; set; }
		
		public string FinishDate { get; set; }
		
		public string Status { get; set; }

		/// <summary>
		/// Has no setter and always returns an empty string, so every row serializes an empty
		/// ActName and incoming values are ignored.
		/// </summary>
		public string ActName
		{
			get { return string.Empty; }
		}

		public string Priority { get; set; }

		public string Duration { get; set; }

		public string Version { get; set; }

		public string ViewFlow { get; set; }


		[JsonIgnore]
		public int ItemCount { get; set; }

		[JsonProperty("count")]
		public string ItemCountString
		{
			get { return ItemCount.ToString(); }
			// int.Parse throws on null or non-numeric text, so count must be present and numeric
			// when deserializing.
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
			// Text other than "true" or "false" in any case throws.
			set { HasNextPage = bool.Parse(value); }
		}
	}
}
