/*
 * Finds a free loopback port and serves HTTP on it with a background loop that handles one request
 * at a time. For each request the loop records the method, path with query and body before calling
 * the handler, then writes the handler's status and UTF-8 body and closes the response. Tests read
 * Requests to see what reached the server. Dispose closes the listener, which ends the loop.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace SourceCode.JsServiceProvider.Tests;

/// <summary>
/// An HTTP server on a free loopback port that answers with the handler given and keeps each request it received.
/// </summary>
public sealed class LocalHttpServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public LocalHttpServer(Func<HttpListenerRequest, (int Status, string Body)> handler)
    {
        // Port 0 lets the system pick a free port; the probe is stopped at once so HttpListener
        // can bind that number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                using var reader = new StreamReader(context.Request.InputStream);
                // The request is recorded before the handler runs, so even a handler that sleeps
                // leaves its request in the queue.
                Requests.Enqueue((context.Request.HttpMethod, context.Request.Url!.PathAndQuery, await reader.ReadToEndAsync()));
                var (status, body) = handler(context.Request);
                context.Response.StatusCode = status;
                var bytes = System.Text.Encoding.UTF8.GetBytes(body);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
    }

    public int Port { get; }

    public ConcurrentQueue<(string Method, string Path, string Body)> Requests { get; } = new();

    public void Dispose() => _listener.Close();
}
