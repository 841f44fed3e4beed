namespace SourceCode.Forms.Client.Styling
{
	/// <summary>
	/// The margins of a style, for all sides and for each side.
	/// </summary>
	public sealed class Margins : UnitSides
	{
		internal Margins()
		{
		}
	}
}
