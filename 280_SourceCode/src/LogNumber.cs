/// <summary>
/// Message numbers of the server log for SQL failures. Both use the server's generic message,
/// whose text is its first parameter.
/// </summary>
internal enum LogNumber : long
{
	EXCEPTION = 1,
	ERR_BUG = 1
}
