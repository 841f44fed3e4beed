/// <summary>
/// Message numbers of the server log for failures in the view and process-definition queries.
/// All use the server's generic message, whose text is its first parameter.
/// </summary>
internal enum ProcessEvent
{
	Application = 1,
	CatchBlock = 1,
	SqlException = 1
}
