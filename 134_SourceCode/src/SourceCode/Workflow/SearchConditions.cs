namespace SourceCode.Workflow
{
	/// <summary>
	/// How ADUserSelector.Search matches a criterion against a user's attribute.
	/// </summary>
	public enum SearchConditions
	{
		StartsWith,
		EndsWith,
		Contains,
		EqualsTo
	}
}
