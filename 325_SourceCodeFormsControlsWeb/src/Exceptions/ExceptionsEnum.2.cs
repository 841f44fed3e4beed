namespace SourceCode.Forms.Controls.Web.Exceptions
{
    /// <summary>
    /// Enum for available exceptions
    /// </summary>
    public enum ExceptionsEnum
    {
        /// <summary>
        /// ErrorFileDenied
        /// </summary>
        ErrorFileDenied,
        /// <summary>
        /// ErrorFileEmpty
        /// </summary>
        ErrorFileEmpty,
        /// <summary>
        /// ErrorFileUpload
        /// </summary>
        ErrorFileUpload,
        /// <summary>
        /// ErrorInvalidFile
        /// </summary>
        ErrorInvalidFile,
        /// <summary>
        /// ErrorInvalidFileSize
        /// </summary>
        ErrorInvalidFileSize,
        /// <summary>
        /// ErrorInvalidFileSizeAttachment
        /// </summary>
        ErrorInvalidFileSizeAttachment,
        /// <summary>
        /// ErrorInvalidFileType
        /// </summary>
        ErrorInvalidFileType,
        /// <summary>
        /// ErrorMaxSizeExceededFile
        /// </summary>
        ErrorMaxSizeExceededFile,
        /// <summary>
        /// ErrorMaxSizeExceededImage
        /// </summary>
        ErrorMaxSizeExceededImage,
        /// <summary>
        /// ErrorNoFileSelected
        /// </summary>
        ErrorNoFileSelected,
        /// <summary>
        /// ErrorNoImageForImageType
        /// </summary>
        ErrorNoImageForImageType,
        /// <summary>
        /// ErrorNoExtensionForFile
        /// </summary>
        ErrorNoExtensionForFile
    }
}
