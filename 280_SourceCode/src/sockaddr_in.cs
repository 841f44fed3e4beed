using System.Runtime.InteropServices;

/// <summary>
/// The native IPv4 socket address of the cluster's load-balanced (NLB) name.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct sockaddr_in
{
	public short sin_family;
	public ushort sin_port;
	public uint sin_addr;
	public ulong sin_zero;
}
