using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SourceCode.SocketService
{
    /// <summary>
    /// Reusable receive or send operation: CheckOut takes one from the pool, and it goes back to
    /// the pool as soon as its operation completes.
    /// </summary>
    internal sealed class DataSocketAsyncEventArgs : SocketAsyncEventArgs
    {
        static readonly ConcurrentBag<DataSocketAsyncEventArgs> _pool = new ConcurrentBag<DataSocketAsyncEventArgs>();

        TaskCompletionSource<int> _completion;

        public static DataSocketAsyncEventArgs CheckOut()
        {
            DataSocketAsyncEventArgs e;
            return _pool.TryTake(out e) ? e : new DataSocketAsyncEventArgs();
        }

        /// <summary>
        /// Completes with the number of bytes read, which is 0 once the peer has closed.
        /// </summary>
        public Task<int> ReadAsync(ISocket socket, byte[] buffer, int offset, int count)
        {
            var completion = Begin(buffer, offset, count);
            if (!socket.ReceiveAsync(this))
                Complete();
            return completion.Task;
        }

        /// <summary>
        /// Completes with the number of bytes sent.
        /// </summary>
        public Task<int> WriteAsync(ISocket socket, byte[] buffer, int offset, int count)
        {
            var completion = Begin(buffer, offset, count);
            if (!socket.SendAsync(this))
                Complete();
            return completion.Task;
        }

        TaskCompletionSource<int> Begin(byte[] buffer, int offset, int count)
        {
            _completion = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            SetBuffer(buffer, offset, count);
            return _completion;
        }

        protected override void OnCompleted(SocketAsyncEventArgs e)
        {
            Complete();
        }

        void Complete()
        {
            var completion = _completion;
            var error = SocketError;
            var transferred = BytesTransferred;

            _completion = null;
            SetBuffer(null, 0, 0);
            _pool.Add(this);

            if (error == SocketError.Success)
                completion.SetResult(transferred);
            else
                completion.SetException(new SocketException((int)error));
        }
    }
}
