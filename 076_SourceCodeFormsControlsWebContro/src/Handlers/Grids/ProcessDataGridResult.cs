/*
 * Represents one name/value pair of process data within a paged grid result. The process instance
 * id and the paging data are exposed to JSON as strings through wrapper properties, while the
 * typed values stay JsonIgnore.
 */
using Newtonsoft.Json;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Grids
{
	public class ProcessDataGridResult 
	{
		public ProcessDataGridResult() { }

		/// <summary>
		/// Fills every typed property; the parameterless constructor leaves them at their defaults
		/// for the deserializer to fill.
		/// </summary>
		public ProcessDataGridResult(int procInstID, string name, string value, int itemCount, int pageCount, bool hasNextPage)
		{
			ProcInstID = procInstID;
			Name = name;
			Value = value;
			ItemCount = itemCount;
			PageCount = pageCount;
			HasNextPage = hasNextPage;
		}

		[JsonIgnore]
		public int ProcInstID { get; set; }

		/// <summary>
		/// Serialized under ProcInstID as text; the setter's int.Parse throws on null or
		/// non-numeric input.
		/// </summary>
		[JsonProperty("ProcInstID")]
		public string ProcInstIDString
		{
			get { return ProcInstID.ToString(); }
			set { ProcInstID = int.Parse(value); }
		}

		public string Name { get; set; }

		public string Value { get; set; }

		[JsonIgnore]
		public int ItemCount { get; set; }

		[JsonProperty("count")]
		public string ItemCountString
		{
			get { return ItemCount.ToString(); }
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

		/// <summary>
		/// The wrapper below writes "True" or "False", and setting it with other text throws.
		/// </summary>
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
