/*
 * Serves a request by first sorting query-string and form fields into three reserved control
 * values plus a bag of other input properties, and then calling ExecuteSO with that state.
 * FlushFileToClient streams a stream to the response as a file attachment, in chunks.
 * GetConnectionString builds a host-server connection string from app settings and the caller's
 * forms credentials, and it asks IsIntegratedLabel whether integrated security applies. All
 * per-request state lives in instance fields, so the handler is never reused between requests.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.Web;

namespace SourceCode.Viewflow.SLViewer.Web
{
    public partial class File : IHttpHandler
    {
        /// <summary>
        /// Reserved request values, filled by setRequestVariables before ExecuteSO runs; a value
        /// read later overwrites one read earlier.
        /// </summary>
        private string _SOID;
        private string _ReturnProperty;
        private string _controlType;
        /// <summary>
        /// Parsed list of integrated security labels, shared by all instances and loaded from
        /// settings the first time IsIntegratedLabel runs.
        /// </summary>
        private static string[] _integratedLabels;
        /// <summary>
        /// Holds every request key other than the three reserved ones, upper-cased. A key present
        /// in both the query string and the form keeps both values, because Add appends rather than
        /// replaces.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection _SOInputProperties = new System.Collections.Specialized.NameValueCollection();

        public void ProcessRequest(HttpContext context)
        {
            // The query string is read before the form, so for the reserved keys a form value
            // replaces a query-string value of the same name.
            setRequestVariables(context.Request.QueryString);
            setRequestVariables(context.Request.Form);

            ExecuteSO(context);
        }

        public bool IsReusable
        {
            get
            {
                // Each request gets a fresh instance because the fields above hold that request's
                // values.
                return (false);
            }
        }

        private void setRequestVariables(System.Collections.Specialized.NameValueCollection Collection)
        {
            foreach (string Key in Collection)
            {
                // Reserved keys match regardless of case, so both _soid and _SoId set _SOID.
                switch (Key.ToUpperInvariant())
                {
                    case "_SOID":
                        _SOID = Collection[Key];
                        break;
                    case "_RETURNPROPERTY":
                        _ReturnProperty = Collection[Key];
                        break;
                    case "_CONTROLTYPE":
                        _controlType = Collection[Key];
                        break;
                    default:
                        _SOInputProperties.Add(Key.ToUpper(), Collection[Key]);
                        break;
                }
            }
        }

        /// <summary>
        /// Sends stream.Length bytes in reads of at most 5000 bytes and stops early if the client
        /// disconnects. For a 12000-byte stream the reads are 5000, 5000 and 2000 bytes. The stream
        /// must report its Length, because that value drives both the loop and the Content-Length
        /// header.
        /// </summary>
        protected void FlushFileToClient(Stream stream, string fileName, HttpContext context)
        {
            long dataLengthToRead = stream.Length;
            long chunkSize = dataLengthToRead >= 5000 ? 5000 : dataLengthToRead;
            byte[] buffer = new byte[dataLengthToRead];

            // Clears anything already buffered, so that only these headers and the file bytes are
            // sent.
            context.Response.Clear();
            context.Response.ClearContent();
            context.Response.BufferOutput = true;

            // Removes every character not allowed in file names before the name goes into the
            // header; for example, a:b.txt becomes ab.txt.
            fileName = Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
            // The quoted plain name is sent alongside a UTF-8 percent-encoded filename* so that
            // non-ASCII names survive. Quote characters cannot break the header because they were
            // stripped above.
            var contentDispositionHeader = $"attachment; filename=\"{fileName}\"; filename*=UTF-8''{Uri.EscapeDataString(fileName)}";
            // Browsers reported as IE with a major version below 9 get only the percent-encoded
            // name, unquoted.
            if (context.Request.Browser.Browser == "IE" && context.Request.Browser.MajorVersion < 9) //IE doesn't like whitespace so remove the quotes IF < v-9 
            {
                contentDispositionHeader = $"attachment; filename={Uri.EscapeDataString(fileName)}";
            }
            context.Response.AddHeader("Content-Disposition", contentDispositionHeader);
            context.Response.AddHeader("Content-Length", stream.Length.ToString());
            context.Response.ContentType = "application/octet-stream";

            // Each pass subtracts the bytes actually read, which can be fewer than chunkSize.
            while (dataLengthToRead > 0 && context.Response.IsClientConnected)
            {
                var lengthRead = stream.Read(buffer, 0, (int)chunkSize);
                context.Response.OutputStream.Write(buffer, 0, lengthRead);

                dataLengthToRead -= lengthRead;
            }
        }

        /// <summary>
        /// The setting is a comma-separated list; empty entries are dropped and matching ignores
        /// case. When the setting is absent, a built-in default list is used. The result is cached
        /// in the static field, so a later settings change is not picked up while that field stays
        /// populated.
        /// </summary>
        private static bool IsIntegratedLabel(string securityLabel)
        {
            if (_integratedLabels == null)
            {
                _integratedLabels = (ConfigurationManager.AppSettings["IntegratedSecurityLabels"] ?? "CALRELIO").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            foreach (string integratedLabel in _integratedLabels)
            {
                if (string.Equals(securityLabel, integratedLabel, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// useWorkflowPort chooses WorkflowPort (default 5252) instead of HostPort (default 5555);
        /// HostName defaults to localhost. A forms-authenticated caller gets an explicit user name,
        /// password, domain and security label. Any other caller gets integrated security.
        /// </summary>
        private static string GetConnectionString(bool useWorkflowPort)
        {
            SCConnectionStringBuilder SCConnectionStringBuilder1 = null;
            SCConnectionStringBuilder1 = new SCConnectionStringBuilder();

            // Setup the connectionstring
            string HostName = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
            uint HostPort = uint.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", System.Globalization.CultureInfo.InvariantCulture);
            uint WorkflowPort = uint.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", System.Globalization.CultureInfo.InvariantCulture);
            string DefaultAuthData = ConfigurationManager.AppSettings["DefaultAuthData"] ?? "";
            string UserAuthDataHeader = ConfigurationManager.AppSettings["UserAuthDataHeader"] ?? "";
            // When a header name is configured and the request carries that header, the header's
            // value replaces DefaultAuthData. That value is only applied on the forms path below.
            if (!string.IsNullOrEmpty(UserAuthDataHeader))
                DefaultAuthData = HttpContext.Current.Request.Headers[UserAuthDataHeader] != null
                    ? HttpContext.Current.Request.Headers[UserAuthDataHeader]
                    : DefaultAuthData;
            SCConnectionStringBuilder1.Host = HostName;
            if (useWorkflowPort)
            {
                SCConnectionStringBuilder1.Port = WorkflowPort;
            }
            else
            {
                SCConnectionStringBuilder1.Port = HostPort;
            }

            // Check if this is a Forms-Based connection
            FormsIdentity IdentityToUse = null;
            if (HttpContext.Current != null)
            {
                if (HttpContext.Current.User != null)
                {
                    IdentityToUse = HttpContext.Current.User.Identity as FormsIdentity;
                }
            }

            // Is Forms-based?
            if (IdentityToUse != null)
            {
                // Dig out some things we need
                FormsAuthenticationTicket AuthenticationTicket = IdentityToUse.Ticket;

                // Get credentials from the authentication handler
                AuthenticationCredentials Credentials = AuthenticationHandler.BuildCredentials(new AuthenticationHeader { UserName = IdentityToUse.Name, Token = AuthenticationTicket.UserData });
                string fullUser = Credentials.UserName;
                int sLchar = fullUser.IndexOf(':');
                int Dchar = fullUser.IndexOf('\\');
                string SecLabel = fullUser.Substring(0, sLchar);
                string Domain;
                string Username;
                if (Dchar > sLchar)
                {
                    Domain = fullUser.Substring(sLchar + 1, Dchar - sLchar - 1);
                    Username = fullUser.Substring(Dchar + 1);
                }
                else
                {
                    Domain = null;
                    Username = fullUser.Substring(sLchar + 1);
                }
                SCConnectionStringBuilder1.UserID = Username;
                SCConnectionStringBuilder1.Password = Credentials.Password;
                if (!string.IsNullOrEmpty(Domain))
                {
                    SCConnectionStringBuilder1.WindowsDomain = Domain;
                }
                SCConnectionStringBuilder1.SecurityLabelName = SecLabel;
                if (!string.IsNullOrEmpty(DefaultAuthData))
                    SCConnectionStringBuilder1.AuthData = DefaultAuthData;

                // If the label is marked as an integrated label, integrated security should be used
                if (IsIntegratedLabel(SecLabel))
                {
                    SCConnectionStringBuilder1.Integrated = true;
                }
                else
                {
                    SCConnectionStringBuilder1.Integrated = false;
                }
            }
            else
            {
                SCConnectionStringBuilder1.Integrated = true;
            }

            SCConnectionStringBuilder1.IsPrimaryLogin = true;

            return (SCConnectionStringBuilder1.ConnectionString);
        }
    }
}
