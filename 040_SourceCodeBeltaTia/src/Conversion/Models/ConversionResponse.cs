using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.BeltaTia.Enums;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.BeltaTia.Conversion.Models
{
	/// <summary>
	/// Response returned for a conversion run; the overall status is computed from the workflows
	/// rather than stored.
	/// </summary>
	public class ConversionResponse
	{
		/// <summary>
		/// Gets the overall status of the conversion process (Success, PartialSuccess or Failure).
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public ConversionStatus Success
		{
			get
			{
				// An empty or missing list counts as failure, so a run that produced no workflows
				// never reports success.
				if (Workflows == null || Workflows.Count == 0)
				{
					return ConversionStatus.Failure;
				}

				// All() is true on an empty list, which is why the empty case is handled first;
				// with at least one item, all true gives Success, all false gives Failure, and a
				// mix gives PartialSuccess.
				if (Workflows.All(w => w.Success))
				{
					return ConversionStatus.Success;
				}
				else if (Workflows.All(w => !w.Success))
				{
					return ConversionStatus.Failure;
				}
				else
				{
					return ConversionStatus.PartialSuccess;
				}
			}
		}

		/// <summary>
		/// The host AM/AE or CALRELIO server that the conversion was performed on.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Host { get; set; }

		/// <summary>
		/// The action that was performed upon the resulting file(s) (either uploaded to SmartForms or saved locally, in the file system).
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public WorkflowSaveAction SaveAction { get; set; }

		/// <summary>
		/// The id of the SmartForms category that the file(s) were saved under, if applicable.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int CategoryId { get; set; }

		/// <summary>
		/// The path of the file system directory that the file(s) were saved under, if applicable.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string CategoryPath { get; set; }

		/// <summary>
		/// The total number of milliseconds that the conversion process took to complete, including file download/upload time and writing to disk (if applicable).
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public long TotalTimeElapsed { get; set; }

		/// <summary>
		/// The list of files that were uploaded to the SmartForms category specified above, with the numeric value containing the amount of time the upload took to complete, in milliseconds.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public List<KeyValuePair<string, long>> FilesUploaded { get; set; } = new List<KeyValuePair<string, long>>();

		/// <summary>
		/// The list of SmartObject or List objects that were originally selected by the user to convert its underlying InfoPath, SSIS or SharePoint Designer workflows.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public List<string> Selection { get; set; } = new List<string>();

		/// <summary>
		/// When written to disk, a list of additional key-value pairs that were added to each of the exported files.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public List<KeyValuePair<string, object>> ContextData { get; set; } = new List<KeyValuePair<string, object>>();

		/// <summary>
		/// Per-file outcomes; the computed Success status is derived entirely from this list.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public List<WorkflowConversionResult> Workflows { get; set; } = new List<WorkflowConversionResult>();

		/// <summary>
		/// The list of inputs (key-value pairs from the form data, query string parameters and other request inputs) that were supplied to the API.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public List<KeyValuePair<string, object>> OriginalRequestInputs { get; set; } = new List<KeyValuePair<string, object>>();
	}
}
