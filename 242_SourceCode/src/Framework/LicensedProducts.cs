namespace SourceCode.Framework
{
	/// <summary>
	/// The products a license is issued for. The installer stores the value as its Flags; zero
	/// means no product.
	/// </summary>
	public enum LicensedProducts
	{
		None = 0,
		BelbeRa = 1,
		BlackPoint = 2,
		Connect = 4,
		BlackJax = 8,
		Play = 16
	}
}
