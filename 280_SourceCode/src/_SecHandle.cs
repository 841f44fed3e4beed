using System;
using System.Runtime.InteropServices;

/// <summary>
/// The SSPI handle of a client connection's security context or credentials (16 bytes on 64-bit
/// machines, as ClientConnection frees it).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct _SecHandle
{
	public IntPtr dwLower;
	public IntPtr dwUpper;
}
