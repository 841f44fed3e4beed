/*
 * Holds a file name and its content as plain strings, with no behavior.
 */
namespace SmartObjectService.Web.Models
{
	public class MediaResourceModel
	{
		public string FileName { get; set; }

		public string Content { get; set; }
	}
}
