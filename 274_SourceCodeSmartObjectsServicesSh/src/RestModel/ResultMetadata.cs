/*
 * Metadata attached to a REST result entry: its id, uri and type name.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
	public class ResultMetadata
	{
		public string id { get; set; }

		public string uri { get; set; }

		public string type { get; set; }
	}
}
