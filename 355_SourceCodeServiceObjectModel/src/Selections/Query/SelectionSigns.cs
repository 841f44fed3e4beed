namespace SourceCode.ServiceObjectModel.Selections.Query
{
	/// <summary>
	/// Whether the rows a selection matches are included in or excluded from the result.
	/// </summary>
	public enum SelectionSigns
	{
		Include = 0,
		Exclude = 1
	}
}
