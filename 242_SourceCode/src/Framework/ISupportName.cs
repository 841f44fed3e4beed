namespace SourceCode.Framework
{
	/// <summary>
	/// An object that carries a name.
	/// </summary>
	public interface ISupportName
	{
		string Name { get; set; }
	}
}
