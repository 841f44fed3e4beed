namespace SourceCode.Forms.Controls.Web.Shared
{
	/// <summary>
	/// The values are distinct powers of two, so they can be combined as bit flags.
	/// </summary>
	public enum ControlState
	{
		Designtime = 1,
		Runtime = 2,
        Preview = 4
	}
}
