namespace NetronLight
{
	/// <summary>
	/// Supported shape types:
	/// Rectangular, Oval and TextLabel
	/// </summary>
	public enum ShapeTypes
	{
		/// <summary>
		/// The values start at 0 in the order listed, so reordering them changes any stored numeric
		/// shape type.
		/// </summary>
		Rectangular,
		Oval,
		TextLabel
	}
}
