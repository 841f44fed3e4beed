namespace SourceCode.Workflow.Authoring
{
	public enum FieldScope
	{
    /// <summary>
    /// Unknown is 0, so an unset FieldScope reads as Unknown, not Process.
    /// </summary>
    Unknown = 0,
		Process = 1,
		Activity = 2,
		Destination = 3,
		Internal = 4,
		Data = 5,
		Metadata = 6,
		Local = 7,
		// The object browser's data fields shown as global, item and rule fields.
		Global = 8,
		Item = 9,
		Rule = 10
	}
}
