using System.Net;
using System.Runtime.Remoting.Channels;

using SourceCode.ServiceObjectModel.Core.Remoting.Channels.GenuineTcp;

namespace SourceCode.ServiceObjectModel.Core.Remoting.Channels
{
	/// <summary>
	/// Prepares a client for the gtcp:// calls that follow: the gtcp channel is registered once per
	/// process, unless the process already has one (a server's listening channel also sends).
	/// The TCP channel negotiates no SSPI session, so the credentials and the session name are
	/// not sent: the calls run under the plain connection.
	/// </summary>
	public sealed class iNetRemotingServices
	{
		private static readonly object _lock = new object();

		private iNetRemotingServices() { }

		public static void RegisterSSPISecuritySession(string Hostname, long Port, NetworkCredential Credentials, string SessionName)
		{
			lock (_lock)
			{
				if (ChannelServices.GetChannel(GenuineTcpChannel.Scheme) == null)
				{
					ChannelServices.RegisterChannel(new GenuineTcpChannel(null, new BinaryClientFormatterSinkProvider(), null), false);
				}
			}
		}
	}
}
