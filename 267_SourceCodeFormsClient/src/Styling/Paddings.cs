namespace SourceCode.Forms.Client.Styling
{
	/// <summary>
	/// The paddings of a style, for all sides and for each side.
	/// </summary>
	public sealed class Paddings : UnitSides
	{
		internal Paddings()
		{
		}
	}
}
