namespace SourceCode.Forms.Controls.Web.Shared
{
	/// <summary>
	/// The set states are distinct powers of two, so they can be combined as bit flags; Unknown is the unset state.
	/// </summary>
	public enum ControlState
	{
		Designtime = 1,
		Runtime = 2,
        Preview = 4,
		Unknown = 0,
		ProdServer = 8
	}
}
