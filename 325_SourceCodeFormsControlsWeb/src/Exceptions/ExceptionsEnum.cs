/*
 * Names error cases for file and image uploads: denied, empty, invalid type or size, oversized,
 * missing file or extension.
 */
namespace SourceCode.Forms.Controls.Web.Exceptions
{
	public enum ExceptionsEnum
	{
		ErrorFileDenied,
		ErrorFileEmpty,
		ErrorFileUpload,
		ErrorInvalidFile,
		ErrorInvalidFileSize,
		ErrorInvalidFileSizeAttachment,
		ErrorInvalidFileType,
		ErrorMaxSizeExceededFile,
		ErrorMaxSizeExceededImage,
		ErrorNoFileSelected,
		ErrorNoImageForImageType,
		ErrorNoExtensionForFile,
	}
}
