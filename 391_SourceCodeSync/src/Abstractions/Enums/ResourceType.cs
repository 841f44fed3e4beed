namespace SourceCode.Sync.Abstractions.Enums
{
	/// <summary>
	/// The kind of SCIM resource a request is about.
	/// </summary>
	public enum ResourceType
	{
		None = 0,
		User = 1,
		Group = 2
	}
}
