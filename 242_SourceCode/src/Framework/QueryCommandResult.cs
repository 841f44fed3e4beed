namespace SourceCode.Framework
{
	/// <summary>
	/// Represents the result of querying a diagram.
	/// </summary>
	public enum QueryCommandResult
	{
		/// <summary>
		/// The command is not supported.
		/// </summary>
		NotSupported = 0,
		/// <summary>
		/// The command is supported.
		/// </summary>
		Supported = 1,
		/// <summary>
		/// The command is supported and it is available (enabled).
		/// </summary>
		Enabled = 2,
		/// <summary>
		/// The command is supported and its state is down, on, or active.
		/// </summary>
		Latched = 4,
		/// <summary>
		/// The command is supported and its state is indeterminate.
		/// </summary>
		Ninched = 8,
		/// <summary>
		/// The command is supported but is not currently available.
		/// </summary>
		Invisible = 16,
		/// <summary>
		/// No handler has answered the query yet.
		/// </summary>
		Unhandled = 32,
		/// <summary>
		/// Other names the views use: shown (supported), shown but not enabled, checked
		/// (latched) and not supported.
		/// </summary>
		Visible = Supported,
		Disabled = Supported,
		Checked = Latched,
		Unsupported = NotSupported
	}
}
