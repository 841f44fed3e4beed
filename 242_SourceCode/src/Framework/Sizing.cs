namespace SourceCode.Framework
{
	/// <summary>
	/// Represents the sizing options used within <see cref="SourceCode.Framework.Design.UI.Geometry"/>.
	/// </summary>
	public enum Sizing
	{
		/// <summary>
		/// Represents sizing allowed on the x-axis.
		/// </summary>
		Width,
		/// <summary>
		/// Represents sizing allowed on the y-axis.
		/// </summary>
		Height,
		/// <summary>
		/// Represents sizing on both the x and y-axis.
		/// </summary>
		Both,
		/// <summary>
		/// Uses default sizing based on the current grid in <see cref="SourceCode.Framework.Design.UI.Diagram"/>.
		/// </summary>
		Grid,
		/// <summary>
		/// Represents sizing to fit parent.
		/// </summary>
		Fit
	}
}
