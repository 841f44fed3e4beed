/*
 * Holds bit flags for the options of the native DnsQuery call; values combine with bitwise OR, and
 * STANDARD, being zero, sets no option.
 */
#region Using Directives

using System;

#endregion

namespace SourceCode.Net.Dns
{
	/// <summary>
	/// Native DnsQuery option flags (windns.h DNS_QUERY_* values).
	/// </summary>
	[Flags]
	internal enum DnsQueryType : uint
	{
		STANDARD = 0x0,
		ACCEPT_TRUNCATED_RESPONSE = 0x1,
		USE_TCP_ONLY = 0x2,
		NO_RECURSION = 0x4,
		BYPASS_CACHE = 0x8,
		NO_WIRE_QUERY = 0x10,
		NO_LOCAL_NAME = 0x20,
		NO_HOSTS_FILE = 0x40,
		NO_NETBT = 0x80,
		WIRE_ONLY = 0x100,
		RETURN_MESSAGE = 0x200,
		TREAT_AS_FQDN = 0x1000,
		DONT_RESET_TTL_VALUES = 0x100000,
	}
}
