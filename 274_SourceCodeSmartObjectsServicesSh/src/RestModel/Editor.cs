/*
 * Lookup-style user value: a numeric lookup id, a display value and an email.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
	public class Editor
	{
		public int LookupId { get; set; }

		public string LookupValue { get; set; }

		public string Email { get; set; }
	}
}
