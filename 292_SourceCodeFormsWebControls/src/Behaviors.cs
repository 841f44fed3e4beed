namespace SourceCode.Forms.Web.Controls
{
	/// <summary>
	/// Enumerations rely on implicit values starting at zero.
	/// </summary>
	public enum Behaviors : int
	{
		Fluid,
		Fullsize
	}

	public enum DivResize : int
	{
		both,
		before,
		after,
		none
	}

	public enum TabAlignment : int
	{
		top,
		bottom
	}
}
