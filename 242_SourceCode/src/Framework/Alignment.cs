namespace SourceCode.Framework
{
	/// <summary>
	/// The align commands a view can carry out.
	/// </summary>
	public enum Alignment
	{
		Bottom,
		HorizontalCenters,
		Left,
		Right,
		ToGrid,
		Top,
		VerticalCenters,
		// The names the process view uses.
		Center = HorizontalCenters,
		Middle = VerticalCenters,
		Grid = ToGrid
	}
}
