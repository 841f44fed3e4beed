using System.Xml;
using SourceCode.Logging;

namespace SourceCode.Workflow.Runtime
{
	public delegate void ReceiveDelegate(IK2Connection con, byte target, byte[] buf);

	public delegate void DecrementConcurrentConnectionsDelegate();

	public delegate void IncrementBytesSentDelegate(long bytes);

	/// <summary>
	/// A network front end of the workflow server: it raises Receive for each whole frame a client
	/// sends.
	/// </summary>
	public interface IK2Communication
	{
		event ReceiveDelegate Receive;
		event DecrementConcurrentConnectionsDelegate DecrementConcurrentConnections;
		event IncrementBytesSentDelegate IncrementBytesSent;
		void Start(XmlNode Setup, Logger logger);
		void Stop();
	}
}
