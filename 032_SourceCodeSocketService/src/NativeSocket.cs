/*
 * Adapts a System.Net socket to ISocket: the identifier is worked out once in the constructor, and
 * every other member forwards straight to the wrapped socket.
 */
using System.Net;
using System.Net.Sockets;

namespace SourceCode.SocketService
{
    /// <summary>
    /// ISocket over a System.Net.Sockets.Socket. The identifier is the peer's endpoint, with
    /// IPv4-mapped addresses shown as IPv4, or the local endpoint for a listener.
    /// </summary>
    internal sealed class NativeSocket : ISocket
    {
        readonly Socket _socket;

        public NativeSocket(Socket socket)
        {
            _socket = socket;
            // Chosen once: a connected socket names its peer, while an unconnected one, such as a
            // listener, names its local endpoint; an endpoint that is not an IPEndPoint gives
            // "(Unknown)".
            var endPoint = (socket.Connected ? socket.RemoteEndPoint : socket.LocalEndPoint) as IPEndPoint;
            Identifier = endPoint == null ? "(Unknown)" : new IPEndPoint(endPoint.Address.TryMapToIPv4(), endPoint.Port).ToString();
        }

        public string Identifier { get; }

        public bool IsConnected => _socket.Connected;

        public int ReceiveTimeout
        {
            get { return _socket.ReceiveTimeout; }
            set { _socket.ReceiveTimeout = value; }
        }

        public int SendTimeout
        {
            get { return _socket.SendTimeout; }
            set { _socket.SendTimeout = value; }
        }

        public bool NoDelay
        {
            get { return _socket.NoDelay; }
            set { _socket.NoDelay = value; }
        }

        public bool AcceptAsync(AcceptSocketAsyncEventArgs e) => _socket.AcceptAsync(e);

        public bool ReceiveAsync(DataSocketAsyncEventArgs e) => _socket.ReceiveAsync(e);

        public bool SendAsync(DataSocketAsyncEventArgs e) => _socket.SendAsync(e);

        public void Shutdown(SocketShutdown how) => _socket.Shutdown(how);

        public void Close(int timeout) => _socket.Close(timeout);

        public void Dispose() => _socket.Dispose();
    }
}
