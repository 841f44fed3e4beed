namespace SourceCode.ServiceObjectModel.Selections.Query
{
	/// <summary>
	/// The comparison a selection makes with its low (and high) value.
	/// </summary>
	public enum SelectionOperations
	{
		Equal = 0,
		NotEqual,
		Greater,
		GreaterorEqual,
		Less,
		LessOrEqual,
		Between,
		NotBetween,
		Contains,
		NotContains
	}
}
