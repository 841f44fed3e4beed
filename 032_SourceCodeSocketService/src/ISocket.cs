/*
 * Wraps a socket behind an interface so connections can be accepted, read and written
 * asynchronously with custom event-args types, then shut down and closed with a timeout.
 */
namespace SourceCode.SocketService
{
  using System;
  using System.Net.Sockets;

  internal interface ISocket : IDisposable
  {
    string Identifier { get; }

    bool IsConnected { get; }

    int ReceiveTimeout { get; set; }

    int SendTimeout { get; set; }

    bool NoDelay { get; set; }

    bool AcceptAsync(AcceptSocketAsyncEventArgs e);

    bool ReceiveAsync(DataSocketAsyncEventArgs e);

    bool SendAsync(DataSocketAsyncEventArgs e);

    void Shutdown(SocketShutdown how);

    void Close(int timeout);
  }
}
