/*
 * Enumerates ten method kinds, from List and CRUD to Versioning.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
	public enum MethodTypes
	{
		List,
		Create,
		Read,
		Update,
		Delete,
		Execute,
		CopyMove,
		Moderation,
		Attachments,
		Versioning
	}
}
