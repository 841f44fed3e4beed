/// <summary>
/// Message numbers of the server log for cluster messages. All use the server's generic message,
/// whose text is its first parameter.
/// </summary>
internal static class LogCodes
{
	internal const long K2_Exception = 1;
	internal const long K2_Cluster = 1;
	internal const long K2_ClusterForward = 1;
}
