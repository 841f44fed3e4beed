/*
 * Recognises a connection whose first four bytes read as one fixed 32-bit value, but throws when
 * asked to take such a connection over.
 */
using System;

namespace SourceCode.SocketService.Streaming
{
  internal sealed class StreamingConnectionTraits : IConnectionTraits
  {
    public int MaxSignatureLength => 4;

    public bool IsMatch(ArraySegment<byte> data)
    {
      return data.GetUInt32(0) == 0x5354524D;
    }

    public void DelegateConnection(ISocket socket, ArraySegment<byte> initialBuffer)
    {
      throw new NotSupportedException();
    }
  }
}
