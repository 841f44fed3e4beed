/*
 * Lets Stream-based code read and write a socket. Each read or write checks out a
 * DataSocketAsyncEventArgs and runs one receive or send through it, the synchronous members block
 * on the asynchronous ones, and the length, position and seek members throw because the stream has
 * no position.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.SocketService
{
  /// <summary>
  /// A stream over a connected socket: reads return what one receive gives (0 once the peer has
  /// closed), writes send the whole buffer. It does not seek.
  /// </summary>
  internal sealed class SocketStream : Stream
  {
    private readonly ISocket _socket;

    public SocketStream(ISocket socket)
    {
      _socket = socket ?? throw new ArgumentNullException(nameof(socket));
    }

    public override bool CanRead => true;

    public override bool CanSeek => false;

    public override bool CanWrite => true;

    public override long Length => throw new NotSupportedException();

    public override long Position
    {
      get => throw new NotSupportedException();
      set => throw new NotSupportedException();
    }

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
      // Cancellation is checked only before the receive starts, so a receive already under way is
      // not cancelled.
      cancellationToken.ThrowIfCancellationRequested();
      return DataSocketAsyncEventArgs.CheckOut().ReadAsync(_socket, buffer, offset, count);
    }

    public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
      int end = offset + count;
      // Loops because one send may write fewer bytes than asked: for count 10000, if the first
      // send writes 8192, the next call sends the remaining 1808 starting at offset plus 8192.
      while (offset < end)
      {
        cancellationToken.ThrowIfCancellationRequested();
        offset += await DataSocketAsyncEventArgs.CheckOut().WriteAsync(_socket, buffer, offset, end - offset);
      }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      // GetResult blocks the caller and rethrows the original exception rather than an
      // AggregateException.
      return ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      WriteAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Nothing is buffered, so there is nothing to flush.
    /// </summary>
    public override Task FlushAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public override void Flush()
    {
    }

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

    public override void SetLength(long value) => throw new NotSupportedException();
  }
}
