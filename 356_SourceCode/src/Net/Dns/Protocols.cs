#region Namespaces


#endregion

namespace SourceCode.Net.Dns
{
	/// <summary>
	/// Provides known DNS protocol types.
	/// </summary>
	public static class Protocols
	{
		/// <summary>
		/// Usage of Transmission Control Protocol (TCP).
		/// </summary>
		public const string Tcp = "tcp";

		/// <summary>
		/// Usage of User Datagram Protocol (UDP).
		/// </summary>
		public const string Udp = "udp";
	}
}
