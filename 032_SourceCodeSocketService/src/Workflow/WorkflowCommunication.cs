/*
 * Serves as the workflow runtime's communication endpoint. Start registers it with the shared
 * rendezvous so socket connections can reach it. Connections then raise its events through the
 * internal On methods to deliver received messages and to update connection and byte counters.
 */
using System.Xml;
using SourceCode.Logging;
using SourceCode.Workflow.Runtime;

namespace SourceCode.SocketService.Workflow
{
  public sealed class WorkflowCommunication : IK2Communication
  {
    public event DecrementConcurrentConnectionsDelegate DecrementConcurrentConnections;
    public event IncrementBytesSentDelegate IncrementBytesSent;
    public event ReceiveDelegate Receive;

    public void Start(XmlNode Setup, Logger logger)
    {
      // A later Start replaces the earlier registration. Connections that arrive before any Start
      // are closed by the rendezvous.
      WorkflowRendezvous.Instance.Provide(this);
    }

    public void Stop()
    {
    }

    internal void OnReceive(IK2Connection con, byte target, byte[] buffer)
    {
      Receive?.Invoke(con, target, buffer);
    }

    internal void OnDecrementConcurrentConnections()
    {
      DecrementConcurrentConnections?.Invoke();
    }

    internal void OnIncrementBytesSent(long bytes)
    {
      IncrementBytesSent?.Invoke(bytes);
    }
  }
}
