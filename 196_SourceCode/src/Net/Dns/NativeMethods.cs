/*
 * Declares the native Windows DNS query calls and the managed record shapes that hold their
 * results. DnsQuery binds to the ANSI entry point DnsQuery_A, marshaling the name as an ANSI
 * string, the record type as 16 bits and the options as 32 bits. On return, QueryResultsSet points
 * to a native record list that must later be released with DnsRecordListFree. Each struct wraps
 * its fields in plain properties and formats itself in ToString; the _pad fields have no property.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SourceCode.Net.Dns
{
	/// <summary>
	/// Skips the runtime's security stack walk on each call into dnsapi.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal class NativeMethods
	{
		[DllImport("dnsapi", EntryPoint = "DnsQuery_A")]
		public static extern uint DnsQuery(
			[MarshalAs(UnmanagedType.LPStr)] string Name,
			[MarshalAs(UnmanagedType.U2)] DnsRecordTypes Type,
			[MarshalAs(UnmanagedType.U4)] DnsQueryType Options,
			IntPtr Servers,
			[In, Out] ref IntPtr QueryResultsSet,
			IntPtr Reserved);

		/// <summary>
		/// Takes the list pointer that DnsQuery wrote to QueryResultsSet.
		/// </summary>
		[DllImport("dnsapi", EntryPoint = "DnsRecordListFree")]
		public static extern void DnsRecordListFree(IntPtr RecordList, DnsFreeType FreeType);
	}

	#region DNS structures

	public struct TextRecord
	{
		uint _stringCount;
		public uint StringCount
		{
			get { return this._stringCount; }
			set { this._stringCount = value; }
		}

		string _stringArray;
		public string StringArray
		{
			get { return this._stringArray; }
			set { this._stringArray = value; }
		}

		public override string ToString()
		{
			return string.Format("TXT [{0}] {1}", _stringCount, _stringArray);
		}
	}

	public struct ServerRecord
	{
		string _nameNext;
		ushort _priority;
		ushort _weight;
		ushort _port;
		ushort _pad;

		public string Name
		{
			get { return this._nameNext; }
			set { this._nameNext = value; }
		}

		public ushort Priority
		{
			get { return this._priority; }
			set { this._priority = value; }
		}

		public ushort Weight
		{
			get { return this._weight; }
			set { this._weight = value; }
		}

		public ushort Port
		{
			get { return this._port; }
			set { this._port = value; }
		}

		public override string ToString()
		{
			// The indexes are reordered so the text gives priority, weight and port before the
			// target name, e.g. name host, priority 10, weight 60, port 5060 gives "SRV TTL IN SRV
			// 10 60 5060 host"; TTL and IN are literal text.
			return string.Format("SRV TTL IN SRV {1} {2} {3} {0}", _nameNext, _priority, _weight, _port);
		}
	}

	public struct SoaRecord
	{
		string _primaryServer;
		string _administrator;
		uint _serialNo;
		uint _refresh;
		uint _retry;
		uint _expire;
		uint _defaultTtl;

		public string PrimaryServer
		{
			get { return this._primaryServer; }
			set { this._primaryServer = value; }
		}
		public string Administrator
		{
			get { return this._administrator; }
			set { this._administrator = value; }
		}
		public uint SerialNo
		{
			get { return this._serialNo; }
			set { this._serialNo = value; }
		}
		public uint Refresh
		{
			get { return this._refresh; }
			set { this._refresh = value; }
		}
		public uint Retry
		{
			get { return this._retry; }
			set { this._retry = value; }
		}
		public uint Expire
		{
			get { return this._expire; }
			set { this._expire = value; }
		}
		public uint DefaultTtl
		{
			get { return this._defaultTtl; }
			set { this._defaultTtl = value; }
		}

		public override string ToString()
		{
			// Prints the primary server, administrator, serial, refresh, retry, expire and default
			// TTL, in that order.
			return string.Format("SOA {2} {0} {5} {3} {4} {6} {1}", _administrator, _defaultTtl,
				_primaryServer, _refresh, _retry, _serialNo, _expire);
		}
	}

	public struct PointerRecord
	{
		string _hostName;
		public string HostName
		{
			get { return this._hostName; }
			set { _hostName = value; }
		}

		public override string ToString()
		{
			return string.Format("PTR {0}", _hostName);
		}
	}

	public struct MailExchangeRecord
	{
		string _exchange;
		ushort _preference;
		ushort _pad;

		public string Exchange
		{
			get { return this._exchange; }
			set { this._exchange = value; }
		}
		public ushort Preference
		{
			get { return this._preference; }
			set { this._preference = value; }
		}

		public override string ToString()
		{
			return string.Format("MS {0} {1}", _exchange, _preference);
		}
	}

	public struct AddressRecord
	{
		/// <summary>
		/// The address is kept as a raw 32-bit value; the getter builds an IPAddress from it, and
		/// the setter narrows IPAddress.Address, which throws for IPv6 addresses.
		/// </summary>
		uint _address;
		public System.Net.IPAddress Address
		{
			get { return new System.Net.IPAddress(_address); }
			set { _address = (uint) value.Address; }
		}

		public override string ToString()
		{
			return string.Format("A {0}", Address);
		}
	}

	#endregion
}
