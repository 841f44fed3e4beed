// Stand-in: the Oracle data provider's connection, written from the Oracle service's calls.
namespace Oracle.DataAccess.Client
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A connection to the data source of its connection string. Opening it connects to the
    /// source's host and port; the stand-in speaks no Oracle protocol, so it fails there.
    /// </summary>
    public sealed class OracleConnection : IDisposable
    {
        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }

        /// <summary>
        /// Never becomes Open here, since Open always throws; the provider's connection reports
        /// Open after a successful Open.
        /// </summary>
        public ConnectionState State { get; private set; } = ConnectionState.Closed;

        public void Open()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            var source = builder.TryGetValue("Data Source", out var value) ? Convert.ToString(value) : string.Empty;
            var host = Regex.Match(source, @"HOST\s*=\s*([^)\s]+)", RegexOptions.IgnoreCase);
            var port = Regex.Match(source, @"PORT\s*=\s*(\d+)", RegexOptions.IgnoreCase);
            // A bare net service name is read as a host name here, whereas the provider first
            // resolves such aliases through its naming configuration, such as tnsnames.ora.
            var easy = Regex.Match(source, @"^(?://)?([^:/()]+)(?::(\d+))?");
            string hostName = host.Success ? host.Groups[1].Value : easy.Groups[1].Value;
            int portNumber = port.Success ? int.Parse(port.Groups[1].Value) : easy.Groups[2].Success ? int.Parse(easy.Groups[2].Value) : 1521;
            if (string.IsNullOrEmpty(hostName))
                throw new OracleException("No data source is given.");

            using (var client = new TcpClient())
            {
                try
                {
                    client.Connect(hostName, portNumber);
                }
                catch (SocketException ex)
                {
                    throw new OracleException("The data source " + hostName + ":" + portNumber + " could not be reached: " + ex.Message);
                }
            }

            throw new OracleException("The data source " + hostName + ":" + portNumber + " was reached, but this stand-in of the Oracle data provider speaks no Oracle protocol.");
        }

        public void Close()
        {
            State = ConnectionState.Closed;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
