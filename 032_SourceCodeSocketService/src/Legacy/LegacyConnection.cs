/*
 * Bytes taken while the connection was recognised sit in _initialBuffer and are consumed before
 * any socket read, so the first header may come partly or wholly from them. Receive runs the loop:
 * a fixed-length header, a payload sized from that header, the session's reply, then the reply
 * header and body written in that order. ReadAsync keeps reading until its buffer is full and
 * reports a close, and Receive logs how the connection ended.
 */
namespace SourceCode.SocketService.Legacy
{
  using System;
  using System.Net.Sockets;
  using System.Threading.Tasks;
  using SourceCode.Hosting.Server.Interfaces;
  using SourceCode.Logging;

  /// <summary>
  /// One client connection: reads a header and its packet, lets the connection's session answer,
  /// writes the answer back, and repeats until the client closes. The session ends with the
  /// connection.
  /// </summary>
  internal sealed class LegacyConnection
  {
    public const string Source = "SourceCode.SocketService.Legacy.LegacyConnection";
    /// <summary>
    /// With EnableETW set, an activity GUID goes before the packet and is not counted in DataSize.
    /// </summary>
    private const int ActivityIdLength = 16;

    private readonly ILogger _logger;
    private readonly ISocket _socket;
    private readonly IServiceMarshalling _serviceMarshalling;
    private readonly IServerMarshaling _serverMarshalling;
    /// <summary>
    /// Shrinks from the front as ReadAsync takes bytes; once its Count is 0 every read goes to the
    /// socket.
    /// </summary>
    private ArraySegment<byte> _initialBuffer;

    public LegacyConnection(ILogger logger, ISocket socket, ArraySegment<byte> initialBuffer, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
    {
      _logger = logger;
      _socket = socket;
      _initialBuffer = initialBuffer;
      _serviceMarshalling = serviceMarshalling;
      _serverMarshalling = serverMarshalling;
    }

    /// <summary>
    /// The caller gets no task to observe, so every failure is caught and logged below.
    /// </summary>
    internal async void Receive()
    {
      LegacySession session = null;
      try
      {
        using (_socket)
        {
          session = new LegacySession(_socket.Identifier, _serviceMarshalling, _serverMarshalling, _serviceMarshalling.GetSessionManagerContext(), _logger);
          var headerData = new byte[LegacyHeader.Length];
          // The loop ends quietly when the client closes before a whole header has arrived.
          while (await ReadAsync(headerData, headerData.Length))
          {
            var header = LegacyHeader.FromByteArray(new ArraySegment<byte>(headerData));
            if (header.HeaderSignature != LegacyHeader.Signature)
            {
              // Returning leaves the using block, which closes the socket; ConnectionClosed is not
              // logged in this case.
              _logger.Log(Source, nameof(Receive), LogMessage.BadHeaderError, _socket.Identifier);
              return;
            }

            // For example, DataSize 100 gives a 100-byte buffer, or 116 bytes with EnableETW set.
            var payload = new byte[header.DataSize + (header.MessageFlags.HasFlag(MarshalMessageFlags.EnableETW) ? ActivityIdLength : 0)];
            if (!await ReadAsync(payload, payload.Length))
            {
              // A close in the middle of a payload ends the loop and is logged as a normal close.
              break;
            }

            var response = await session.HandlePacketAsync(header, payload);
            var responseHeader = response.Item1.ToByteArray().ToByteArray();
            // Each write is awaited before the next, so the body never goes out ahead of its
            // header.
            await WriteAsync(responseHeader);
            await WriteAsync(response.Item2);
          }

          _logger.Log(Source, nameof(Receive), LogMessage.ConnectionClosed, _socket.Identifier);
        }
      }
      catch (Exception ex)
      {
        var sex = ex.GetBaseException() as SocketException;
        // Socket errors that IsServerExceptional rejects are logged as an abort, without the
        // exception.
        if (sex != null && !sex.SocketErrorCode.IsServerExceptional())
        {
          _logger.Log(Source, nameof(Receive), LogMessage.ConnectionAborted, _socket.Identifier);
        }
        else
        {
          _logger.LogError(Source, nameof(Receive), LogMessage.ConnectionError, ex, _socket.Identifier, ex.Message);
        }
      }
      finally
      {
        // Null when the session constructor threw.
        if (session != null)
        {
          session.Dispose();
        }
      }
    }

    /// <summary>
    /// Fills the buffer, first from the bytes read while the connection was recognised; false when
    /// the client closes before it is full.
    /// </summary>
    private async Task<bool> ReadAsync(byte[] buffer, int count)
    {
      // For example, with 5 bytes left and count 16, 5 bytes are copied and 11 are then read from
      // the socket.
      int offset = Math.Min(_initialBuffer.Count, count);
      if (offset > 0)
      {
        Buffer.BlockCopy(_initialBuffer.Array, _initialBuffer.Offset, buffer, 0, offset);
        _initialBuffer = new ArraySegment<byte>(_initialBuffer.Array, _initialBuffer.Offset + offset, _initialBuffer.Count - offset);
      }

      while (offset < count)
      {
        // Each read takes its own pooled args, which goes back to the pool when the read
        // completes.
        int received = await DataSocketAsyncEventArgs.CheckOut().ReadAsync(_socket, buffer, offset, count - offset);
        if (received == 0)
        {
          return false;
        }

        offset += received;
      }

      return true;
    }

    private Task WriteAsync(byte[] buffer)
    {
      return new SocketStream(_socket).WriteAsync(buffer, 0, buffer.Length);
    }
  }
}
