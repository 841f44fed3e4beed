namespace SourceCode.Workflow.Design.EnvironmentSettings
{
	/// <summary>
	/// Column settings of the environment settings. The migration tool names this type (an alias
	/// in its core) and calls none of its members, so it holds none.
	/// </summary>
	public sealed class ColumnSettings
	{
	}
}
