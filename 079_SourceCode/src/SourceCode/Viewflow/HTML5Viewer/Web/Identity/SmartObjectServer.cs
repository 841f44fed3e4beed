/*
 * Opens a client connection of SmartObjectClientServer for the current web request and exposes it
 * through Server until Dispose. The constructor first builds the connection string from
 * appSettings and the request's forms identity, then impersonates a non-claims Windows caller and
 * opens the connection under that identity. Forms users log in with explicit credentials split
 * from their user name, and their security label decides integrated mode; all other callers use
 * integrated login.
 */
using SourceCode.Security.Web;
using SourceCode.SmartObjects.Client;
using SourceCode.Viewflow.HTML5Viewer.Web.Interfaces;
using System;
using System.Configuration;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using SourceCode.Hosting.Client.BaseAPI;
using System.Globalization;

namespace SourceCode.Viewflow.HTML5Viewer.Web.Identity
{
    public class SmartObjectServer : IDisposable
    {
        SourceCode.SmartObjects.Client.SmartObjectClientServer server;

        /// <summary>
        /// Gets the CALRELIO SmartObjectServer object
        /// </summary>
        public SourceCode.SmartObjects.Client.SmartObjectClientServer Server
        {
            get { return server; }

        }

        /// <summary>
        /// Comma-separated labels from IntegratedSecurityLabels, loaded once on first use and
        /// shared by every instance for the app domain's lifetime.
        /// </summary>
        private static string[] _integratedLabels;
        private WindowsImpersonationContext wic;
        string connectionString;

        public SmartObjectServer()
        {
            connectionString = GetConnectionString(false);

            var identity = System.Web.HttpContext.Current.User.Identity;
            //if its a Windows identity and not a Claims Identity, then impersonate
            if (!IdentityHelper.IsClaimsIdentity(identity) && identity is WindowsIdentity)
            {
                // Impersonation stays active for this object's whole lifetime and is undone in
                // Dispose, or at once when the connection cannot be opened, so this object must
                // always be disposed.
                wic = ((WindowsIdentity)identity).Impersonate();
            }
            try
            {
                server = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
                server.Connection = server.CreateConnection();
                server.Connection.Open(connectionString);
            }
            catch
            {
                // A failed open ends impersonation here and rethrows, since the caller never
                // receives an object it could dispose.
                if (wic != null)
                {
                    wic.Undo();
                    wic.Dispose();
                    wic = null;
                }
                throw;
            }
        }


        private static bool IsIntegratedLabel(string securityLabel)
        {
            // Load from Configuration
            if (_integratedLabels == null)
            {
                // A missing setting falls back to a single built-in label. Empty entries from
                // stray commas are dropped, so "A,,B" leaves A and B, and the matching below
                // ignores case.
                _integratedLabels = (ConfigurationManager.AppSettings["IntegratedSecurityLabels"] ?? "CALRELIO").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            foreach (string integratedLabel in _integratedLabels)
                if (String.Equals(securityLabel, integratedLabel, StringComparison.InvariantCultureIgnoreCase))
                    return true;

            return false;
        }

        /// <summary>
        /// Returns the connection string to the server
        /// </summary>
        /// <param name="useWorkflowPort">Use the Workflow Port</param>
        /// <returns></returns>
        private static string GetConnectionString(bool useWorkflowPort)
        {
            SCConnectionStringBuilder connBuilder = null;
            connBuilder = new SCConnectionStringBuilder();

            // Unset settings fall back to localhost, host port 5555 and workflow port 5252; a port
            // that is set but not numeric makes UInt32.Parse throw.
            String hostName = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
            UInt32 hostPort = UInt32.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", CultureInfo.InvariantCulture);
            UInt32 workflowPort = UInt32.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", CultureInfo.InvariantCulture);

            String authData = ConfigurationManager.AppSettings["DefaultAuthData"] ?? "";
            String authDataKey = ConfigurationManager.AppSettings["UserAuthDataHeader"] ?? "";
            // When UserAuthDataHeader names a request header, that header's value replaces
            // DefaultAuthData, but only if the request carries it; the result is applied only for
            // forms users below.
            if (!String.IsNullOrEmpty(authDataKey))
            {
                authData = HttpContext.Current.Request.Headers[authDataKey] ?? authData;
            }

            connBuilder.Host = hostName;
            if (useWorkflowPort)
                connBuilder.Port = workflowPort;
            else
                connBuilder.Port = hostPort;


            // Only forms-authenticated users get explicit credentials. A missing context, a
            // missing user or a non-forms identity falls through to integrated login in the else
            // branch.
            var formsIdentity = (HttpContext.Current == null || HttpContext.Current.User == null) ? null : HttpContext.Current.User.Identity as FormsIdentity;
            if (formsIdentity != null)
            {
                var ticket = formsIdentity.Ticket;
                var credentials = AuthenticationHandler.BuildCredentials(new AuthenticationHeader()
                {
                    UserName = formsIdentity.Name,
                    Token = ticket.UserData
                });
                String userName = credentials.UserName;
                int userDomain = userName.IndexOf(':');
                int userIdentifier = userName.IndexOf('\\');
                String securityLabelName = userName.Substring(0, userDomain);
                string windowsDomain, userID;

                // A backslash that comes before the colon is not taken as a domain separator, so
                // all text after the colon becomes the user id.
                if (userIdentifier > userDomain)
                {
                    windowsDomain = userName.Substring(userDomain + 1, userIdentifier - userDomain - 1);
                    userID = userName.Substring(userIdentifier + 1);
                }
                else
                {
                    windowsDomain = null;
                    userID = userName.Substring(userDomain + 1);
                }

                connBuilder.UserID = userID;
                connBuilder.Password = credentials.Password;
                if (!String.IsNullOrEmpty(windowsDomain)) connBuilder.WindowsDomain = windowsDomain;
                connBuilder.SecurityLabelName = securityLabelName;
                if (!String.IsNullOrEmpty(authData))
                    connBuilder.AuthData = authData;

                // Labels listed in IntegratedSecurityLabels keep integrated mode even with
                // explicit credentials; any other label turns it off.
                if (IsIntegratedLabel(securityLabelName))
                    connBuilder.Integrated = true;
                else
                    connBuilder.Integrated = false;
            }
            else
            {
                connBuilder.Integrated = true;
            }

            connBuilder.IsPrimaryLogin = true;

            return connBuilder.ConnectionString;
        }

        public void Dispose()
        {
            if (wic != null)
            {
                wic.Undo();
                wic.Dispose();
            }

            // Impersonation was already undone above, so the connection is closed and deleted
            // under the context that was active before it. Clearing server makes a second call
            // skip this block.
            if (server != null && server.Connection != null)
            {
                server.Connection.Close();
                server.Connection.Dispose();
                server.DeleteConnection();
            }
            server = null;
        }

    }
}
