/*
 * Local network servers and a host context that let the mail senders run without real services.
 * SmtpStandIn speaks just enough SMTP to accept mail and keeps each message's data. HttpStandIn
 * records every request and answers from a queue the test fills in advance. HostContext installs
 * itself as the static HostServerContext.Current and hands out a fixed unsigned token. Each serves
 * on a background thread or global state until Dispose stops the listener or clears the context,
 * so tests must dispose them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.MessageBus;

namespace SourceCode.Workflow.Execution.Tests
{
    /// <summary>
    /// An SMTP server on this machine (port 5485) that keeps the data of each mail it is given.
    /// </summary>
    public sealed class SmtpStandIn : IDisposable
    {
        /// <summary>
        /// The port is fixed, so only one SmtpStandIn can be listening at a time; a second one
        /// fails in Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 5485);
        /// <summary>
        /// Mails is written under its own lock from the server thread, so readers should lock it
        /// too.
        /// </summary>
        public readonly List<string> Mails = new List<string>();

        public SmtpStandIn()
        {
            _listener.Start();
            // The background thread does not keep the test process alive, and it ends when Dispose
            // stops the listener.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // Clients are served one at a time; the next connection is accepted only after
                    // QUIT or after the client closes.
                    using (var client = _listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream, Encoding.ASCII))
                    using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                    {
                        writer.WriteLine("220 localhost");
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Commands are upper-cased first, so "data" and "DATA" are treated the
                            // same.
                            var command = line.ToUpperInvariant();
                            if (command.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go on");
                                var data = new StringBuilder();
                                // Message lines are collected until a line holding only "."; each
                                // is kept with "\n" in place of the CRLF it arrived with.
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    data.Append(line).Append('\n');
                                lock (Mails)
                                    Mails.Add(data.ToString());
                                writer.WriteLine("250 kept");
                            }
                            else if (command.StartsWith("QUIT"))
                            {
                                writer.WriteLine("221 bye");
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
            catch (InvalidOperationException) { }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }

    /// <summary>
    /// An HTTP service on this machine that keeps each request ("METHOD path body") and answers
    /// with the next queued status and body, else 202 with a draft's id.
    /// </summary>
    public sealed class HttpStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly List<string> Requests = new List<string>();
        /// <summary>
        /// Tests enqueue (status, body) pairs before the request is made; each request takes the
        /// next one.
        /// </summary>
        public readonly Queue<Tuple<int, string>> Answers = new Queue<Tuple<int, string>>();

        public HttpStandIn(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // Requests are handled one at a time on this thread, and GetContext blocks
                    // until the next one arrives.
                    var context = _listener.GetContext();
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        lock (Requests)
                            Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
                    // When nothing is queued, the answer is 202 with a JSON body whose id is
                    // "draft1".
                    var answer = Answers.Count > 0 ? Answers.Dequeue() : Tuple.Create(202, "{\"id\":\"draft1\"}");
                    var bytes = Encoding.UTF8.GetBytes(answer.Item2);
                    context.Response.StatusCode = answer.Item1;
                    // A body starting with "<" is sent as XML, which covers the SOAP answers built
                    // by EwsAnswer; anything else is sent as JSON.
                    context.Response.ContentType = answer.Item2.StartsWith("<") ? "text/xml; charset=utf-8" : "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
            catch (HttpListenerException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext throw, which the catches in Serve turn into
            // the thread's end.
            _listener.Close();
        }

        /// <summary>
        /// An EWS answer with the response code.
        /// </summary>
        public static string EwsAnswer(string responseCode)
        {
            // The response class is "Success" only for "NoError"; any other code, for example "X",
            // gives ResponseClass "Error" with that code.
            return "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                + "<m:CreateItemResponse xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\"><m:ResponseMessages>"
                + "<m:CreateItemResponseMessage ResponseClass=\"" + (responseCode == "NoError" ? "Success" : "Error") + "\">"
                + "<m:ResponseCode>" + responseCode + "</m:ResponseCode></m:CreateItemResponseMessage>"
                + "</m:ResponseMessages></m:CreateItemResponse></s:Body></s:Envelope>";
        }
    }

    /// <summary>
    /// The host server as the mail senders ask it for services: its token factory hands out the
    /// given token; its host configuration is empty.
    /// </summary>
    public sealed class HostContext : ITokenFactory, IDisposable
    {
        private readonly string _token;

        public HostContext(string tokenClaims)
        {
            // The token is an unsigned JWT: an "alg":"none" header, the given claims, and an empty
            // signature after the final dot.
            _token = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(tokenClaims) + ".";
            // GetHostedService returns this object only when asked for ITokenFactory, so the
            // senders get their token from GetAccessToken below; every other call returns null.
            Marshalling = Fake<IServiceMarshalling>.Create((name, args) =>
            {
                switch (name)
                {
                    case "GetHostedService": return typeof(ITokenFactory).Equals(args[0]) ? this : null;
                    case "GetSecurityManagerContext": return Fake<ISecurityManager>.Create();
                    default: return null;
                }
            });
            // HostServerContext.Current is static, so this context is visible to all code in the
            // process until Dispose sets it back to null.
            HostServerContext.Current = Fake<IServerContext>.Create((name, args) => name == "GetService" && typeof(IServiceMarshalling).Equals(args[0]) ? Marshalling : null);
        }

        public IServiceMarshalling Marshalling { get; private set; }

        public string GetAccessToken(string resource, string audience)
        {
            return _token;
        }

        public string GetAccessToken(string resource, string audience, out DateTime tokenExpirationTime)
        {
            // The reported expiry is always one hour from now, whatever the claims say.
            tokenExpirationTime = DateTime.UtcNow.AddHours(1);
            return _token;
        }

        public bool IsResourceAppOnly(string resource)
        {
            return true;
        }

        private static string Base64Url(string text)
        {
            // Standard base64 is made URL-safe by dropping "=" padding and swapping "+" and "/";
            // for example "a" becomes "YQ==" and then "YQ".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public void Dispose()
        {
            HostServerContext.Current = null;
        }
    }
}
