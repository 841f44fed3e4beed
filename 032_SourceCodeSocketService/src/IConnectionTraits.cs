/*
 * Describes a connection protocol: it checks a connection's first bytes against a signature, then
 * takes over the socket.
 */
namespace SourceCode.SocketService
{
  using System;
  using System.Net.Sockets;

  internal interface IConnectionTraits
  {
    int MaxSignatureLength { get; }

    bool IsMatch(ArraySegment<byte> data);

    void DelegateConnection(ISocket socket, ArraySegment<byte> initialBuffer);
  }
}
