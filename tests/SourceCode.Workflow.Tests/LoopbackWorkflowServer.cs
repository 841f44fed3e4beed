/*
 * Runs one accept-and-serve loop on a background thread over a single TCP connection. Each message
 * is framed as a four-byte target and a four-byte body length, followed by the body. Target 5 gets
 * handshake data; any other message is dispatched to the handler registered with On, chosen by the
 * name read from its archive. Replies go back as target 1, or as target 0 with the exception text
 * when the handler throws or no handler exists. Handlers are looked up only when a call arrives,
 * and any failure that ends the loop is kept in Failure.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SourceCode.Workflow.Runtime;

namespace SourceCode.Workflow.Tests
{
    /// <summary>
    /// A test-local workflow server on 127.0.0.1: it takes one connection, answers the handshake
    /// with protocol version 50, and hands each function call (the name read off, the archive
    /// placed on its arguments) to the test, which writes the answer or throws to send an error.
    /// </summary>
    internal sealed class LoopbackWorkflowServer : IDisposable
    {
        public const sbyte Version = 50;
        /// <summary>
        /// Set this before the client connects to see how it treats an older server; the handshake
        /// reports it in place of Version.
        /// </summary>
        public sbyte HandshakeVersion = Version;
        private readonly TcpListener _listener;
        private readonly Thread _thread;
        private readonly Dictionary<string, Func<ArchiveX, ArchiveX>> _functions = new Dictionary<string, Func<ArchiveX, ArchiveX>>();
        public readonly List<string> Calls = new List<string>();
        public Exception Failure;

        public LoopbackWorkflowServer()
        {
            // Port 0 lets the operating system pick a free port, which Port then reports.
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// A later call with the same name replaces the earlier handler.
        /// </summary>
        public void On(string function, Func<ArchiveX, ArchiveX> answer) => _functions[function] = answer;

        /// <summary>
        /// Every answer starts with the version stamp, and handlers append their fields after it.
        /// </summary>
        public static ArchiveX Answer()
        {
            var ar = new ArchiveX();
            ar.AddVersion(Version);
            return ar;
        }

        private void Serve()
        {
            try
            {
                using (TcpClient client = _listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    // After ten seconds of silence a read throws, ending the loop through Failure
                    // instead of hanging the test.
                    client.ReceiveTimeout = 10000;
                    while (true)
                    {
                        byte[] header = Read(stream, 8);
                        // A null header means the client closed the connection, which ends serving
                        // without a failure.
                        if (header == null)
                            return;
                        byte target = header[0];
                        // Only the first header byte is used as the target, and bytes 4 to 7 give
                        // the body length.
                        byte[] body = Read(stream, (int)BitConverter.ToUInt32(header, 4));
                        var request = new ArchiveX(body);
                        if (target == 5)
                        {
                            // Handshake: version, language char, server name, fallback, domain.
                            var info = new ArchiveX();
                            info.AddVersion(HandshakeVersion);
                            info.AddChar((char)Version);
                            info.AddString("loopback");
                            info.AddBool(true);
                            info.AddBool(false);
                            info.Update();
                            Write(stream, 5, info.GetBytes());
                            continue;
                        }
                        // A call's archive begins with the function name, and the handler reads
                        // the arguments that follow from the same archive.
                        string name = request.GetString();
                        Calls.Add(name);
                        try
                        {
                            ArchiveX answer = _functions[name](request);
                            answer.Update();
                            Write(stream, 1, answer.GetBytes());
                        }
                        catch (Exception x)
                        {
                            // The error frame carries the message as UTF-16 text. A missing
                            // handler's lookup error also lands here.
                            Write(stream, 0, Encoding.Unicode.GetBytes(x.Message));
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Failure = x;
            }
        }

        /// <summary>
        /// Loops because a stream read may return fewer bytes than asked for. Returns null only
        /// when the peer closes before the full length arrives.
        /// </summary>
        private static byte[] Read(NetworkStream stream, int length)
        {
            var buffer = new byte[length];
            int done = 0;
            while (done < length)
            {
                int n = stream.Read(buffer, done, length - done);
                if (n == 0)
                    return null;
                done += n;
            }
            return buffer;
        }

        /// <summary>
        /// Frames the reply as target then length, four bytes each from BitConverter, followed by
        /// the body.
        /// </summary>
        private static void Write(NetworkStream stream, uint target, byte[] body)
        {
            stream.Write(BitConverter.GetBytes(target), 0, 4);
            stream.Write(BitConverter.GetBytes((uint)body.Length), 0, 4);
            stream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// A user as the server writes it at version 50, with no managed lists.
        /// </summary>
        public static void WriteUser(ArchiveX ar, string fqn, string name)
        {
            // The client reads these fields back in this exact sequence, so inserting or
            // reordering one shifts every later read.
            ar.AddBool(true);
            ar.AddString("K2");
            ar.AddString(name);
            ar.AddString(string.Empty);
            ar.AddString(name + "@example.test");
            ar.AddString(string.Empty);
            ar.AddBool(false);
            ar.AddInt32(0);
            ar.AddString(fqn);
            ar.AddBool(false);
            ar.AddInt32(0);
            ar.AddString(name);
            ar.AddInt32(7);
        }

        public void Dispose()
        {
            // Stopping the listener does not close an accepted connection; the serving thread ends
            // when the client disconnects or a read times out.
            _listener.Stop();
        }
    }
}
