using System;

namespace kmsvr
{
	/// <summary>
	/// The legacy management protocol of the workflow server (FunctionManager and FunctionBoth
	/// frames). Its commands are in no part of the code base, so every such frame is refused and
	/// the client receives the error.
	/// </summary>
	internal static class Main
	{
		internal static byte[] Marshal(string userFQN, byte[] buffer, int offset, char version)
		{
			throw new NotSupportedException("The legacy management commands are not served by this workflow server.");
		}
	}
}
