namespace SourceCode.ServiceObjectModel.Core.Remoting.Channels.Authorization
{
	#region using ...

	using System;
	using System.Net;

	#endregion using ...

	/// <summary>
	/// EventArgs for the ConnectionIsBeingAccepted Global event.
	/// </summary>
	public class ConnectionIsBeingAcceptedGlobalEventArgs : EventArgs
	{
		/// <summary>
		/// Set Cancel to true in the ConnectionIsBeingAccepted event handler, if you do not want the
		/// authorization to take place anymore.
		/// </summary>
		public bool Cancel = false;
		/// <summary>
		/// The IPEndpoint contains the remote ip address and the port number.
		/// </summary>
		public IPEndPoint IPEndPoint;
		/// <summary>
		/// The requested item (the Activated WellKnown URL).
		/// </summary>
		public string Url;
		/// <summary>
		/// Username for the user making the connection.
		/// </summary>
		public string LoginName;
		/// <summary>
		/// The hashed password.
		/// </summary>
		public Byte[] HashedPassword;
		/// <summary>
		/// Any ProvidedCredentials.
		/// </summary>
		public Object ProvidedCredentials;
	}
}
