using System;
using System.Net.Sockets;
using SourceCode.Install.Logging;
using SourceCode.Install.Web;

namespace SourceCode.Install.IO
{
    public static class PortHelper
    {
        /// <summary>
        ///  This method is a convenience function for calling the full method specifying the local machine.
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public static bool IsPortFree(int port)
        {
            // Checks the port on this machine by its machine name.
            return (IsPortFree(System.Environment.MachineName, port));
        }

        /// <summary>
        /// Checks to see if a particular port is free.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        public static bool IsPortFree(string host, int port)
        {
            // A port counts as free only when the connection is refused and Helper.IsSiteUsingPort
            // reports no site on it. A successful connect, or any other socket error such as a
            // timeout or an unknown host, returns false.
            Log.Write($"Check if port is open: {port}");
            var portFree = false;
            using (var socket = new TcpClient())
            {
                try
                {
                    socket.Connect(host, port);
                    if(socket.Connected)
                    {
                        Log.Write("Can connect to port on TCP");
                        return false;
                    }
                    else
                    {
                        return !Helper.IsSiteUsingPort(port);
                    }
                }
                catch (SocketException ex)
                {
                    // 10061 is the Winsock code for connection refused.
                    if (ex.ErrorCode == 10061)
                    {
                        // Connection refused, so this port must be free 
                        // but it could be a site that's down and does not mean we should install there.
                        // we need to check if IIS is hosting a site there.
                        return !Helper.IsSiteUsingPort(port); 
                    }
                    portFree = false;
                }
                catch (Exception)
                {
                    Log.Write("Unable to detect if port is in use.");
                    portFree = false;
                }
            }
            return portFree;
        }
    }
}
