/*
 * Three loopback servers that the message bus tests send to and then inspect: SMTP on port 5472,
 * EWS on port 5473 and a notification hub on port 5474. Each one starts listening in its
 * constructor and serves on a background thread, recording what it receives in public lists that
 * the tests read once the send call has returned. Dispose stops the listener, which makes the
 * blocked accept or GetContext throw; the serve loop catches that and ends. The ports are fixed,
 * so only one instance of each server can listen at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SourceCode.MessageBus.Tests
{
    /// <summary>
    /// An SMTP server on this machine that keeps the data of each mail it is given.
    /// </summary>
    public sealed class SmtpServer : IDisposable
    {
        /// <summary>
        /// The port is fixed, so starting a second SmtpServer while one is live fails.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 5472);
        private readonly Thread _thread;
        /// <summary>
        /// Each entry is a mail's DATA, with lines joined by \n and the closing dot line left out.
        /// Lock on the list when reading while a client may still be sending.
        /// </summary>
        public readonly List<string> Mails = new List<string>();

        public SmtpServer()
        {
            // Listening starts before the thread does, so a client can connect as soon as the
            // constructor returns.
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // Clients are served one at a time: the next one is accepted only after this
                    // one sends QUIT or closes.
                    using (var client = _listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream, Encoding.ASCII))
                    using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                    {
                        // The greeting must come first, because the client waits for it before its
                        // first command.
                        writer.WriteLine("220 localhost");
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Commands match in any letter case because the line is upper-cased
                            // first.
                            var command = line.ToUpperInvariant();
                            if (command.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go on");
                                var data = new StringBuilder();
                                // Reading stops at the lone dot, or when the connection closes
                                // mid-mail.
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    data.Append(line).Append('\n');
                                lock (Mails)
                                    Mails.Add(data.ToString());
                                // The reply is sent only after the mail is stored, so by the time
                                // the client's send returns, the mail is already in Mails.
                                writer.WriteLine("250 kept");
                            }
                            else if (command.StartsWith("QUIT"))
                            {
                                writer.WriteLine("221 bye");
                                // The break ends this client, and the outer loop waits for the
                                // next one.
                                break;
                            }
                            else
                                writer.WriteLine("250 ok");
                        }
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            // Stopped before the thread first waited for a client.
            catch (InvalidOperationException) { }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }

    /// <summary>
    /// An Exchange Web Services endpoint on this machine that keeps each SOAP request and answers
    /// with the given response code.
    /// </summary>
    public sealed class EwsServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly List<string> Requests = new List<string>();
        /// <summary>
        /// Set this before a send to make the reply an error. Any value other than NoError gives
        /// ResponseClass Error with a MessageText.
        /// </summary>
        public string ResponseCode = "NoError";

        public EwsServer()
        {
            // Only requests under /EWS/ on this address and port reach the listener.
            _listener.Prefixes.Add("http://127.0.0.1:5473/EWS/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // This blocks until a request arrives, or until Close makes it throw.
                    var context = _listener.GetContext();
                    string request;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        request = reader.ReadToEnd();
                    lock (Requests)
                        Requests.Add(request);
                    var success = ResponseCode == "NoError";
                    // The reply is a CreateItemResponse whose class and code follow ResponseCode,
                    // which is read fresh for each request.
                    var body = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                        + "<m:CreateItemResponse xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\"><m:ResponseMessages>"
                        + "<m:CreateItemResponseMessage ResponseClass=\"" + (success ? "Success" : "Error") + "\">"
                        + (success ? "" : "<m:MessageText>refused</m:MessageText>")
                        + "<m:ResponseCode>" + ResponseCode + "</m:ResponseCode><m:Items /></m:CreateItemResponseMessage>"
                        + "</m:ResponseMessages></m:CreateItemResponse></s:Body></s:Envelope>";
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Closing sends the response, so the caller's request completes.
                    context.Response.Close();
                }
            }
            catch (HttpListenerException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>
    /// A notification hub on this machine that keeps each request (its address, headers and body)
    /// and answers with the given status.
    /// </summary>
    public sealed class HubServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Requests and Bodies grow together, one entry per request, in arrival order.
        /// </summary>
        public readonly List<HttpListenerRequest> Requests = new List<HttpListenerRequest>();
        public readonly List<string> Bodies = new List<string>();
        /// <summary>
        /// It is set after the response has gone, so a test can wait for the first request. It is
        /// never reset here, so later waits return at once.
        /// </summary>
        public readonly ManualResetEventSlim Received = new ManualResetEventSlim();
        /// <summary>
        /// This status is sent for every request until a test changes it.
        /// </summary>
        public int Status = 201;

        public HubServer()
        {
            _listener.Prefixes.Add("http://127.0.0.1:5474/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var context = _listener.GetContext();
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        Bodies.Add(reader.ReadToEnd());
                    Requests.Add(context.Request);
                    context.Response.StatusCode = Status;
                    context.Response.Close();
                    // The event is signalled only once the response is closed, so a woken test
                    // sees both lists already filled.
                    Received.Set();
                }
            }
            catch (HttpListenerException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
