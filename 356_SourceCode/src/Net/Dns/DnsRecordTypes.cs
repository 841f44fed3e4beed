#region Namespaces

using System;

#endregion

namespace SourceCode.Net.Dns
{
	/// <summary>
	/// Specifies the DNS record types.
	/// </summary>
	[Flags]
	public enum DnsRecordTypes : ushort
	{
		/// <summary>
		/// Address (A) record type.
		/// </summary>
		Address = 1,

		/// <summary>
		/// Canonical name (CNAM) record type.
		/// </summary>
		CanonicalName = 5,

		/// <summary>
		/// Start of Authority (SOA) record type.
		/// </summary>
		StartOfAuthority = 6,

		/// <summary>
		/// Pointer (PTR) record type.
		/// </summary>
		Pointer = 12,

		/// <summary>
		/// Mail Exchange (MX) record type.
		/// </summary>
		MailExchange = 15,

		/// <summary>
		/// Text (TXT) record type.
		/// </summary>
		Text = 16,

		/// <summary>
		/// Service locator resource (SRV) record type.
		/// </summary>
		Server = 33,

		/// <summary>
		/// Service locator resource (SRV) record type; the same value as <see cref="Server"/>.
		/// </summary>
		Service = Server,

		/// <summary>
		/// All records.
		/// </summary>
		All = 255,

		/// <summary>
		/// Any record type.
		/// </summary>
		Any = 255
	}
}
