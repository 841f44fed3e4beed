using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SourceCode.SocketService
{
    /// <summary>
    /// Reusable accept operation: CheckOut takes one from the pool, and it goes back to the pool
    /// as soon as its accept completes.
    /// </summary>
    internal sealed class AcceptSocketAsyncEventArgs : SocketAsyncEventArgs
    {
        static readonly ConcurrentBag<AcceptSocketAsyncEventArgs> _pool = new ConcurrentBag<AcceptSocketAsyncEventArgs>();

        TaskCompletionSource<ISocket> _completion;

        public static AcceptSocketAsyncEventArgs CheckOut()
        {
            AcceptSocketAsyncEventArgs e;
            return _pool.TryTake(out e) ? e : new AcceptSocketAsyncEventArgs();
        }

        /// <summary>
        /// Completes with the accepted socket, or faults with the SocketException of a failed
        /// accept.
        /// </summary>
        public Task<ISocket> AcceptAsync(ISocket listener)
        {
            var completion = new TaskCompletionSource<ISocket>(TaskCreationOptions.RunContinuationsAsynchronously);
            _completion = completion;
            if (!listener.AcceptAsync(this))
                Complete();
            return completion.Task;
        }

        protected override void OnCompleted(SocketAsyncEventArgs e)
        {
            Complete();
        }

        void Complete()
        {
            var completion = _completion;
            var error = SocketError;
            var socket = AcceptSocket;

            _completion = null;
            AcceptSocket = null;
            _pool.Add(this);

            if (error == SocketError.Success)
                completion.SetResult(new NativeSocket(socket));
            else
                completion.SetException(new SocketException((int)error));
        }
    }
}
