namespace SourceCode.Forms.Web.Controls
{
	/// <summary>
	/// Enumerations rely on implicit values starting at zero.
	/// </summary>
	public enum Behaviors : int
	{
		Fluid,
		Fullsize,
		// Sections that expand one at a time (the tree view configuration's tab box); laid out as Fluid.
		Accordion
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
