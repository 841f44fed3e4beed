namespace SourceCode.Forms.Controls.Web.ControlPack
{
	#region Public Enum

	/// <summary>
	/// Different file extensions for images
	/// </summary>
	public enum SupportedImageExtension
	{
		/// <summary>
		/// Image extension is either invalid or not supported
		/// </summary>
		NotSupported,

		/// <summary>
		/// The tree view image store's name for NotSupported
		/// </summary>
		Unknown = NotSupported,

		/// <summary>
		/// Joint Photographic Experts Group Format
		/// </summary>
		JPG,

		/// <summary>
		/// Portable Network Graphic Format
		/// </summary>
		PNG,

		/// <summary>
		/// Graphics Interchange Format
		/// </summary>
		GIF,

		/// <summary>
		/// Windows Bitmap Format
		/// </summary>
		BMP
	}

	#endregion Public Enum
}
