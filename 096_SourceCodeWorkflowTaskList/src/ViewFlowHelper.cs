/*
 * Works out where to send a user who wants to view a workflow process instance. The GetRedirectUrl
 * overloads narrow their inputs step by step, first parsing the host port, then splitting an
 * optional port off the server name. The last overload connects to the workflow server as the
 * current user, takes the instance's default view and looks up its URL template by name in an XML
 * file. Placeholder tags in that template are then filled by RunTagReplacement. If anything in the
 * lookup fails, an error view from the same XML file is used instead, and it is also tag-replaced.
 */
using System.Xml;
using System.Security.Principal;
using System.Web;
using System.IO;
using System.Text;
using System;

namespace SourceCode.Workflow.TaskList
{
    public static class ViewFlowHelper
    {

        /// <summary>
        /// Workflow server port used when the server argument carries no :port suffix.
        /// </summary>
        static readonly uint DEFAULTK2SERVERPORT = 5252;

        /// <summary>
        /// Selects the fallback error view when the XML file marks none with HandleErrors. None
        /// selects neither view, and SilverLightView also leaves the error message off the URL.
        /// </summary>
        public enum ErrorViewType
        {
            None,
            SilverLightView,
            OriginalView
        }

        public static string GetRedirectUrl(string K2Server, string hostServerName, string hostServerPort, int procInstId, string xmlPath, string webServicesURL, string currentSiteUrl, ErrorViewType errorViewType)
        {
            // A non-numeric port throws FormatException here, before any connection is made; a
            // null string converts to 0.
            uint hostPort = Convert.ToUInt32(hostServerPort);

            return (GetRedirectUrl(K2Server, hostServerName, hostPort, procInstId, xmlPath, webServicesURL, currentSiteUrl, errorViewType));
        }

        public static string GetRedirectUrl(string K2Server, string hostServerName, uint hostServerPort, int procInstId, string xmlPath, string webServicesURL, string currentSiteUrl, ErrorViewType errorViewType)
        {
            string k2ServerName = K2Server;
            uint k2ServerPort = DEFAULTK2SERVERPORT;

            // For example, srv:5555 gives name srv and port 5555, while srv alone keeps the
            // default port. Only the first two parts are used, and the port part must fit in 16
            // bits or the conversion throws.
            if (K2Server.Contains(":"))
            {
                k2ServerName = K2Server.Split(new char[] { ':' })[0];
                k2ServerPort = Convert.ToUInt16(K2Server.Split(new char[] { ':' })[1]);
            }

            return GetRedirectUrl(k2ServerName, k2ServerPort, hostServerName, hostServerPort, procInstId, xmlPath, webServicesURL, currentSiteUrl, errorViewType);

        }

        public static string GetRedirectUrl(string k2ServerName, uint k2ServerPort, string hostServerName, uint hostServerPort, int procInstId, string xmlPath, string webServicesURL, string currentSiteUrl, ErrorViewType errorViewType)
        {
            string redirectUrl = string.Empty;

            WindowsImpersonationContext ctx = null;
            IIdentity identity = HttpContext.Current.User.Identity;

            try
            {
                SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder connString = new SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder();
                connString.Host = k2ServerName;
                connString.Port = k2ServerPort;
                connString.IsPrimaryLogin = true;

                //if we don't have windows authentication, use the profile to get the security
                if (!Utils.IsWindowsAuthentication())
                {
                    // With no profile, the connection asks for integrated login, but no
                    // impersonation is started on this path.
                    if (HttpContext.Current.Profile != null)
                    {
                        connString.UserID = HttpContext.Current.Profile["CurrentUser"].ToString();
                        connString.Password = HttpContext.Current.Profile["Access"].ToString();
                        connString.SecurityLabelName = HttpContext.Current.Profile["SecurityLabel"].ToString();
                        connString.AuthData = "1";
                        connString.Integrated = false;
                    }
                    else
                    {
                        //something is wrong with the profile or the client is trying to spoof the login
                        connString.Integrated = true;
                    }
                }
                else
                {
                    connString.Integrated = true;
                    // Impersonation lasts until the finally block, covering the connection, the
                    // XML file reads and the tag replacement.
                    ctx = ((WindowsIdentity)identity).Impersonate();
                }

                string sUrl = string.Empty;

                using (SourceCode.Workflow.Client.Connection con = new SourceCode.Workflow.Client.Connection())
                {
                    con.Open(string.Format("{0}:{1}", k2ServerName, k2ServerPort.ToString()), connString.ToString());

                    // The first view flagged Default wins. With none, sUrl stays empty and the
                    // result is an empty string after tag replacement.
                    foreach (SourceCode.Workflow.Client.View view in con.GetProcessInstanceViews(procInstId))
                    {
                        if (view.Default)
                        {
                            sUrl = GetUrlFromXml(xmlPath, view.Name);
                            break;
                        }
                    }
                }

                redirectUrl = RunTagReplacement(sUrl, webServicesURL, currentSiteUrl, k2ServerName, k2ServerPort, hostServerName, hostServerPort, procInstId);
            }
            catch (Exception ex)
            {
                // A failed connection, an unreadable file or a view name missing from the XML all
                // land here. Error views other than SilverLightView get the URL-encoded exception
                // message appended as an ErrorMessage parameter.
                string url = string.Empty;
                if (errorViewType.Equals(ErrorViewType.SilverLightView))
                    url = GetErrorUrlFromXml(xmlPath, errorViewType);
                else
                    url = GetErrorUrlFromXml(xmlPath, errorViewType) + "&ErrorMessage=" + HttpUtility.UrlEncode(ex.Message);

                redirectUrl = RunTagReplacement(url, webServicesURL, currentSiteUrl, k2ServerName, k2ServerPort, hostServerName, hostServerPort, procInstId);
            }
            finally
            {
                if (ctx != null)
                    ctx.Undo();
            }

            return redirectUrl;
        }

        /// <summary>
        /// Returns null when the file does not exist, which RunTagReplacement turns into an empty
        /// string. An unknown view name makes the node lookup return null and throw, which sends
        /// the caller into its error path.
        /// </summary>
        private static string GetUrlFromXml(string xmlPath, string viewName)
        {
            string fileViewTypeXml = xmlPath;

            if ((new FileInfo(fileViewTypeXml)).Exists)
            {
                XmlDocument viewTypeXml = new XmlDocument();
                // With no XmlResolver set, external references in the file are not fetched while
                // loading.
                viewTypeXml.XmlResolver = null;
                viewTypeXml.Load(fileViewTypeXml);

                return viewTypeXml.SelectSingleNode(string.Format("ViewTypes/ViewType[@Name='{0}']", viewName)).SelectSingleNode("Url").InnerText;
            }
            else
                return null;

        }

        private static string GetErrorUrlFromXml(string xmlPath, ErrorViewType errorViewType)
        {
            string fileViewTypeXml = xmlPath;

            XmlDocument viewTypeXml = new XmlDocument();
            viewTypeXml.XmlResolver = null;
            viewTypeXml.Load(fileViewTypeXml);

            // A view marked HandleErrors='true' takes priority over the type-based fallback. With
            // neither found, for example with ErrorViewType None, nodeError stays null and reading
            // Url throws out of the caller's catch block.
            XmlNode nodeError = viewTypeXml.SelectSingleNode("ViewTypes/ViewType[@HandleErrors='true']");
            if (nodeError == null)
            {
                if (errorViewType.Equals(ErrorViewType.SilverLightView))
                    nodeError = viewTypeXml.SelectSingleNode("ViewTypes/ViewType[@Name='ProcessView']");
                else if (errorViewType.Equals(ErrorViewType.OriginalView))
                    nodeError = viewTypeXml.SelectSingleNode("ViewTypes/ViewType[@Name='ProcessView2003']");
            }
            return nodeError.SelectSingleNode("Url").InnerText;
        }

        /// <summary>
        /// Replaces every occurrence of each tag in this fixed order. For example,
        /// [K2SERVERNAME]:[K2SERVERPORT]/x?id=[PROCESSINSTANCEID] with srv, 5252 and 42 gives
        /// srv:5252/x?id=42. Tags are case-sensitive, and a replacement value that contains a later
        /// tag gets that tag replaced too.
        /// </summary>
        public static string RunTagReplacement(string originalString, string webServicesURL, string currentSiteUrl, string k2ServerName, uint k2ServerPort, string hostServerName, uint hostServerPort, int processInstanceId)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(originalString);

            return sb.Replace("[CURRENTSITEURL]", currentSiteUrl)
                     .Replace("[K2SITEURL]", webServicesURL)
                     .Replace("[K2SERVERNAME]", k2ServerName)
                     .Replace("[K2SERVERPORT]", k2ServerPort.ToString())
                     .Replace("[HOSTSERVERNAME]", hostServerName)
                     .Replace("[HOSTSERVERPORT]", hostServerPort.ToString())
                     .Replace("[PROCESSINSTANCEID]", processInstanceId.ToString())
                     .ToString();
        }
    }

}
