#region Using Directives


#endregion

namespace SourceCode.Net
{
	/// <summary>
	/// Provides options to specify how to use TLS.
	/// </summary>
	public enum TlsMode
	{
		/// <summary>
		/// TLS starts after some authentication or in-clear traffic.
		/// </summary>
		StartTls,

		/// <summary>
		/// TLS starts immediately after the TCP handshake is complete.
		/// </summary>
		BootTls,

		/// <summary>
		/// Do not use TLS.
		/// </summary>
		None
	}
}
