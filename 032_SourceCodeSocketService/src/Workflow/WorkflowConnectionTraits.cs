/*
 * Decides whether a new connection's first bytes look like a workflow frame header. If they do, it
 * hands the socket, together with the bytes already read, to a new WorkflowConnection through the
 * rendezvous.
 */
using System;
using SourceCode.Logging;
using SourceCode.Workflow.Runtime;

namespace SourceCode.SocketService.Workflow
{
  internal sealed class WorkflowConnectionTraits : IConnectionTraits
  {
    private readonly ILogger _logger;
    private const string Source = "SourceCode.SocketService.Workflow.WorkflowConnection";

    public int MaxSignatureLength => WorkflowConnection.HeaderLength;

    public WorkflowConnectionTraits() { }

    public WorkflowConnectionTraits(ILogger logger)
    {
      _logger = logger;
    }

    public bool IsMatch(ArraySegment<byte> data)
    {
      // Applies the same target limit that WorkflowConnection.Receive enforces on the first byte.
      if (data.Array[data.Offset] > WorkflowConnection.MaxTarget)
      {
        return false;
      }
      // Bytes 4 to 7, read as the payload length, must not exceed MaxSize, which mirrors the check
      // in Receive.
      return data.GetUInt32(4) <= WorkflowConnection.MaxSize;
    }

    public void DelegateConnection(ISocket socket, ArraySegment<byte> initialBuffer)
    {
      _logger.Log(Source, nameof(DelegateConnection), LogMessage.WorkflowConnectionOpened, socket.Identifier);
      // Turns off Nagle's algorithm so small frames are sent without delay.
      socket.NoDelay = true;
      WorkflowRendezvous.Instance.Connect(new WorkflowConnection(_logger, socket, initialBuffer));
    }
  }
}
