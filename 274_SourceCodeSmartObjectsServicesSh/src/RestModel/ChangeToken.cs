/*
 * Change token in its REST shape. Each new instance already carries the SP.ChangeToken metadata
 * type, so callers only need to set StringValue.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
	public class ChangeToken
	{
		public ChangeToken()
		{
			__metadata = new Metadata {type = "SP.ChangeToken"};
		}

		public Metadata __metadata { get; set; }
		public string StringValue { get; set; }
	}

	public class Metadata
	{
		public string type { get; set; }
	}
}
