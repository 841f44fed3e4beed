using System;
using System.Runtime.InteropServices;

namespace SourceCode.KO.Security
{
	/// <summary>
	/// Releases the SSPI handles a client connection holds: the security context, the credentials,
	/// and the native blocks that carry them. Null handles are skipped.
	/// </summary>
	internal static unsafe class SecurityManager
	{
		[DllImport("secur32.dll", EntryPoint = "DeleteSecurityContext")]
		private static extern int NativeDeleteSecurityContext(_SecHandle* phContext);

		[DllImport("secur32.dll", EntryPoint = "FreeCredentialsHandle")]
		private static extern int NativeFreeCredentialsHandle(_SecHandle* phCredential);

		internal static int DeleteSecurityContext(_SecHandle* phContext)
		{
			return phContext == null ? 0 : NativeDeleteSecurityContext(phContext);
		}

		internal static int FreeCredentialsHandle(_SecHandle* phCredential)
		{
			return phCredential == null ? 0 : NativeFreeCredentialsHandle(phCredential);
		}

		/// <summary>
		/// Frees a native block of the given size allocated with Marshal.AllocHGlobal.
		/// </summary>
		internal static void delete(void* block, int size)
		{
			if (block != null)
				Marshal.FreeHGlobal((IntPtr)block);
		}
	}
}
