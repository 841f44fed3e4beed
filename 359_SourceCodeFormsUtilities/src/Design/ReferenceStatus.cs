namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// The state of a reference once the analyzer has looked for what it points at.
	/// </summary>
	public enum ReferenceStatus
	{
		None,
		NotSet,
		Unresolved,
		Resolved,
		Missing,
		NotFound,
		Invalid,
		Broken,
		Error
	}
}
