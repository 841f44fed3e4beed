/*
 * Mirrors a DNS record header laid out for marshaling to and from unmanaged memory, with Next
 * holding a pointer to another record.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace SourceCode.Net.Dns
{
	internal struct ApiDnsRecord
	{
		public IntPtr Next;

		public string Name;

		[MarshalAs(UnmanagedType.U2)] 
		public DnsRecordTypes RecordType;

		[MarshalAs(UnmanagedType.U2)] 
		public ushort DataLength;

		public DnsRecordFlags Flags;

		[MarshalAs(UnmanagedType.U4)] 
		public uint Ttl;

		[MarshalAs(UnmanagedType.U4)] 
		public uint Reserved;

		/// <summary>
		/// DW and S both sit at offset 0, so they read the same four bytes.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		internal struct DnsRecordFlags
		{
			[MarshalAs(UnmanagedType.U4)] 
			[FieldOffset(0)]
			public uint DW;

			[MarshalAs(UnmanagedType.U4)] 
			[FieldOffset(0)]
			public uint S;
		}
	}
}
