/// <summary>
/// Message number of the server log for a database error: the server's generic message, whose
/// text is its first parameter.
/// </summary>
internal static class CoreExceptionMessages
{
	internal const long DatabaseMessage = 1;
}
