namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Helpers
{
	/// <summary>
	/// Maps app-relative paths to absolute paths.
	/// </summary>
	public interface IPathResolver
	{
		/// <summary>
		/// Given a relative path, convert it to an absolute path.
		/// </summary>
		/// <param name="virtualPath">The path, relative to the app root</param>
		/// <returns>An absolute path to that file</returns>
		string ToAbsolute(string virtualPath);
	}
}
