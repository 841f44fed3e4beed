namespace SourceCode.Framework
{
	/// <summary>
	/// An object that carries a display name.
	/// </summary>
	public interface ISupportDisplayName
	{
		string DisplayName { get; }
	}
}
