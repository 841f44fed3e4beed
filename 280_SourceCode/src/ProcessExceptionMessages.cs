/// <summary>
/// Message number of the server log for a process that could not be locked: the server's generic
/// message, whose text is its first parameter (the process id).
/// </summary>
internal static class ProcessExceptionMessages
{
	internal const long CouldNotLockProcess = 1;
}
