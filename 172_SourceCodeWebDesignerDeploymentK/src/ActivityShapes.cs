namespace SourceCode.WebDesigner.Deployment.K2Process
{
	/// <summary>
	/// Represents the different activity type shapes
	/// </summary>
	public enum ActivityShapes
	{
		/// <summary>
		/// None
		/// </summary>
		None,
		/// <summary>
		/// A split shape
		/// </summary>
		Split,
		/// <summary>
		/// An end shape
		/// </summary>
		End,
		/// <summary>
		/// A merge shape.
		/// </summary>
		Merge,
		/// <summary>
		/// A timer shape.
		/// </summary>
		Timer
	}
}
