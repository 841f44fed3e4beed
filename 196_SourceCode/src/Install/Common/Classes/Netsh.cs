using System;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Net;
using System.DirectoryServices;
using System.Xml.Serialization;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// Wraps netsh calls that manage HTTP URL reservations and SSL certificate bindings, and reads
    /// their console output.
    /// </summary>
    public class Netsh
    {
        /// <summary>
        /// This method will run a process to execute the given command and return the output in a string
        /// </summary>
        /// <param name="parameters">A string containing the command to execute.</param>
        /// <returns>The output from the command if successful</returns>
        public static string ExecuteNetsh(string parameters)
        {
            // Runs netsh with no window and stdout redirected so the text can be searched for
            // success messages.
            ProcessStartInfo lStartInfo = new ProcessStartInfo("netsh");
            lStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            lStartInfo.CreateNoWindow = true;
            lStartInfo.UseShellExecute = false;
            lStartInfo.RedirectStandardOutput = true;
            lStartInfo.Arguments = parameters;
            SC_Trace.Write("Execute command: netsh {0}", parameters);

            // Execute the command and read the output
            Process lProcess = new Process();
            lProcess.StartInfo = lStartInfo;
            SC_Trace.Write("Wait for netsh command to complete");
            lProcess.Start();
            // Waits at most five seconds; ReadToEnd then blocks until netsh closes its output, so
            // a slow command still returns its full text.
            lProcess.WaitForExit(5000);
            return (lProcess.StandardOutput.ReadToEnd());
        }

        /// <summary>
        /// Wraps a value in quotes so it is passed to a command as a single argument.
        /// </summary>
        /// <param name="value">The value to quote.</param>
        /// <returns>The quoted value</returns>
        internal static string QuoteArgument(string value)
        {
            // Embedded quotes are removed so the value cannot close the quoting early and add
            // further arguments.
            string quoted = (value ?? string.Empty).Replace("\"", string.Empty);
            // A trailing backslash would escape the closing quote, so it is doubled; for example
            // C:\dir\ becomes "C:\dir\\".
            if (quoted.EndsWith("\\"))
                quoted += "\\";
            return "\"" + quoted + "\"";
        }

        /// <summary>
        /// This method will parse the output of an console application an return the results in a list of string
        /// </summary>
        /// <param name="output">Output from an application</param>
        /// <param name="property">The element of the Output that needs to be retrieved</param>
        /// <returns>List<string> of the specified output elements</returns>
        public static List<string> ParseOutput(string output, string property)
        {
        
            List<string> lResults = new List<string>();

            // Split on the carriage returns
            foreach (string lString in output.Split('\n'))
            {

                // Check if the line contains the field requested
                if (lString.Contains(property))
                {
                    // Splits on the first colon only, so a value that holds colons, such as a URL,
                    // stays whole; a matching line with no colon throws here.
                    string lValue = lString.Split(new char[] { ':' }, 2)[1].Trim();
                    lResults.Add(lValue);
                }
            }

            return lResults; 
        }
        
        /// <summary>
        /// This method will check if the url has any association to the user specified.
        /// </summary>
        /// <param name="url">URL for "reserverd url container"</param>
        /// <param name="user">user that will used to delete the url</param>
        /// <remarks>This method does not test if url has the same username as the one passed in, it only checks if the username is presen in the reservation part..
        /// If the username is not in the list it will not be deleted.</remarks>
        /// <returns>List of of users on the specified URL. If user is returned url can be deleted.</returns>
        public static List<string> GetUsersOnUrlAcl(string url, string user) {

            // Returns a list with the user if the line after a URL match mentions that user, and
            // an empty list otherwise.
            SC_Trace.Write("Started checking reserverdURL-GetUsersOnUrlAcl {0}", url);

            string urlList = HasReserverdUrls(url);
            List<string> retVal = new List<string>();
            
            List<string> urlsDetailsList = new List<string>();
            // The line after a matching URL line is read as the user of that reservation, so the
            // order of lines from netsh matters.
            urlsDetailsList.AddRange(urlList.Split('\n'));

            int i = 0;
            foreach (string line in urlsDetailsList)
            {                
                // Matching ignores case and also matches any reservation whose text contains the
                // URL.
                if (line.ToUpperInvariant().Contains(url.ToUpperInvariant())) 
                {
                    SC_Trace.Write(string.Format("URL found in ACL list: {0}", line));
                    // If the match is the last line, reading the next line throws
                    // ArgumentOutOfRangeException.
                    SC_Trace.Write(string.Format("User associated with URL: {0}", urlsDetailsList[i + 1]));

                    if (urlsDetailsList[i + 1].ToUpperInvariant().Contains(user.ToUpperInvariant()))
                    {
                        retVal.Add(user);
                        break;
                    }
                }
                i++;
            }

            return retVal;
        }
        
        /// <summary>
        /// This method is used to get the port off the URL input param
        /// </summary>
        /// <param name="url">input url</param>
        /// <returns>port</returns>
        public static string GetPortFromUrl(string url) 
        {
            string urlPort = null;
            try {
                SC_Trace.Write("Checking URL: {0}", url);
                
        // remove identifiers e.g: "http://"
                int indexOfUrlIdentifier = url.IndexOf(":");
                while (url.Contains(":"))
                {
               // remove characters from 0 to indexOfUrlIdentifier + 1
                   url = url.Remove(0, indexOfUrlIdentifier + 1);
                   indexOfUrlIdentifier = url.IndexOf(":");
                }
                // get the port from the url
                indexOfUrlIdentifier = url.IndexOf("/");
                // Whatever comes before the first slash is taken as the port; with no colon or no
                // slash the result is the host or null, and any failure returns null.
                urlPort = url.Substring(0, indexOfUrlIdentifier);
            } catch {}

            SC_Trace.Write("Ending get port URL: {0}", url);
            return urlPort;
        }
        /// <summary>
        /// This method is used to check if the input URL contain a reserverd part or not
        /// </summary>
        /// <param name="url">input url</param>
        /// <returns>string or empty</returns>
        public static string HasReserverdUrls(string url) {
            string rvSt = string.Empty;
            SC_Trace.Write("Started checking reserverdURL-hasReserverdUrls");
            int indexOfHttp = url.IndexOf(":");
            // Strips the URL down to its port the same way GetPortFromUrl does; a URL with no
            // slash throws here, outside the try.
            while (url.Contains(":")) {
               url = url.Remove(0, indexOfHttp + 1);
               indexOfHttp = url.IndexOf(":");
            }

            indexOfHttp = url.IndexOf("/");

            url = url.Substring(0, indexOfHttp);
            
            try {
                Process proc = new Process();

                proc.StartInfo.FileName = "netsh.exe";
                proc.StartInfo.Arguments = " http show urlacl";
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.Start();

                string procResult = proc.StandardOutput.ReadToEnd();
                
                // A reservation is only counted when its port sits between a colon and a slash,
                // e.g. ":8080/".
                if (procResult.Contains(":" + url + "/")) {
                    while (string.IsNullOrEmpty(rvSt)) {
                        procResult.Replace("\r", "");
                        procResult.Replace("\n", "");
                        int currentPos = procResult.IndexOf(":" + url + "/");
                       // gets index of Url - get position index of url after url: inorder to subtract for index for correct results
                        int indexOfUrl = procResult.ToLower().IndexOf("url", System.StringComparison.InvariantCultureIgnoreCase);
                        int indexOfBackSlash = procResult.ToLower().IndexOf("\\");

                  // check we are in the correct url part and keep looping until we get the 
                        if (currentPos > indexOfBackSlash) {
                            // Moves past the next "url" label and searches again until the match
                            // comes before the first backslash.
                            procResult = procResult.Substring(indexOfUrl + "url".Length, procResult.Length - "url".Length - indexOfUrl);
                        } else {
                           // Returns the netsh output from this point on, not just the matching
                           // URL.
                           rvSt = procResult;
                            break;
                        }
                    }
                }
            } catch {}

            SC_Trace.Write("Finished checking reserverdURL-hasReserverdUrls");
            // should always return string - so that GetUsersOnUrlAcl does not break...
            return rvSt;
        }

        /// <summary>
        /// This method retrieves all reserved ports defined in ACL list. 
        /// This list of ports is defined by 'netsh' command.
        /// </summary>
        /// <returns>A list of the currently user assigned ports.</returns>
        public static List<int> GetReservedAclPorts()
        {
            SC_Trace.WriteIndent("Start get reserved ACL ports.");

            // Get the list of reserved ports
            string urls = ExecuteNetsh("http show urlacl");

            // get only the URL's contained in the output
            List<string> urlList = ParseOutput(urls, "URL");

            List<int> portList = new List<int>();

            // Get the port of each URL and add it to the reserved list of ports
            foreach (string url in urlList)
            {
                string port = GetPortFromUrl(url);
                
                // Each port is added only once; a value that is not a number makes int.Parse
                // throw.
                if (!string.IsNullOrEmpty(port) && !portList.Contains(int.Parse(port)))
                {
                    SC_Trace.Write(string.Format("Adding reserved port: {0}", port));
                    portList.Add(int.Parse(port));
                }
            }

            SC_Trace.WriteUnindent("End get reserved ACL ports.");
            return portList;
        }

        /// <summary>
        /// Gets the next available port. 
        /// </summary>
        /// <param name="requestedPort">The requested port.</param>
        /// <returns>The next available port.</returns>
        public static int GetNextAvailableAclPort(int requestedPort)
        {
            SC_Trace.Write("Get the next available ACL port.");
            SC_Trace.Write(string.Format("Requested port: {0}", requestedPort));
            int availablePort = requestedPort;

            List<int> reservedList = GetReservedAclPorts();

            // Steps up from the requested port until it is not in the reservation list; whether
            // the socket is in use is not tested.
            while (reservedList.Contains(availablePort))
            {
                availablePort++;
            }

            SC_Trace.Write(string.Format("Available port found: {0}", availablePort));
            return availablePort;
        }

        public static bool AddUserToUrlAcl(string url, string user)
        {
            SC_Trace.Write("Adding reserverdURL: {0}", url);
            // Add user using netsh
            string netshCommand = string.Format("http add urlacl url={0} user={1}", QuoteArgument(url), QuoteArgument(user));
            SC_Trace.Write("Adding reserverdURL cmd: {0}", netshCommand);

            // Success is found by searching for English netsh text, so a localized netsh output
            // would be reported as failure.
            if (ExecuteNetsh(netshCommand).Contains("URL reservation successfully added"))
            {
                return true;
            }
            return false;
        }

        public static bool RemoveAclReservation(string url)
        {

            SC_Trace.Write("Remove ACL reservation for: {0}", url);
            // Also reports false when no reservation existed for the URL.
            if (ExecuteNetsh(string.Format("http delete urlacl url={0}", QuoteArgument(url))).Contains("URL reservation successfully deleted"))
            {
                SC_Trace.Write("Removed reservation");
                return true;
            }
            SC_Trace.Write("Could not remove reservation");
            return false;
        }

        internal static bool AddSslCertReservation(string address, string certificateHash, string appId)
        {
            SC_Trace.Write("Adding SSL certificate Reservation: {0}", address);
            SC_Trace.Write("address: {0}", address);
            SC_Trace.Write("certificateHash: {0}", certificateHash);
            SC_Trace.Write("appId: {0}", appId);

            // netsh http add sslcert ipport=0.0.0.0:6969 certhash=22abf3a1e65d0a5bf96b75680118dab31ad84397 appid={00112233-4455-6677-8899-AABBCCDDEEFF}
            string netshCommand = string.Format("http add sslcert ipport={0} certhash={1} appid={2}", QuoteArgument(address), QuoteArgument(certificateHash), QuoteArgument(appId));
            SC_Trace.Write("Adding reserverd cmd: {0}", netshCommand);

            if (ExecuteNetsh(netshCommand).Contains("SSL Certificate successfully added"))
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Network helpers for setup: domain membership, addresses, mail server discovery and port
    /// checks.
    /// </summary>
    public static class Network
    {
        
        /// <summary>
        /// The user manager type.
        /// </summary>
        public enum UserManagerType : long
        {
            UMTYPE_NONE = 0x01,
            UMTYPE_SQLUM = 0x02,
            UMTYPE_ADUM = 0x04,
        }

        #region Members and Constants
        /// <summary>
        /// Cached for the life of the process; the validate flag is only used by the first call to
        /// GetMailServers.
        /// </summary>
        private static List<MailServer> _allMailServers;
        private static bool _domainSet; 
        private static bool _domainStatus;
        #endregion

        [DllImport("Netapi32", SetLastError = true), SuppressUnmanagedCodeSecurity]
        static extern int NetApiBufferFree(IntPtr pBuf);

        public static IEnumerable<MailServer> GetAllSMTPServers(string fqdn, bool validate)
        {

            SC_Trace.Write("Starting GetAllSMTPServers.");
            List<MailServer> retValue = new List<MailServer>();
            try
            {
                // The DNS MX server comes first; directory results are added after it when they
                // are not already in the list and are SMTP servers.
                MailServer mSrv = GetMailserverDnsMX(fqdn, validate);

                if (mSrv != null)
                    retValue.Add(mSrv);

                foreach (MailServer srv in GetMailServers(validate))
                {
                    if (!retValue.Contains(srv) && srv.SmtpServer)
                        retValue.Add(srv);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the servers found so far are returned, possibly none.
                SourceCodeLog.LogMsg("SMTP", "Unable to get the default mail server. " + ex, SourceCodeLog.MSG_ID.MSG_INFO);
            }

            return retValue;
        }

        /// <summary>
        /// Gets List of Domains if in Domain Mode
        /// </summary>
        /// <returns></returns>
        public static List<string> GetDomainList()
        {
            DirectoryEntry root = new DirectoryEntry("LDAP://rootDSE");
            // Throws if the machine cannot reach a domain controller, so call this only when
            // IsInDomain is true.
            string configurationNamingContext = root.Properties["configurationNamingContext"].Value.ToString();
            SearchResultCollection srcResults = new DirectorySearcher(new DirectoryEntry("LDAP://" + configurationNamingContext))
            {
                Filter = "(NETBIOSName=*)",
                PropertiesToLoad = { "cn" }
            }.FindAll();
            
            List<string> domains = new List<string>();

            foreach (object src in srcResults) {     
               // Each result is a partition entry with a NetBIOS name, and its cn is taken as the
               // domain name.
               string domain = ((SearchResult)src).Properties["cn"][0].ToString();
               domains.Add(domain);
      
            }
            return domains;
        }

        /// <summary>
        /// Gets a list of the current machines IPs
        /// </summary>
        /// <returns>machine ips</returns>
        public static IEnumerable<string> GetIPList()
        {
            return GetIPList(Environment.MachineName);
        }

        /// <summary>
        /// Gets all mail servers.
        /// </summary>
        /// <param name="validate">if set to <c>true</c> [validate].</param>
        /// <returns>List of all mail servers.</returns>
        /// <remarks>This method processes at most 5 records.</remarks>
        public static IEnumerable<MailServer> GetMailServers(bool validate)
        {

            if (_allMailServers == null)
            {
                _allMailServers = new List<MailServer>();

                int indx = 0;

                foreach (SearchResult result in GetRawAutoDiscoverData())
                {
                    _allMailServers.Add(new MailServer(result, validate));

                    indx++;
                    // Only the first five autodiscover records are read, since each may be
                    // validated against a live server.
                    if (indx >= 5)
                    {
                        break;
                    }
                }
            }

            return _allMailServers;
        }

        /// <summary>
        /// Determines whether [is cluster ip] [the specified ip].
        /// </summary>
        /// <param name="ip">The ip.</param>
        /// <returns><c>true</c> if [is cluster ip] [the specified ip]; otherwise, <c>false</c>.</returns>
        public static bool IsClusterIp(string ip)
        {
            // Builds a separate NLB instance for each test; the address must be both on a balanced
            // node and a balanced address.
            return new NLB().IsLoadBalencedNode(ip) && new NLB().IsLoadBalencedIPAddress(ip);
        }

        /// <summary>
        /// Determines whether [is cluster node].
        /// </summary>
        /// <returns><c>true</c> if [is cluster node]; otherwise, <c>false</c>.</returns>
        public static bool IsClusterNode()
        {
            // Uses only the first address resolved for this machine, which may be IPv6 or a
            // secondary adapter.
            return new NLB().IsLoadBalencedNode(Dns.GetHostAddresses(Environment.MachineName)[0].ToString());
        }

        /// <summary>
        /// Gets the FQDN.
        /// </summary>
        /// <returns>Fully qualified domain name.</returns>
        public static string GetFQDN()
        {
            string fqdn = Environment.MachineName;

            if (IsInDomain())
            {
                string domainName = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;

                fqdn = Dns.GetHostName();

                // Dns.GetHostName may already contain the domain; the suffix is added only when it
                // is missing.
                if (!fqdn.Contains(domainName))
                    fqdn = fqdn + "." + domainName;
            }

            return fqdn;
        }

        /// <summary>
        /// Determines whether the local machine is in a domain.
        /// </summary>
        /// <returns><c>true</c> if [is in domain]; otherwise, <c>false</c>.</returns>        
        public static bool IsInDomain()
        {
            
            // Only a successful lookup is cached; a failed lookup is tried again on the next call.
            if (_domainSet)
            {
                return _domainStatus;
            }
                              
            IntPtr pDomain;
            Win32.NetJoinStatus status;

            int apiresult = Win32.NetGetJoinInformation(null, out pDomain, out status);

            if (pDomain != IntPtr.Zero)
            {
                // NetGetJoinInformation allocates the name buffer, and it must be freed with
                // NetApiBufferFree even though only the status is used.
                NetApiBufferFree(pDomain);
            }

            if (apiresult == 0)
            {                
                _domainSet = true;

                if (status == Win32.NetJoinStatus.NetSetupDomainName)
                {
                   _domainStatus = true;
                    return true;
                }
                _domainStatus = false;
                return false;
            }

            _domainSet = false;
            // The caller must handle this; a failed lookup is never treated as "not in domain".
            throw new Exception("Domain Info Get Failed");
        }

        /// <summary>
        /// This method will check if a port specified in the input params is free
        /// </summary>
        /// <param name="sHost">string host of the port</param>
        /// <param name="iPort">integer port number</param>
        /// <returns>boolean if port was in use = true - else false</returns>
        public static bool IsPortFree(string sHost, int iPort)
        {
            System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();
            
            try
            {
                // A successful connect means something is listening on the port, so the port is
                // busy.
                client.Connect(sHost, iPort);

                if (client.Connected)
                    return false;

                return IsSiteUsingPort(iPort);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // 10061 is WSAECONNREFUSED, nothing listening; the port still counts as taken if
                // an IIS site is bound to it.
                if (ex.ErrorCode == 10061 && !IsSiteUsingPort(iPort))
                    return true;

                return false;
            }
            catch
            {
                // Any other error, such as an unresolvable host, counts as not free so the caller
                // moves on to the next port.
                return false;
            }
            finally
            {
                client.Close();
            }
        }
 

        /// <summary>
        /// Checks if site is using a given port or not.
        /// </summary>
        /// <param name="iPort"></param>
        /// <returns>Method returns true if site is using the port. </returns>
        private static bool IsSiteUsingPort(int iPort)
        {
            try
            {
                WebFunctions webf = new WebFunctions(SC_WindowsFunctions.IsIIS7ManagementToolsInstalled());

                //Loop through the sites...
                foreach (string site in webf.GetSiteIDList())
                {
                    //Check each ip-port combination if in use.
                    try
                    {
                        foreach (string ipPort in webf.GetSitePorts(Convert.ToInt32(site)))
                        {
                            // Binding strings are read as ":port"; other formats fail conversion
                            // and the method returns false.
                            if (Convert.ToInt32(ipPort.Replace(":", string.Empty)).Equals(iPort))
                                return true;
                        }
                    }
                    catch { return false; } //In case we can't access a site is not running.
                }
            }
            catch
            { 
                return false;
            }

            return false;
        }

        /// <summary>
        /// Determines whether host is a valid smtp server
        /// </summary>
        /// <param name="server">the server to validate</param>
        /// <param name="failureReason">out - failure reason if any</param>
        /// <param name="portDiscovered">out - whether a discover was performed</param>
        /// <param name="port">out - the port arrived at by discovery</param>
        /// <param name="newServer">out - the compiled server string with host:port</param>
        /// <param name="useSSl">out - whether the valid server requires SSL communication</param>
        /// <returns>Whether host is a valid smtp server</returns>
        public static bool IsValidSMTPServer(string server, out string failureReason, out bool portDiscovered, out string port, out string newServer, out bool useSSl, out SmtpCapabilities caps)
        {

            SC_Trace.WriteIndent("Start validate SMTP Server");
            newServer = string.Empty;
            port = string.Empty;
            portDiscovered = false;
            failureReason = string.Empty;
            bool retVal = false;
            
            SC_Trace.Write("Server: {0}", server);

            caps = SmtpCapabilities.None;
            useSSl = false;

            try
            {
                // "host:port" uses the given port; a bare host tries 25, 465 and 587 in order.
                string[] serverSplit = server.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                if (serverSplit.Length > 1)
                {
                    port = serverSplit[1];

                    SC_Trace.Write("Port: {0}", port);

                     // An error from an explicit port is caught by the outer handler, and its
                     // message becomes failureReason.
                     caps = SmtpValidator.Validate(server, out useSSl);

                     SC_Trace.Write("UseSSL: {0}", useSSl);

                    if ((caps & SmtpCapabilities.AnyLogin) == SmtpCapabilities.AnyLogin)
                        retVal = true;
                    else
                    {
                        SC_Trace.Write("Fail: The server disallows logins");
                        failureReason = "The server disallows logins.";
                    }
                }
                else
                {
                    string[] portsToCheck = { "25", "465", "587" };

                    foreach (string aPort in portsToCheck)
                    {
                        SC_Trace.Write("Trying port: {0}", aPort);

                        newServer = string.Format("{0}:{1}", serverSplit[0], aPort);
                        try
                        {
                            SC_Trace.Write("Before SmtpValidator validate");
                            caps = SmtpValidator.Validate(newServer, out useSSl);
                        }
                        catch (Exception ss) {
                            SC_Trace.Write(ss.ToString());
                        }

                        // Set after the first port is tried, even if none of them works.
                        portDiscovered = true;

                        SC_Trace.Write("UseSSL: {0}", useSSl);
                                               
                        // With port discovery, a server that only answers HELO (Exists) is also
                        // accepted.
                        if ((caps & SmtpCapabilities.AnyLogin) == SmtpCapabilities.AnyLogin || caps == SmtpCapabilities.Exists)
                        {
                            SC_Trace.Write("Port: {0} login capabilities valid, using port.", aPort);
                            retVal = true;
                            port = aPort;
                            failureReason = string.Empty;
                            break;
                        }
                        else
                        {
                            failureReason = string.Format("Could not validate port {0}, server disallows logins", aPort);
                            SC_Trace.Write(failureReason);
                            // newServer is cleared for each failed port, so it holds a value only
                            // after a success.
                            newServer = string.Empty;
                        }
                    }
                }
            }            
            catch (Exception ex)
            {
                failureReason = ex.Message;
                SC_Trace.Write(ex.ToString());
            }

            SC_Trace.Write("failureReason: {0}", failureReason);
            SC_Trace.Write("portDiscovered: {0}", portDiscovered);
            SC_Trace.Write("port: {0}", port);
            SC_Trace.Write("newServer: {0}", newServer);

            SC_Trace.WriteUnindent("End validate SMTP Server");
            return retVal;
        }

        /// <summary>
        /// Determines whether the specified remote host is up [ping].
        /// </summary>
        /// <param name="sComputerName">Name of the target computer.</param>
        /// <returns><c>true</c> if [the specified remote host is up]; otherwise, <c>false</c>.</returns>
        public static bool PingSuccess(string sComputerName)
        {
            try
            {
                System.Net.NetworkInformation.Ping lPingSender = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingOptions lOptions = new System.Net.NetworkInformation.PingOptions();
                lOptions.DontFragment = true;
                byte[] buffer = Encoding.ASCII.GetBytes("sourcecodedatatestpackettosendto");
                // Timeout is 120 milliseconds, so slow links report the host as down.
                int timeout = 120;

                System.Net.NetworkInformation.PingReply reply = lPingSender.Send(sComputerName, timeout, buffer, lOptions);

                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                    return true;

                return false;
            }
            catch { return false; }
        }

        #region Private Methods

        #region GetIPList
        /// <summary>
        /// Gets a list of IPs that were associated with the given machine name.
        /// </summary>
        /// <param name="sComputername">the machine name for the parameter</param>
        /// <returns>list of addresses</returns>
        private static IEnumerable<string> GetIPList(string sComputername)
        {
            List<string> list = new List<string>();

            
            foreach (System.Net.IPAddress addr in System.Net.Dns.GetHostAddresses(sComputername))
            {

                // Only IPv4 addresses are returned.
                if(addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    list.Add(addr.ToString());
                }
            }
            
            return list;
        }
        #endregion GetIPList

        /// <summary>
        /// Gets the mailserver for the DNS MX entry using nslookup.
        /// </summary>
        /// <param name="sDomain">The domain.</param>
        /// <param name="validate">if set to <c>true</c> [validate].</param>
        /// <returns></returns>
        private static MailServer GetMailserverDnsMX(string sDomain, bool validate)
        {
            SC_Trace.WriteIndent("Start Get Mail Server");

            string mxDomain = string.Empty;

            try
            {
                ProcessStartInfo lStartInfo = new ProcessStartInfo();
                lStartInfo.FileName = "nslookup";
                lStartInfo.RedirectStandardOutput = true;
                lStartInfo.UseShellExecute = false;
                lStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                lStartInfo.CreateNoWindow = true;
                lStartInfo.Arguments = "-type=mx " + Netsh.QuoteArgument(sDomain);

                using (Process lProcess = new Process())
                {
                    lProcess.StartInfo = lStartInfo;
                    lProcess.Start();
                    // Waits up to 30 seconds, then reads whatever output is there.
                    lProcess.WaitForExit(30000);

                    string output = lProcess.StandardOutput.ReadToEnd();
                    SC_Trace.Write("DNS lookup command: {0} {1}", lProcess.StartInfo.FileName, lProcess.StartInfo.Arguments);

                    // Splitting on both '\r' and '\n' gives empty entries, which match nothing.
                    foreach (string line in output.Split(Environment.NewLine.ToCharArray()))
                    {
                        if (line.ToLower().Contains("mail exchanger"))
                        {
                           string[] lineSplit = line.Split('=');
                            // Only an MX host ending in the queried domain is accepted; the last
                            // '=' part holds the host name.
                            if (lineSplit.Length > 1 && lineSplit[lineSplit.Length - 1].Trim().EndsWith(sDomain, StringComparison.OrdinalIgnoreCase))
                            {
                                mxDomain = lineSplit[lineSplit.Length - 1].Trim();

                                // nslookup prints "Unknown" when it cannot resolve; the throw is
                                // swallowed below and leaves mxDomain set.
                                if (mxDomain.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
                                {
                                    lProcess.Dispose();
                                    throw new Exception(mxDomain);
                                }
                                lProcess.Dispose();
                                break;
                            }
                        }
                        else if (line.Contains("DNS request timed out."))
                        {
                            SC_Trace.Write("Warning: DNS Request timed out on domain check.");
                        }
                    }
                    lProcess.Dispose();
                }
            }
            catch {}
            SC_Trace.WriteUnindent("End Get Mail Server");

            if (string.IsNullOrEmpty(mxDomain))
            {
                return null;
            }
            return new MailServer(mxDomain, validate);
        }

        /// <summary>
        /// Gets raw autodiscover data
        /// </summary>
        /// <returns>auto discover data</returns>
        private static IEnumerable<SearchResult> GetRawAutoDiscoverData()
        {
            try
            {
                DirectoryEntry root = new DirectoryEntry("LDAP://RootDSE");
                string configurationNamingContext = root.Properties["configurationNamingContext"].Value.ToString();

                DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry("LDAP://" + configurationNamingContext));

                // Finds service connection points by their autodiscover keyword GUIDs.
                searcher.Filter = "(&(objectClass=serviceConnectionPoint)(|(keywords=67661d7F-8FC4-4fa7-BFAC-E1D7794C1F68)(keywords=77378F46-2C66-4aa9-A6A6-3E7A48B19596)))";

                List<SearchResult> list = new List<SearchResult>();
                foreach (SearchResult searchResult in searcher.FindAll())
                {
                    list.Add(searchResult);
                }
                
                return list;
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Get AD Data: {0}", ex.ToString());
            }

            // Returns an empty list when the directory cannot be reached.
            return new List<SearchResult>();
        }
        

        

        #region Get Open Port
        /// <summary>
        /// Gets an open port.
        /// </summary>
        /// <param name="startingPort">The starting port.</param>
        /// <returns>returns an open port.</returns>
        public static int GetOpenPort(int startingPort)
        {
            SC_Trace.Write("Start getting an open port.");
            SC_Trace.Write("Starting search from port: {0}", startingPort);
            // Only tests this machine's name, so there is no upper bound on the loop short of
            // finding a free port.
            while (!IsPortFree(System.Environment.MachineName, startingPort))
            {
                startingPort = startingPort + 1;
            }
            SC_Trace.Write("Done getting open port. Port {0} is open.", startingPort);
            return startingPort;
        }
        #endregion 
        #endregion
    }
}
