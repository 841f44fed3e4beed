/*
 * Accepts TCP connections on one listening socket and hands each to the first registered traits
 * object that recognises the connection's opening bytes. Start runs an accept loop and queues each
 * socket to the thread pool, where Accept holds it until the shared server-started event is
 * signalled, reads exactly the largest registered signature length, and offers those bytes to each
 * traits in registration order. Dispose cancels the loop and closes the listener. HandleException
 * stays quiet about cancellation after a stop and about ordinary client disconnects.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using SourceCode.Logging;

namespace SourceCode.SocketService
{
    internal sealed class AsyncSocketManager : IDisposable
    {
        const string Source = "SourceCode.SocketService.AsyncSocketManager";
        
        /// <summary>
        /// Cap on connections that may block in Accept waiting for the server to report it is
        /// running.
        /// </summary>
        const int MaximumWaitingConnections = 100;

        /// <summary>
        /// Cancellation source of the active accept loop; swapped atomically so a new Start or
        /// Dispose cancels the previous loop, and read by HandleException to tell an intended stop
        /// from a failure.
        /// </summary>
        volatile CancellationTokenSource _stop;
        readonly ILogger _logger;
        readonly ISocket _listener;
        readonly List<IConnectionTraits> _registeredTraits;
        /// <summary>
        /// Largest MaxSignatureLength registered so far, e.g. traits of 4 and 12 bytes give 12;
        /// every connection reads this many bytes before matching.
        /// </summary>
        int _maxSize;
        readonly ManualResetEvent _serverStarted;
        volatile int _waitingConnections;
        /// <summary>
        /// Once one connection has seen the event, later connections skip the wait and the counter
        /// entirely.
        /// </summary>
        bool _isServerStarted;

        public AsyncSocketManager(ILogger logger, ISocket listener, ManualResetEvent serverRunning)
        {
            _logger = logger;
            _listener = listener;
            _registeredTraits = new List<IConnectionTraits>();
            _serverStarted = serverRunning;
        }

        public void Register(IConnectionTraits traits)
        {
            _registeredTraits.Add(traits);
            _maxSize = Math.Max(_maxSize, traits.MaxSignatureLength);
        }

        public async void Start()
        {
            using (var stop = new CancellationTokenSource())
            {
                var stopToken = stop.Token;
                // Publishing the new source and cancelling any earlier one leaves only one accept
                // loop running.
                CancellationTokenSource prev = Interlocked.Exchange(ref _stop, stop);
                if (prev != null)
                    prev.Cancel();

                while (!stop.IsCancellationRequested)
                {
                    // Used in the log when the accept itself fails and no socket identifier exists
                    // yet.
                    string identifier = "(Listener)";
                    try
                    {
                        var socket = await AcceptSocketAsyncEventArgs.CheckOut().AcceptAsync(_listener);
                        identifier = socket.Identifier;

                        // Handing off keeps the loop accepting while Accept blocks on startup or
                        // waits for signature bytes.
                        ThreadPool.QueueUserWorkItem(Accept, socket);
                    }
                    catch (Exception ex)
                    {
                        HandleException(identifier, ex);
                    }
                }
            }
        }

        public async void Accept(object socketObject)
        {
            string identifier = "(Unknown)";
            ISocket socket = null;
            try
            {
                socket = (ISocket)socketObject;
                identifier = socket.Identifier;

                if (!_isServerStarted)
                {
                    // E.g. with 100 already waiting, the 101st is disposed at once and logged as
                    // rejected.
                    if (Interlocked.Increment(ref _waitingConnections) > MaximumWaitingConnections)
                    {
                        socket.Dispose();
                        _logger.Log(Source, nameof(Accept), LogMessage.ConnectionRejected, identifier);
                        return;
                    }

                    _logger.Log(Source, nameof(Accept), LogMessage.ConnectionWaiting, identifier);

                    // A timeout throws, and the catch below disposes the socket and logs the
                    // error.
                    if (!_serverStarted.WaitOne(TimeSpan.FromMinutes(10)))
                        throw new TimeoutException(Properties.Resources.ServerFailedToStart);

                    _isServerStarted = true;
                }

                _logger.Log(Source, nameof(Accept), LogMessage.ConnectionOpened, identifier);

                var size = _maxSize;
                var i = 0;
                var data = new byte[size];
                // One read may return fewer bytes than asked, so reading repeats until the
                // signature is complete, e.g. 12 wanted, 5 read, then 7 remain at index 5.
                while (size > 0)
                {
                    var newBytes = await DataSocketAsyncEventArgs.CheckOut().ReadAsync(socket, data, i, size);
                    // Zero bytes means the peer closed before sending a full signature, so the
                    // socket is dropped without logging.
                    if (newBytes == 0)
                    {
                        socket.Dispose();
                        return;
                    }

                    i += newBytes;
                    size -= newBytes;
                }

                var seg = new ArraySegment<byte>(data);
                
                foreach (var connectionTraits in _registeredTraits)
                {
                    if (connectionTraits.IsMatch(seg))
                    {
                        // The matching traits takes over the socket along with the bytes already
                        // read from it.
                        connectionTraits.DelegateConnection(socket, seg);
                        return;
                    }
                }

                _logger.Log(Source, nameof(Accept), LogMessage.UnknownConnectionOpened, identifier);
                socket.Dispose();
            }
            catch (Exception ex)
            {
                // A failing dispose is ignored so the original exception still reaches the log.
                try
                {
                    if (socket != null)
                        socket.Dispose();
                }
                catch { }
                HandleException(identifier, ex);
            }
        }

        void HandleException(string identifier, Exception ex)
        {
            ex = ex.GetBaseException() ?? ex;

            var oex = ex as OperationCanceledException;
            var stop = _stop;
            // Cancellation is silent only after Dispose cleared the source or a stop was
            // requested.
            if (oex != null && (stop == null || stop.IsCancellationRequested))
                return;

            var sex = ex as SocketException;
            // Non-socket exceptions are always logged; socket errors only when IsServerExceptional
            // says so.
            if (sex == null || sex.SocketErrorCode.IsServerExceptional())
            {
                _logger.LogError(Source, nameof(Accept), LogMessage.ConnectionError, ex, identifier, ex.Message);
            }
        }

        public void Dispose()
        {
            CancellationTokenSource prev = Interlocked.Exchange(ref _stop, null);
            if (prev != null)
                prev.Cancel();
            // Closing the listener ends the pending accept and frees the port.
            _listener.Dispose();
        }
    }
}
