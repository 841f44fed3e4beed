using System;
using System.DirectoryServices;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// A mail server found by DNS or in the directory, with what its SMTP port answered when it was
    /// validated.
    /// </summary>
    public class MailServer
    {
        public string DnsName { get; private set; }
        public int Port { get; private set; }
        public bool SmtpTls { get; private set; }
        public bool SmtpServer { get; private set; }
        public SmtpCapabilities Capabilities { get; private set; }

        /// <summary>
        /// A "host[:port]" name; port 25 when none is given.
        /// </summary>
        public MailServer(string server, bool validate)
        {
            string[] parts = server.Split(':');
            DnsName = parts[0].Trim();
            Port = parts.Length > 1 ? int.Parse(parts[1]) : 25;
            SmtpServer = true;

            if (validate)
            {
                bool useSsl;
                Capabilities = SmtpValidator.Validate(server, out useSsl);
                SmtpTls = useSsl || (Capabilities & SmtpCapabilities.StartTls) == SmtpCapabilities.StartTls;
                SmtpServer = Capabilities != SmtpCapabilities.None;
            }
        }

        /// <summary>
        /// An autodiscover service connection point of the directory: its serviceDNSName, or the
        /// host of its serviceBindingInformation address.
        /// </summary>
        public MailServer(SearchResult result, bool validate)
            : this(GetHost(result), validate)
        {
        }

        private static string GetHost(SearchResult result)
        {
            if (result.Properties.Contains("serviceDNSName") && result.Properties["serviceDNSName"].Count > 0)
                return result.Properties["serviceDNSName"][0].ToString();

            return new Uri(result.Properties["serviceBindingInformation"][0].ToString()).Host;
        }

        public override bool Equals(object obj)
        {
            var other = obj as MailServer;
            return other != null && string.Equals(DnsName, other.DnsName, StringComparison.OrdinalIgnoreCase) && Port == other.Port;
        }

        public override int GetHashCode()
        {
            return DnsName.ToLowerInvariant().GetHashCode() ^ Port;
        }

        public override string ToString()
        {
            return DnsName;
        }
    }
}
