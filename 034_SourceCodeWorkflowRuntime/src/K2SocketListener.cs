/*
 * Wraps a SocketListener and passes its activity on to the host as events. Start reads the
 * listening port from the setup node and then starts the listener. The listener calls the internal
 * Fire methods, which raise Receive, DecrementConcurrentConnections and IncrementBytesSent. Start
 * must run before Stop, since Stop uses the listener that Start creates.
 */
using System.Xml;
using SourceCode.Logging;

namespace SourceCode.Workflow.Runtime
{
    public class K2SocketListener : IK2Communication
    {
        public virtual event ReceiveDelegate Receive;
        public virtual event DecrementConcurrentConnectionsDelegate DecrementConcurrentConnections;
        public virtual event IncrementBytesSentDelegate IncrementBytesSent;

        internal SocketListener m_SocketListener;
        internal Logger m_SCLogger;

        public virtual void Start(XmlNode Setup, Logger logger)
        {
            //Get the listener
            m_SCLogger = logger;
            // The constructor sets the port to 5252. The setup value replaces it only when the
            // Port node, its Value attribute and the parse all succeed, so a null setup node keeps
            // 5252.
            m_SocketListener = new SocketListener(this, logger);

            //Get settings from configurator
            m_SocketListener.m_Port = SetupReader.GetInt(Setup, "Port", "Value", m_SocketListener.m_Port);

            // Start the listener
            m_SocketListener.Start();
        }
        public virtual void Stop()
        {
            m_SocketListener.Stop();
        }

        #region Internal Emiters
        internal void FireReceive(byte[] buf, byte target, IK2Connection clientConnection)
		{
			// Each Fire method checks for null first, so raising an event with no subscribers does
			// nothing.
			if(Receive!=null)
				Receive(clientConnection, target, buf);
		}

		//Fire DecrementConCurrentConnections event
        internal void FireDecrementConcurrentConnections()
		{
			if(DecrementConcurrentConnections!=null)
				DecrementConcurrentConnections();
		}

		//Fire IncrementBytesSent event
		internal void FireIncrementBytesSent(long bytes)
		{
			if(IncrementBytesSent!=null)
				IncrementBytesSent(bytes);
		}
		#endregion
	}
}
