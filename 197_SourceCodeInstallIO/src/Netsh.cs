/*
 * Drives the Windows netsh tool to add, delete and list HTTP URL reservations and to bind SSL
 * certificates. Success is decided by searching the command's text output for netsh's English
 * success messages. ExecuteNetsh is the shared runner. GetReservedAclPorts feeds "http show
 * urlacl" output through ParseOutput and GetPortFromUrl to collect the reserved ports, which
 * GetNextAvailableAclPort and Acl.AddUserToUrlAcl consult. GetUsersOnUrlAcl relies on
 * HasReserverdUrls, which starts netsh itself instead of going through ExecuteNetsh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.Install.Logging;
using SourceCode.Install.Windows;

namespace SourceCode.Install.IO
{

    public static class Netsh
    {
        // Methods
        public static bool AddUserToUrlAcl(string url, string user)
        {
            Log.Write("Adding reserverdURL: {0}", url);
            // Both values are quoted so a URL or a domain account containing spaces stays one
            // argument.
            var urlaclcommand = string.Format("http add urlacl url={0} user={1}", QuoteArgument(url), QuoteArgument(user));
            Log.Write("Adding reserverdURL cmd: {0}", urlaclcommand);
            // Only this exact phrase in the output counts as success. Any other output, including
            // an error message, returns false.
            if (ExecuteNetsh(urlaclcommand).Contains("URL reservation successfully added"))
            {
                return true;
            }
            return false;
        }

        public static string ExecuteNetsh(string parameters)
        {
            Log.Write("Wait for netsh command to complete");
            var timeOut = 5000;
            var wrapper = new ProcessWrapper
            {
                ProcessFilename = "netsh",
                Arguments = parameters,
                Timeout = timeOut
            };
            wrapper.Execute();

            // The captured output is returned as is. Callers search it for text, and the exit code
            // is not examined.
            return wrapper.Output;
        }

        /// <summary>
        /// Wraps a value in double quotes, dropping any quotes it contains,
        /// so that it is passed to the command as a single argument value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static string QuoteArgument(string value)
        {
            if (value == null)
                return null;
            // Example: ab"c becomes "abc" with surrounding quotes. Quotes inside the value are
            // removed, not escaped.
            return "\"" + value.Replace("\"", string.Empty) + "\"";
        }

        /// <summary>
        /// Returns the first available port for ACL reservation.
        /// </summary>
        /// <param name="requestedPort"></param>
        /// <returns></returns>
        public static int GetNextAvailableAclPort(int requestedPort)
        {
            Log.Write("Get the next available ACL port.");
            Log.Write($"Requested port: {requestedPort}");
            var port = requestedPort;
            var reservedPorts = GetReservedAclPorts();

            // Counts upward from the requested port with no upper bound. With 8080 and 8081
            // reserved, a request for 8080 returns 8082.
            while (reservedPorts.Contains(port))
            {
                port++;
            }

            Log.Write($"Available port found: {port}");
            return port;
        }

        /// <summary>
        /// Parses the port from a URL of the form http://server:port/path/ .
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetPortFromUrl(string url)
        {
            string parsedPort = null;
            try
            {
                Log.Write("Checking URL: {0}", url);
                var beginIndex = url.IndexOf(":");

                while (url.Contains(":"))
                {
                    url = url.Remove(0, beginIndex + 1);
                    beginIndex = url.IndexOf(":");
                }

                // Find the start of the path portion and strip it off.
                beginIndex = url.IndexOf("/");
                // The text before the first slash is the port, "81" in the example. Without a
                // slash IndexOf gives -1 and Substring throws, and a null url throws earlier. Both
                // are swallowed below and leave null.
                parsedPort = url.Substring(0, beginIndex);
            }
            catch
            {

            }

            Log.Write("Ending get port URL: {0}", url);

            return parsedPort;
        }

        /// <summary>
        /// Returns a list of ports which have been reserved for ACL.
        /// </summary>
        /// <returns></returns>
        public static List<int> GetReservedAclPorts()
        {
            Log.WriteIndent("Start get reserved ACL ports.");

            var output = ExecuteNetsh("http show urlacl");
            // get URL properties from output
            List<string> urls = ParseOutput(output, "URL");

            var result = new List<int>();

            // Parse the URL list for ports
            foreach (var url in urls)
            {
                var parsedPort = GetPortFromUrl(url);

                // Empty port texts, from URLs without an explicit port, are skipped, and a
                // repeated port is added only once.
                if (!string.IsNullOrEmpty(parsedPort) && !result.Contains(int.Parse(parsedPort)))
                {
                    Log.Write($"Adding reserved port: {parsedPort}");
                    result.Add(int.Parse(parsedPort));
                }
            }

            Log.WriteUnindent("End get reserved ACL ports.");

            return result;
        }

        public static List<string> GetUsersOnUrlAcl(string url, string user)
        {
            Log.Write("Started checking reserverdURL-GetUsersOnUrlAcl {0}", url);
            // HasReserverdUrls returns part of the netsh listing, or an empty string, which is
            // split into lines here.
            var output = HasReserverdUrls(url);
            var outputUsers = new List<string>();
            List<string> structuredString = new List<string>();
            structuredString.AddRange(output.Split('\n'));
            int i = 0;
            foreach (var line in structuredString)
            {
                // When a line contains the URL, the next line is taken as the one naming its user.
                // The first match for the requested user adds it and stops, so the list holds at
                // most one entry.
                if (line.IndexOf(url, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    Log.Write($"URL found in ACL list: {line}");

                    Log.Write($"User associated with URL: {structuredString[i + 1]}");

                    if (structuredString[i + 1].IndexOf(user, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        outputUsers.Add(user);
                        break;
                    }
                }
                i++;
            }
            return outputUsers;
        }

        /// <summary>
        /// Reduces the URL to its port text the same way GetPortFromUrl does, but outside the try.
        /// It then runs "netsh http show urlacl" and returns listing text only if some entry
        /// contains ":&lt;port&gt;/". Otherwise it returns an empty string, also when starting or
        /// reading netsh throws.
        /// </summary>
        public static string HasReserverdUrls(string url)
        {
            var filteredResult = string.Empty;
            Log.Write("Started checking reserverdURL-hasReserverdUrls");
            var beginIndex = url.IndexOf(":");

            while (url.Contains(":"))
            {
                url = url.Remove(0, beginIndex + 1);
                beginIndex = url.IndexOf(":");
            }

            // Find the start of the path portion and strip it off.
            beginIndex = url.IndexOf("/");
            url = url.Substring(0, beginIndex);
            try
            {
                Process netshprocess = new Process();
                netshprocess.StartInfo.FileName = "netsh.exe";
                netshprocess.StartInfo.Arguments = " http show urlacl";
                netshprocess.StartInfo.UseShellExecute = false;
                netshprocess.StartInfo.RedirectStandardOutput = true;
                netshprocess.Start();

                string result = netshprocess.StandardOutput.ReadToEnd();
                //only search for available url in the netsh url list
                if (result.Contains(":" + url + "/"))
                {
                    while (string.IsNullOrEmpty(filteredResult))
                    {
                        beginIndex = result.IndexOf(":" + url + "/");
                        var findUrlIndex = result.ToLower().IndexOf("url", StringComparison.InvariantCultureIgnoreCase);
                        var lastIndexofURLPattern = result.IndexOf(@"\", StringComparison.OrdinalIgnoreCase);
                        // lastIndexofURLPattern is the first backslash in the text. While the
                        // ":<port>/" match lies after it, everything up to and including the first
                        // "url" (any case) is cut off and the search repeats. Once the match comes
                        // first, the remaining text is returned.
                        if (beginIndex > lastIndexofURLPattern)
                        {
                            result = result.Substring(findUrlIndex + "url".Length, result.Length - "url".Length - findUrlIndex);
                        }
                        else
                        {
                            filteredResult = result;
                            break;
                        }
                    }
                }
            }
            catch
            {
                ;
            }
            Log.Write("Finished checking reserverdURL-hasReserverdUrls");
            return filteredResult;
        }

        /// <summary>
        /// Parses the output from the netsh command for a property.
        /// </summary>
        /// <param name="output"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        public static List<string> ParseOutput(string output, string property)
        {
            // Parses the output for the port information
            var results = new List<string>();

            var lines = output.Split('\n');

            foreach (var line in lines)
            {
                if (line.Contains(property))
                {
                    var items = line.Split(new[] { ':' }, 2);
                    var access = items[1].Trim();
                    results.Add(access);
                }
            }

            return results;
        }

        public static bool RemoveAclReservation(string url)
        {
            Log.Write("Remove ACL reservation for: {0}", url);
            // When no reservation exists, netsh prints a different message and false comes back.
            // Acl.AddUserToUrlAcl only logs that result.
            if (ExecuteNetsh($"http delete urlacl url={QuoteArgument(url)}").Contains("URL reservation successfully deleted"))
            {
                Log.Write("Removed reservation");
                return true;
            }

            Log.Write("Could not remove reservation");
            return false;
        }

        internal static bool AddSslCertReservation(string address, string certificateHash, string appId)
        {
            Log.Write("Adding SSL certificate Reservation: {0}", address);
            Log.Write("address: {0}", address);
            Log.Write("certificateHash: {0}", certificateHash);
            Log.Write("appId: {0}", appId);

            var command = $"http add sslcert ipport={QuoteArgument(address)} certhash={QuoteArgument(certificateHash)} appid={QuoteArgument(appId)}";
            Log.Write("Adding reserverd cmd: {0}", command);
            if (ExecuteNetsh(command).Contains("SSL Certificate successfully added"))
            {
                return true;
            }
            return false;
        }
    }
}
