/*
 * Checks whether a server or web address entered by a user can really be reached, with one static
 * test per service. The server tests take a plain "host", a "host:port" or a connection string
 * that starts with "[" or contains ";". They open a real connection with integrated credentials,
 * close it in finally and return true, and a failed open reaches the caller as an exception. The
 * web service tests instead return false and leave the reason in the shared static ErrorMessage.
 */
using System;
using System.Net;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Common.HostedServers;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Client;
using SourceCode.Hosting.Client.BaseAPI;
using System.Web.Services.Discovery;

namespace SourceCode.Workflow.Common.Validation
{
    public class ValidateConnections
    {
        #region Variables
        /// <summary>
        /// Shared by all callers and written only when a web service test fails, so read it right
        /// after a false result.
        /// </summary>
        public static string ErrorMessage = "";
        #endregion

        #region Constructors
        public ValidateConnections()
        {
        }
        #endregion

        #region Local Functions
        #region SplitServerName
        /// <summary>
        /// Give's a connection string it splits the server and the port into two return properties.
        /// </summary>
        /// <param name="fullName"></param>
        /// <param name="serverName"></param>
        /// <param name="port"></param>
        private static void SplitServerName(string fullName, out string serverName, out int port)
        {
            // Splits on ":" and uses the first two parts. Example: "srv:5555" gives srv and 5555,
            // "srv" gives srv and -1, and "srv:abc" gives srv and 0, because a failed TryParse
            // sets its out value to 0.
            serverName = string.Empty;
            port = -1;

            string[] Parts = fullName.Split(':');
            if (Parts.Length == 0) return;
            if (Parts.Length == 1) serverName = fullName;
            else if (Parts.Length > 1)
            {
                serverName = Parts[0];
                Int32.TryParse(Parts[1], out port);
            }
        }
        #endregion

        #region TestWorkflowServerConnection
        public static bool TestWorkflowServerConnection(string serverName)
        {
            if (string.IsNullOrEmpty(serverName))
            {
                throw new Exception(Resources.errorEmptyParameter.Replace("{0}", "serverName"));
            }

            string workflowServerAddress = "";
            int workflowServerPort = -1;
            // Anything starting with "[" or containing ";" is parsed as a connection string;
            // otherwise a value like "srv:5252" is split by hand, and a non-numeric port makes
            // int.Parse throw a FormatException.
            if (!serverName.StartsWith("[") && serverName.IndexOf(";") == -1)
            {

                string[] connectionArray = serverName.Split(':');

                workflowServerAddress = connectionArray.GetValue(0).ToString();

                if (connectionArray.Length > 1)
                {
                    workflowServerPort = int.Parse(connectionArray.GetValue(1).ToString());
                }
            }

            else
            {
                SCConnectionStringBuilder sc = new SCConnectionStringBuilder(serverName);
                workflowServerAddress = sc.Host;
                try
                {
                    // A format problem in the port of the connection string is reported as an
                    // ApplicationException with a fixed message.
                    workflowServerPort = (int)sc.Port;
                }
                catch (FormatException)
                {
                    throw new ApplicationException("Connection string is not in a correct format.");
                }
            }

            Connection con = null;
            try
            {
                SCConnectionStringBuilder connectionBuilder = new SCConnectionStringBuilder();
                connectionBuilder.Integrated = true;
                connectionBuilder.Authenticate = false;
                connectionBuilder.IsPrimaryLogin = true;
                connectionBuilder.Host = workflowServerAddress;
                // Without a port, the client connects to the workflow server's default port.
                if (workflowServerPort >= 0)
                {
                    connectionBuilder.Port = (uint)workflowServerPort;
                }
                // Only a successful Open reaches return true; a refused or unknown host throws out
                // of this method after finally has closed and disposed the connection object.
                con = new Connection();
                con.Open(workflowServerAddress, connectionBuilder.ConnectionString);
                return true;
            }
            finally
            {
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
        }
        #endregion

        #region TestWorkflowManagementServerConnection
        public static bool TestWorkflowManagementServerConnection(string serverName)
        {
            if (string.IsNullOrEmpty(serverName))
            {
                throw new Exception(Resources.errorEmptyParameter.Replace("{0}", "serverName"));
            }

            string workflowServerAddress = "";
            int workflowServerPort = -1;
            if (!serverName.StartsWith("[") && serverName.IndexOf(";") == -1)
            {

                string[] connectionArray = serverName.Split(':');

                workflowServerAddress = connectionArray.GetValue(0).ToString();

                if (connectionArray.Length > 1)
                {
                    workflowServerPort = int.Parse(connectionArray.GetValue(1).ToString());
                }
            }
            else
            {
                SCConnectionStringBuilder sc = new SCConnectionStringBuilder(serverName);
                workflowServerAddress = sc.Host;
                workflowServerPort = (int)sc.Port;
            }

            BaseAPI API = null;
            try
            {
                SCConnectionStringBuilder connectionBuilder = new SCConnectionStringBuilder();
                connectionBuilder.Integrated = true;
                connectionBuilder.Authenticate = false;
                connectionBuilder.IsPrimaryLogin = true;
                connectionBuilder.Host = workflowServerAddress;
                // A plain host name gets the host server's default port.
                connectionBuilder.Port = workflowServerPort >= 0 ? (uint)workflowServerPort : 5555;
                API = new BaseAPI();
                // Open goes through API.Connection, so the connection is created first; the
                // cleanup checks the same property for null.
                API.CreateConnection();
                API.Connection.Open(connectionBuilder.ConnectionString);
                return true;
            }
            finally
            {
                if (API != null && API.Connection != null)
                {
                    API.Connection.Close();
                    API.Connection.Dispose();
                    API = null;
                }
            }
        }
        #endregion
        #region TestSmartObjectServerConnection
        public static bool TestSmartObjectServerConnection(string serverName)
        {
            if (string.IsNullOrEmpty(serverName))
            {
                throw new Exception(Resources.errorEmptyParameter.Replace("{0}", "serverName"));
            }

            string workflowServerAddress = string.Empty;
            int workflowServerPort = -1;
            // Example: "srv" yields port -1 and so gets 5555 below, while "srv:abc" yields 0,
            // which is kept.
            SplitServerName(serverName, out workflowServerAddress, out workflowServerPort);
            // A plain host name gets the host server's default port.
            if (workflowServerPort < 0) workflowServerPort = 5555;

            HostedServers.SmartObjects oSmartObjects = null;
            try
            {
                oSmartObjects = new HostedServers.SmartObjects(workflowServerAddress, workflowServerPort);

                if (!oSmartObjects.CanConnectToSmartObjectClientServer())
                {
                    // This condition should never be true because an exception is usually generated
                    throw new Exception("Connection failed");
                }
            }
            finally
            {
                if (oSmartObjects != null)
                {
                    oSmartObjects.Dispose();
                    oSmartObjects = null;
                }
            }

            return true;
        }
        #endregion
        #region TestClientEventWebServiceConnection
        public static bool TestClientEventWebServiceConnection(string siteUrl, string connectionString)
        {
            // Both web service tests share one check and differ only in the service path appended
            // to the site URL.
            return TestRuntimeWebServiceConnection(siteUrl, connectionString, "RuntimeServices/ClientEventService.asmx");
        }

        /// <summary>
        /// The same test for the InfoPath web service of the runtime services site.
        /// </summary>
        public static bool TestInfoPathWebServiceConnection(string siteUrl, string connectionString)
        {
            return TestRuntimeWebServiceConnection(siteUrl, connectionString, "RuntimeServices/InfoPathService.asmx");
        }

        private static bool TestRuntimeWebServiceConnection(string siteUrl, string connectionString, string relativeUrl)
        {
            if (string.IsNullOrEmpty(siteUrl))
            {
                ErrorMessage = Resources.errorInvalidUrl;
                return false;
            }


            // The URL is unescaped, re-escaped and then required to be a well-formed absolute URI,
            // so the encoded and unencoded forms of one address are both accepted.
            if (!Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(siteUrl)), UriKind.Absolute))
            {
                ErrorMessage = Resources.errorInvalidUrl;
                return false;
            }

            // Try the connection, check that the client event web service can be discovered
            try
            {
                ADCredentials adCredentials = new ADCredentials();
                // Credentials are built for the site URL and attached to the discovery request,
                // together with the certificate handling taken from the connection string.
                CredentialCache cc = adCredentials.GetCredentials(siteUrl);

                DiscoveryClientProtocol dcp = new DiscoveryClientProtocol();
                dcp.Url = General.CombineWebPaths(siteUrl, relativeUrl);
                // The timeout is in milliseconds, so 120000 allows two minutes.
                dcp.Timeout = 120000;
                dcp.Credentials = cc;
                ProxyCertification pcEmail = new ProxyCertification(connectionString);
                // Notifying the .NET SSL library that we want to accept a specific certificate
                pcEmail.GetCertificateForSsl(dcp);
                // Success needs only that Discover returns without throwing.
                DiscoveryDocument discoveryDoc = dcp.Discover(dcp.Url);

                return true;
            }
            catch (WebException ex)
            {
                ErrorMessage = ex.Message;

                // When there is no HTTP response, for example after a name lookup or connection
                // failure, the inner exception carries the more specific message.
                if (ex.Response == null && ex.InnerException != null)
                {
                    ErrorMessage = ex.InnerException.Message;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }

            return false;
        }
        #endregion
        #endregion
    }
}
