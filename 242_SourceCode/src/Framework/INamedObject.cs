namespace SourceCode.Framework
{
	/// <summary>
	/// An object that collections look up by name.
	/// </summary>
	public interface INamedObject
	{
		string Name { get; }

		string MetaData { get; set; }
	}
}
