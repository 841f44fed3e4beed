namespace SourceCode.Framework
{
	/// <summary>
	/// The arrange commands a view can carry out.
	/// </summary>
	public enum Arrange
	{
		Bottom,
		Icons,
		Right
	}
}
