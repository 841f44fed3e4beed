namespace SourceCode.Framework
{
	/// <summary>
	/// Shows help topics by their id; hosts offer it through their service provider.
	/// </summary>
	public interface IHelpService
	{
		void ShowHelpForID(string helpId, bool activate);
	}
}
