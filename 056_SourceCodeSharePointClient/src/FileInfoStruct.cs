/*
 * Bundles a SharePoint client file, its content bytes and its list item into one value so they can
 * be passed together.
 */
namespace SourceCode.SharePoint.Client
{
	public struct FileInfoStruct
	{
		public Microsoft.SharePoint.Client.File File;
		public byte[] FileContents;
		public Microsoft.SharePoint.Client.ListItem ListItem;

		/// <summary>
		/// Stores each argument as given, so the struct shares the caller's byte array rather than
		/// a copy.
		/// </summary>
		public FileInfoStruct(Microsoft.SharePoint.Client.File file, byte[] fileContents, Microsoft.SharePoint.Client.ListItem listItem)
		{
			this.File = file;
			this.FileContents = fileContents;
			this.ListItem = listItem;
		}
	}
}
