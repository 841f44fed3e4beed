namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// The metadata of an export that handles model types, one entry per
	/// <see cref="HandlesTypeAttribute"/> on it.
	/// </summary>
	public interface IHandlesTypeMetadata
	{
		string[] Name { get; }
		string[] Namespace { get; }
		HandlesTypeFlags[] Flags { get; }
	}
}
