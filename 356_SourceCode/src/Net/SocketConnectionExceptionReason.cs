#region Using Directives


#endregion

namespace SourceCode.Net
{
	/// <summary>
	/// When a SocketConnectionException is thrown, SocketConnectionExceptionReason indicates the reason.
	/// </summary>
	public enum SocketConnectionExceptionReason
	{
		/// <summary>
		/// The exception was raised for an unknown reason.
		/// </summary>
		Unknown,

		/// <summary>
		/// Failed to connect to the specific host.
		/// </summary>
		ConnectFailed,

		/// <summary>
		/// Failed to negotiate the TLS handshake.
		/// </summary>
		TlsFailed,
	}
}
