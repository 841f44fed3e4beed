/*
 * Connect reads host, port, timeout and IP version from the settings dictionary and splits any
 * port out of the host. It writes a split-out host and port, or the default port, back into that
 * same dictionary, then passes the values to InternalConnect and keeps its result in m_Sock.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace SourceCode.Workflow.Client
{
	internal partial class SocketClient : IClientCommunication
	{
		/// <summary>
		/// Holds the value InternalConnect returned on the last Connect call.
		/// </summary>
		internal System.UInt64 m_Sock;

		public virtual void Connect(System.Collections.Specialized.StringDictionary Data)
		{
			string host = Data[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Host];
			string port = null;
			System.Int32 flags = 0;
			if (host == null)
				host = "localhost";
			else
			{
				// Example: "server:6000" splits into two parts, giving host "server" and port
				// "6000"; an IPv6 address splits into three or more parts and goes to the bracket
				// test instead.
				string[] _hostParts = host.Split(':');
				if (_hostParts.Length > 1)
				{
					//The below will also handle the case of a regular IPv4 address with the correct format impl 
					if (_hostParts.Length == 2)
					{
						Data[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Host] = _hostParts[0];
						Data[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Port] = _hostParts[1];

						host = Data[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Host];
						port = Data[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Port];
					}
					//This handles a case of IPv6 where the [ and ] is present but a port is specified after the IP
					else if (host.IndexOf("[") == 0 && host.IndexOf("]:") != -1 && host.IndexOf("]:") < host.Length - 2)
					{
						// Example: "[fe80::1]:6000" is cut at the last colon to "[fe80::1]", loses
						// its brackets to become "fe80::1", and takes port "6000" from the last
						// split part; an unbracketed "fe80::1" matches neither branch, so it is
						// used whole and port stays null.
						string empty = "";
						Data[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Host] = host.Substring(0, host.LastIndexOf(":")).Replace("[", empty).Replace("]", empty);	//Remove all the brackets and the port
						Data[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Port] = _hostParts[_hostParts.Length - 1];

						host = Data[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Host];
						port = Data[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Port];
					}
				}
			}

			// With no port in the host, the dictionary's port is used; failing that, 5252 is used
			// and written back.
			if (port == null)
			{
				port = Data[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Port];
				if (port == null)
				{
					port = "5252";
					Data[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Port] = port;
				}
			}
			int Timeout = 0;
			string timeout = Data[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.TimeOut];
			if (timeout != null)
				Timeout = Convert.ToInt32(timeout);
			// -1 has every bit set, so ANDing leaves just the family value: version 4 gives
			// InterNetwork (2) and 6 gives InterNetworkV6 (23); a missing or other version keeps
			// -1.
			flags = -1;
			string IPVersion = Data[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.IPVersion];
			if (IPVersion != null)
			{
				if (Convert.ToInt32(IPVersion) == 4)
					flags = flags & (int)AddressFamily.InterNetwork;
				if (Convert.ToInt32(IPVersion) == 6)
					flags = flags & (int)AddressFamily.InterNetworkV6;
			}
			m_Sock = InternalConnect(host, port, Timeout, flags);
		}
	}
}
