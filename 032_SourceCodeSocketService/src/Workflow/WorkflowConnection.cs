/*
 * Carries one workflow client over a socket using framed messages. Each frame has an 8-byte
 * header, whose first byte is the target and whose bytes 4 to 7 give the payload length, followed
 * by the payload. Reading starts with the bytes already taken from the socket while the connection
 * was being identified, then switches to the socket stream once those are used up. Receive reads
 * frames in a loop and hands each one to WorkflowCommunication until it is cancelled, the stream
 * ends, a header is bad or an error occurs. Sends write a header and payload through a buffered
 * stream and count the bytes sent.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.Logging;
using SourceCode.Workflow.Runtime;

namespace SourceCode.SocketService.Workflow
{
  internal sealed class WorkflowConnection : IK2Connection
  {
    public const string Source = "SourceCode.SocketService.Workflow.WorkflowConnection";
    /// <summary>
    /// Four bytes for the target and four for the payload length.
    /// </summary>
    public const int HeaderLength = 8;
    /// <summary>
    /// Caps a payload at 2^28 bytes (256 MiB); a larger length is treated as a bad header.
    /// </summary>
    public const int MaxSize = 268435456;
    /// <summary>
    /// Targets from 0 to 8 are accepted.
    /// </summary>
    public const byte MaxTarget = 8;

    private readonly ILogger _logger;
    private readonly ISocket _socket;

    private readonly Stream _readStream;
    private readonly Stream _writeStream;
    private readonly CancellationTokenSource _cts;

    private ArraySegment<byte> _initialBuffer;
    /// <summary>
    /// Starts as the reader over the initial buffer and is replaced by the socket stream's
    /// ReadAsync once that buffer is used up.
    /// </summary>
    private Func<byte[], int, int, CancellationToken, Task<int>> _read;

    public SessionData Data { get; private set; }

    public WorkflowConnection(ILogger logger, ISocket socket, ArraySegment<byte> initialBuffer)
    {
      _cts = new CancellationTokenSource();
      Data = new SessionData();
      _logger = logger;
      _socket = socket;
      _initialBuffer = initialBuffer;
      _readStream = new SocketStream(socket);
      // Buffering lets the header and payload leave together on the flush in SendAsync.
      _writeStream = new BufferedStream(_readStream);
      _read = ReadFromInitialBufferAsync;
    }

    /// <summary>
    /// Disposing the socket and cancelling the token together make a pending Receive loop end, and
    /// Receive does not log errors raised after cancellation.
    /// </summary>
    internal void Close()
    {
      _socket.Dispose();
      _cts.Cancel();
      _cts.Cancel();
    }

    public object GetConnectionProperty(string propertyName)
    {
      if (propertyName == "ClientIPAddress")
      {
        // ClientIPAddress is the only property name recognised; any other name returns null.
        return _socket.Identifier;
      }
      return null;
    }

    public void Send(byte[] sendBuffer, byte target)
    {
      if (sendBuffer == null)
      {
        throw new ArgumentNullException(nameof(sendBuffer));
      }
      Send(sendBuffer, target, 0, sendBuffer.Length);
    }

    public void Send(byte[] sendBuffer, byte target, int startPosition, int length)
    {
      // Blocks until the asynchronous send completes, so any failure surfaces wrapped in an
      // AggregateException.
      SendAsync(sendBuffer, target, startPosition, length).Wait();
    }

    public async Task SendAsync(byte[] sendBuffer, byte target, int startPosition, int length)
    {
      var token = _cts.Token;
      // The target is widened to four bytes so the header is 8 bytes long, matching HeaderLength
      // on the receiving side.
      await _writeStream.WriteAsync(BitConverter.GetBytes((uint)target), 0, 4, token);
      await _writeStream.WriteAsync(BitConverter.GetBytes(length), 0, 4, token);
      await _writeStream.WriteAsync(sendBuffer, startPosition, length, token);
      await _writeStream.FlushAsync(token);
      // Only the payload length is counted, not the 8 header bytes.
      WorkflowRendezvous.Instance.WorkflowCommunication.OnIncrementBytesSent(length);
    }

    /// <summary>
    /// Called without being awaited, so every exception is caught inside and the finally block
    /// still reports the closed connection.
    /// </summary>
    internal async void Receive(object state)
    {
      var comm = (WorkflowCommunication)state;
      try
      {
        using (_cts)
        using (_socket)
        {
          var token = _cts.Token;
          var header = new byte[HeaderLength];
          var data = new byte[0];
          // A single offset serves both the header and the payload, and it is reset to 0 after
          // each completes. For example, reads of 3 and then 5 bytes fill the header.
          int offset = 0;
          while (!_cts.IsCancellationRequested)
          {
            int remaining = header.Length - offset;
            int received = await _read(header, offset, remaining, token);
            offset += received;
            if (offset == HeaderLength)
            {
              offset = 0;
              byte target = header[0];
              uint length = BitConverter.ToUInt32(header, 4);
              // For example, a length of 0x10000001 exceeds MaxSize, so the header is logged and
              // the method returns, which disposes the socket.
              if (target > MaxTarget || length > MaxSize)
              {
                _logger.Log(Source, nameof(Receive), LogMessage.BadHeaderError, _socket.Identifier);
                return;
              }
              // Each frame gets a new array because the array is handed over in OnReceive. A zero
              // length is delivered as an empty array after one zero-byte read.
              data = new byte[(int)length];
              while (!_cts.IsCancellationRequested)
              {
                remaining = (int)length - offset;
                received = await _read(data, offset, remaining, token);
                offset += received;
                if (offset == length)
                {
                  offset = 0;
                  comm.OnReceive(this, target, data);
                  break;
                }
                // Zero bytes before the payload is complete means the peer has closed, so the
                // connection ends.
                if (received == 0)
                {
                  return;
                }
              }
            }
            else if (received == 0)
            {
              // Zero bytes with the header incomplete means the stream has ended.
              return;
            }
          }
        }
      }
      catch (Exception x)
      {
        // Errors that follow a cancellation come from Close tearing down the socket and are not
        // logged.
        if (!_cts.IsCancellationRequested)
        {
          _logger.LogError(Source, nameof(Receive), LogMessage.ConnectionError, x, _socket.Identifier, x.Message);
        }
      }
      finally
      {
        // Runs on every exit path, so each Receive lowers the concurrent connection count exactly
        // once.
        comm.OnDecrementConcurrentConnections();
      }
    }

    private Task<int> ReadFromInitialBufferAsync(byte[] target, int offset, int count, CancellationToken cts)
    {
      // The space left is taken from target.Length, which equals count in every call from Receive.
      int remaining = target.Length - offset;
      int length = Math.Min(_initialBuffer.Count, remaining);
      Buffer.BlockCopy(_initialBuffer.Array, _initialBuffer.Offset, target, offset, length);
      // For example, an 8-byte initial buffer read into an empty header copies all 8 bytes and
      // leaves a count of 0, which triggers the switch below.
      _initialBuffer = new ArraySegment<byte>(_initialBuffer.Array, _initialBuffer.Offset + length, _initialBuffer.Count - length);
      if (_initialBuffer.Count == 0)
      {
        _initialBuffer = default;
        // From here on every read goes to the socket stream.
        _read = _readStream.ReadAsync;
      }
      return Task.FromResult(length);
    }
  }
}
