/*
 * Probes an SMTP server and reports what it supports as SmtpCapabilities flags. The public
 * Validate splits "name:port", then the private Validate resolves the name, connects through
 * TryAllAddresses, tries SSL first and falls back to plain on failure, checks the 220 greeting,
 * sends EHLO and parses the reply, and upgrades with STARTTLS when offered. TryAllAddresses runs
 * Clientconnect on a separate thread with a timeout, and the two exchange the address, port,
 * client, result and error through static fields. Those fields and the per-address cache live for
 * the whole process and are shared by every call.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// Provides functionality for validating an SMTP server.
    /// </summary>
    public static class SmtpValidator
    {
        /// <summary>
        /// Address the connect thread dials; TryAllAddresses sets it before starting the thread.
        /// </summary>
        private static string _addr;
        /// <summary>
        /// Client created by Clientconnect and handed back by TryAllAddresses to the caller, whose
        /// using block disposes it.
        /// </summary>
        private static TcpClient _client;
       
        /// <summary>
        /// Remembers per address string whether a connection worked ("connect") or not
        /// ("notConnect"), across all calls in the process.
        /// </summary>
        private static readonly Dictionary<string, string> AddressList = new Dictionary<string, string>();
        /// <summary>
        /// Timeout in seconds; TryAllAddresses multiplies it by 1000 for Thread.Join.
        /// </summary>
        public static int TcpTimeOut = 60;
        /// <summary>
        /// Set true only by a successful Clientconnect; TryAllAddresses resets it to false before
        /// its attempts.
        /// </summary>
        private static bool _connected;
        /// <summary>
        /// Last connection exception, wrapped and thrown by TryAllAddresses when no address
        /// connects.
        /// </summary>
        private static Exception _exc;
        private static int _port;

        /// <summary>
        /// Validates the specified host.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <returns></returns>
        public static SmtpCapabilities Validate(string host, out bool useSSL)
        {
            SC_Trace.Write("Starting SmtpCapabilities Validate}");
            if (string.IsNullOrEmpty("host"))
                throw new ArgumentOutOfRangeException("host");

            // Port 25 is used when no colon is given; "mail.example:587" gives name "mail.example"
            // and port 587.
            int port = 25;
            string name;
            string[] portSplit = host.Split(':');
            if (portSplit.Length == 1)
                name = portSplit[0];
            else
            {
                name = portSplit[0];
                try
                {
                    port = int.Parse(portSplit[1]);
                }
                catch (Exception ex)
                {
                    // A port that int.Parse rejects, such as "mail.example:abc", surfaces as
                    // ArgumentOutOfRangeException wrapping the parse error.
                    throw new ArgumentOutOfRangeException(ex.Message, ex);
                }
            }

            // The first attempt always uses direct SSL; the private Validate clears the flag and
            // retries plain on a failed handshake, so the out value tells the caller which mode
            // worked.
            useSSL = true;
            return Validate(host, SmtpCapabilities.None, port, name, ref useSSL);
        }

        /// <summary>
        /// Runs on the worker thread started by TryAllAddresses, using _addr and _port; it makes a
        /// new TcpClient for every attempt.
        /// </summary>
        private static void Clientconnect()
        {
            SC_Trace.Write("Starting Clientconnect with address:" + _addr);
            _client = new TcpClient();

            try
            {
                _client.Connect(_addr, _port);
                _connected = true;
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Clientconnect() Exception: " + ex.Message);
                _exc = ex;
            }
        }

        /// <summary>
        /// Reads a multi-line EHLO reply where "250-" lines continue and a "250 " line ends it. The
        /// first line, which echoes the server name, is not stored.
        /// </summary>
        private static HashSet<string> ParseEHLO(StreamReader reader)
        {
            string response = reader.ReadLine();
            string[] tag;
            if (response.StartsWith("250-"))
            {
                HashSet<string> capabilities = new HashSet<string>();
                while ((response = reader.ReadLine()).StartsWith("250-"))
                {
                    // A line with parameters is split into "KEYWORD param" pairs, so "250-AUTH
                    // NTLM LOGIN" yields "AUTH NTLM" and "AUTH LOGIN"; the bare keyword is not
                    // stored on its own.
                    string[] values = response.Substring(4).Split(' ');
                    if (values.Length == 1)
                    {
                        capabilities.Add(response.Substring(4));
                    }
                    else
                    {
                        for (int i = 1; i < values.Length; i++)
                            capabilities.Add(string.Format("{0} {1}", values[0], values[i]));
                    }
                }
                // The final "250 " line is added whole, without the per-parameter split.
                capabilities.Add(response.Substring(4));
                return capabilities;
            }
            else if (response.StartsWith("250 "))
            {
                // A one-line "250 " reply yields an empty set, so no capability flags follow from
                // it.
                return new HashSet<string>();
            }
            else
            {
                tag = Tag(response);
                // Any other reply code is thrown as a WebException whose status is the numeric
                // SMTP code cast to WebExceptionStatus.
                throw new WebException(tag[1], (WebExceptionStatus)int.Parse(tag[0]));
            }
        }

        private static string[] Tag(string line)
        {
            // Splits at the first space only, so "220 mail ready" gives ["220", "mail ready"].
            return line.Split(new char[] { ' ' }, 2);
        }

        private static TcpClient TryAllAddresses(IEnumerable<IPAddress> addresses, int port)
        {
            SC_Trace.Write("Starting TryAllAdresses()");
            _connected = false;
            // A Thread can be started only once, so a stopped thread is replaced before each
            // further attempt.
            Thread clientThread = new Thread(new ThreadStart(Clientconnect)) { IsBackground = false };

            foreach (IPAddress address in addresses)
            {
                if (clientThread.ThreadState == ThreadState.Stopped)
                {
                    clientThread = new Thread(new ThreadStart(Clientconnect));
                }
                // The shared fields must be set before Start because Clientconnect reads them on
                // the worker thread.
                _addr = address.ToString();
                _port = port;

                try
                {
                    // An address never seen before is dialled and its outcome cached; one cached
                    // as "connect" is dialled again, while "notConnect" addresses are skipped
                    // without a new attempt.
                    if (!AddressList.ContainsKey(address.ToString()))
                    {
                        clientThread.Start();

                        // Wait for clientThread to finnish or timeout.
                        clientThread.Join(TcpTimeOut * 1000);

                        if (_connected)
                        {
                            clientThread.Interrupt();
                            AddressList.Add(address.ToString(), "connect");
                            return _client;
                        }
                        else
                        {
                            clientThread.Interrupt();
                            AddressList.Add(address.ToString(), "notConnect");
                        }

                    }
                    else if (AddressList[address.ToString()] == "connect")
                    {
                        clientThread.Start();
                        // Wait for clientThread to finnish or timeout.
                        clientThread.Join(TcpTimeOut * 1000);

                        if (_connected)
                        {
                            clientThread.Interrupt();
                            return _client;
                        }
                    }
                    clientThread.Interrupt();
                }
                catch (Exception ex)
                {
                    SC_Trace.Write("Exception with TryAllAdresses: {0}", ex.ToString());
                }

            }
            ((IDisposable)_client).Dispose();
            // Reached only when no address connected: the last client is disposed and the last
            // recorded connect error is rethrown.
            throw new TargetInvocationException(_exc.Message, _exc);
        }

        private static SmtpCapabilities Validate(string host, SmtpCapabilities caps, int port, string name, ref bool useSSL)
        {
            SC_Trace.Write("Before SmtpValidator Validate(string host, SmtpCapabilities caps, int port, string name, ref bool useSSL)");
            // The bare name is resolved; the host string with its port is only passed along for
            // the SSL fallback call.
            IPHostEntry entry = Dns.GetHostEntry(name);
            if (entry == null || entry.AddressList.Length == 0)
                throw new Exception("Host not found.");

            using (TcpClient client = TryAllAddresses(entry.AddressList, port))
            {
                SC_Trace.Write("Validate-Connect to server");
                if (client.Connected)
                {
                    Stream stream = client.GetStream();
                    
                    SC_Trace.Write("Validate-Got stream");

                    if (useSSL)
                    {
                        // Connect SSL
                        SslStream sslStream = new SslStream(stream, false);

                        try
                        {
                            sslStream.AuthenticateAsClient(name);

                            stream = sslStream;
                        }
                        catch (Exception ex)
                        {
                            SC_Trace.Write("Could not open SSL connection: {0}", ex.ToString());
                            client.Close();
                            useSSL = false;
                            // The fallback reconnects from scratch with useSSL false, and since
                            // that branch runs only when useSSL is true, it recurses at most once.
                            return Validate(host, caps, port, name, ref useSSL);
                        }
                    }
                    SC_Trace.Write("Authentication complete");
                    // AutoFlush sends each command at once, before the reader blocks waiting for
                    // the reply.
                    StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true };
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);

                    string[] tag = Tag(reader.ReadLine());
                    SC_Trace.Write("Sending Greeting");
                    // The server must greet with 220; any other code is thrown as a WebException.
                    if (tag[0] != "220")
                        throw new WebException(tag[1], (WebExceptionStatus)int.Parse(tag[0]));

                    if (tag[1].Contains("Microsoft ESMTP MAIL Service"))
                        caps = caps | SmtpCapabilities.ExchangeServer;

                    // Send EHLO
                    writer.WriteLine("EHLO " + Dns.GetHostName());
                    HashSet<string> capabilities = ParseEHLO(reader);

                    // Check if STARTTLS is supported
                    if (capabilities.Contains("STARTTLS"))
                        caps = caps | SmtpCapabilities.StartTls;

                    // Any AUTH or X-EXPS entry marks AnyLogin, plus SecureLogin when the session
                    // is already SSL and InsecureLogin otherwise.
                    if (capabilities.Contains("AUTH") || capabilities.Contains("AUTH NTLM") ||
                        capabilities.Contains("AUTH GSSAPI") || capabilities.Contains("AUTH PLAIN") ||
                        capabilities.Contains("X-EXPS NTLM") || capabilities.Contains("X-EXPS GSSAPI") ||
                        capabilities.Contains("X-EXPS PLAIN"))
                    {
                        caps = caps | SmtpCapabilities.AnyLogin;

                        if (useSSL)
                            caps = caps | SmtpCapabilities.SecureLogin;
                        else
                            caps = caps | SmtpCapabilities.InsecureLogin;
                    }

                    if (capabilities.Contains("XEXCH50") ||
                    	capabilities.Contains("X-EXPS NTLM") || capabilities.Contains("X-EXPS GSSAPI") ||
						capabilities.Contains("X-EXPS PLAIN") || capabilities.Contains("X-ANONYMOUSTLS") ||
                        capabilities.Contains("XLONGADDR") || capabilities.Contains("XRDST") ||
                        capabilities.Contains("EXPS EXCHANGEAUTH") || capabilities.Contains("EXPS GSSAPI") ||
                        capabilities.Contains("EXPS NTLM") || capabilities.Contains("X-EXCHANGEAUTH SHA256"))
                        caps = caps | SmtpCapabilities.ExchangeServer;

                    // STARTTLS is used only on a plain session; flags found before the upgrade are
                    // kept and new ones are OR'd in.
                    if (capabilities.Contains("STARTTLS") && !useSSL)
                    {
                        // Send STARTTLS
                        writer.WriteLine("STARTTLS");
                        string[] starttlsResponse = Tag(reader.ReadLine());

                        if (starttlsResponse[0] != "220")
                            throw new WebException(starttlsResponse[1], (WebExceptionStatus)int.Parse(starttlsResponse[0]));

                        // Switch to secure
                        SslStream sslStream = new SslStream(stream, false);
                        sslStream.AuthenticateAsClient(name);

                        // Open new streams
                        stream = sslStream;
                        // New writer and reader are needed because the old ones wrap the plain
                        // stream, not the encrypted one.
                        writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true };
                        reader = new StreamReader(stream, Encoding.ASCII);

                        // Send EHLO again
                        writer.WriteLine("EHLO " + Dns.GetHostName());
                        // EHLO is repeated because servers may list different capabilities after
                        // TLS starts.
                        capabilities = ParseEHLO(reader);

                        if (capabilities.Contains("AUTH") || capabilities.Contains("AUTH NTLM") ||
                            capabilities.Contains("AUTH GSSAPI") || capabilities.Contains("AUTH PLAIN") ||
                            capabilities.Contains("X-EXPS NTLM") || capabilities.Contains("X-EXPS GSSAPI") ||
                            capabilities.Contains("X-EXPS PLAIN"))
                        {
                            // Logins offered after STARTTLS are over an encrypted channel, so they
                            // count as SecureLogin.
                            caps = caps | SmtpCapabilities.AnyLogin;
                            caps = caps | SmtpCapabilities.SecureLogin;
                        }

                        if (capabilities.Contains("XEXCH50") ||
                            capabilities.Contains("X-EXPS NTLM") || capabilities.Contains("X-EXPS GSSAPI") ||
                            capabilities.Contains("X-EXPS PLAIN") || capabilities.Contains("X-ANONYMOUSTLS") ||
                            capabilities.Contains("XLONGADDR") || capabilities.Contains("XRDST") ||
                            capabilities.Contains("EXPS EXCHANGEAUTH") || capabilities.Contains("EXPS GSSAPI") ||
                            capabilities.Contains("EXPS NTLM") || capabilities.Contains("X-EXCHANGEAUTH SHA256"))
                            caps = caps | SmtpCapabilities.ExchangeServer;
                    }
                    // Only when no flag was found is a HELO sent; any non-empty reply marks
                    // Exists, which Network.IsValidSMTPServer accepts during port discovery.
                    if (caps == SmtpCapabilities.None)
                    {
                        // Send HELO
                        writer.WriteLine("HELO");
                        if (!string.IsNullOrEmpty(reader.ReadLine()))
                            caps = caps | SmtpCapabilities.Exists;
                    }
                    // Send QUIT
                   writer.WriteLine("QUIT");
                }
                else
                    SC_Trace.Write("Validate-Client not connected");

                // If the client was not connected, the incoming caps value is returned unchanged,
                // which is None from the public Validate.
                return caps;
            }
        }
    }
}
