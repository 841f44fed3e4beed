/*
 * Treats connection reset, shutdown and disconnecting as ordinary client departures returning
 * false; every other error returns true, so callers log it.
 */
using System.Net.Sockets;

namespace SourceCode.SocketService
{
    internal static class SocketErrorExceptions
    {
        public static bool IsServerExceptional(this SocketError err)
        {
            switch (err) {
            case SocketError.ConnectionReset:
            case SocketError.Shutdown:
            case SocketError.Disconnecting:
                return false;
            default:
                return true;
            }
        }

    }
}
