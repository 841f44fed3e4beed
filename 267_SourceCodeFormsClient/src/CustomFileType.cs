namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Represents the physical location of the file on disk.
	/// </summary>
	public enum CustomFileType { Unknown, Css, Js }
}
