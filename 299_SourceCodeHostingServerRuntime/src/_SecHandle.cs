using System;
using System.Runtime.InteropServices;

namespace SourceCode.Hosting.Server.Runtime
{
	/// <summary>
	/// An SSPI credential or context handle: two pointer-sized values.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct _SecHandle
	{
		public UIntPtr dwLower;
		public UIntPtr dwUpper;
	}
}
