/// <summary>
/// Message number of the server log for an error that ends the call: the server's generic message,
/// whose text is its first parameter.
/// </summary>
internal static class SecurityExceptionMessages
{
	internal const long UnhandledException = 1;
}
