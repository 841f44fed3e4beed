using System;

/// <summary>
/// An error a cluster node could not get past after its retries: the text sent back to the client
/// that asked.
/// </summary>
internal static class K2PermanentError
{
	internal static string GetArchive(Exception e)
	{
		return Module1.GetErrorMessage(e);
	}
}
