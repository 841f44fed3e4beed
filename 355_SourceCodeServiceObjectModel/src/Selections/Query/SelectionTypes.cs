namespace SourceCode.ServiceObjectModel.Selections.Query
{
	/// <summary>
	/// How a field of a selection screen is filled.
	/// </summary>
	public enum SelectionTypes
	{
		HelpValue = 0
	}
}
