using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Collections.ObjectModel;
using System.Windows;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Plugins;
using SourceCode.Framework;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SharePoint.WebServices.Client;
using System.Reflection;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    /// <summary>
    /// Static helpers shared by the browser tree items: local data path, URL checks, message boxes
    /// and the security label lookup.
    /// </summary>
    public class BrowserHelper
    {

        /// <summary>
        /// Set as a side effect of RegisterdProviderForSite, which clears it before examining
        /// each provider, so it only holds the label of the provider last examined.
        /// </summary>
        private static string _securityLabel = string.Empty;

        #region "Public methods"

        /// <summary>
        /// Builds LocalApplicationData\Company\ProductName from this assembly's attributes; a
        /// missing attribute leaves that part empty, and Path.Combine then skips it.
        /// </summary>
        internal static string LocalApplicationDataPath()
        {
            string Company = String.Empty;
            string ProductName = string.Empty;

            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            if (attributes.Length > 0)
            {
                AssemblyCompanyAttribute titleAttribute = (AssemblyCompanyAttribute)attributes[0];

                if (null != titleAttribute)
                {
                    Company = titleAttribute.Company;
                }
            }

            attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (attributes.Length > 0)
            {
                AssemblyProductAttribute titleAttribute = (AssemblyProductAttribute)attributes[0];

                if (null != titleAttribute)
                {
                    ProductName = titleAttribute.Product;
                }
            }
            // Example: company "Acme" and product "Designer" give "<LocalAppData>\Acme\Designer".
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Company), ProductName);
        }

        #region "Verify SharePoint Url"
        /// <summary>
        /// Verify it's a valid SharePoint Url -
        /// If any required verification fails, it is not a valid entry
        /// </summary>
        /// <param name="InputURL">The URL is being verified.</param>
        /// <returns><c>true</c> if [is valid URL] [the specified input URL]; otherwise, <c>false</c>.</returns>
        public static Boolean IsValidURL(String InputURL)
        {
            // Each check below can only clear the flag, so one failed check is enough to reject
            // the input.
            Boolean isValid = true;
            // A null input throws here rather than returning false.
            if (InputURL.Length.Equals(0))
            {
                isValid = false;
            }

            if (!InputURL.ToLower().StartsWith("https://") && !InputURL.ToLower().StartsWith("http://"))
            {
                isValid = false;
            }

            // a url of just http:// or https:// is valid, but not valid user input
            if (InputURL.ToLower() == "http://")
            {
                isValid = false;
            }

            if (InputURL.ToLower() == "https://")
            {
                isValid = false;
            }

            return isValid;
        }

        #endregion

        #region "Error message boxes"

        /// <summary>
        /// Shows the share point error.
        /// </summary>
        /// <param name="ErrorTitle">The error title.</param>
        /// <param name="ErrorMessageString">The error message string.</param>
        public static ModalWindowButtonTypes ShowSharePointError(
            IntPtr ParentWindow,
            String ErrorTitle,
            String ErrorMessageString)
        {
            return ModalWindow.ShowMessage(
                                        ParentWindow,
                                        ModalWindowIconTypes.Error,
                                        ErrorTitle,
                                        ErrorMessageString,
                                        new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
        }

        /// <summary>
        /// Shows the share point information.
        /// </summary>
        /// <param name="InfoTitle">The info title.</param>
        /// <param name="InfoMessageString">The info message string.</param>
        public static ModalWindowButtonTypes ShowSharePointInformation(
                    IntPtr ParentWindow,
                    String InfoTitle,
                    String InfoMessageString)
        {
            return ModalWindow.ShowMessage(
                                            ParentWindow,
                                            ModalWindowIconTypes.Information,
                                            InfoTitle,
                                            InfoMessageString,
                                            new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
        }

        /// <summary>
        /// Shares the share point warning.
        /// </summary>
        /// <param name="WarningTitle">The warning title.</param>
        /// <param name="WarningMessageString">The warning message string.</param>
        public static ModalWindowButtonTypes ShowSharePointWarning(
                    IntPtr ParentWindow,
                    String WarningTitle,
                    String WarningMessageString)
        {
            // This is the only box with Yes and No; callers should compare the result against Yes
            // rather than OK.
            return ModalWindow.ShowMessage(
                                        ParentWindow,
                                        ModalWindowIconTypes.Warning,
                                        WarningTitle,
                                        WarningMessageString,
                                        new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No });
        }

        public static ModalWindowButtonTypes ShowSharePointWarningOK(
                    IntPtr ParentWindow,
                    String WarningTitle,
                    String WarningMessageString)
        {
            return ModalWindow.ShowMessage(
                                        ParentWindow,
                                        ModalWindowIconTypes.Warning,
                                        WarningTitle,
                                        WarningMessageString,
                                        new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
        }

        #endregion
        /// <summary>
        /// Resolves the label provider.
        /// </summary>
        /// <param name="userBrowserServer">The server.</param>
        /// <param name="spBrowser">The browser reference.</param>
        /// <param name="label">The label.</param>
        /// <param name="groupProvider">The group provider.</param>
        /// <returns></returns>
        public static bool HasGroupProvider(
                                            string userBrowserServer,
                                            SourceCode.Workflow.SharePoint.Common.Browser spBrowser,
                                            out string label,
                                            out string groupProvider)
        {
            // Stays false unless some label has a group provider whose init name matches the site
            // URL.
            bool LableexsistForProvider = false;
            string provider = null;
            label = null;
            groupProvider = null;
            SourceCode.Hosting.Client.SecurityManagementAPI securityManagementApi = null;
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer userUserRoleManagerApi = null;
            try
            {
                System.Collections.Generic.List<string> groupProviders = null;

                securityManagementApi = new SourceCode.Hosting.Client.SecurityManagementAPI();
                securityManagementApi.CreateConnection();
                // Both connections open against the same server; the finally block closes
                // whichever of them got a connection, even if the other one failed.
                securityManagementApi.Connection.Open(userBrowserServer);
                userUserRoleManagerApi = new SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer();
                userUserRoleManagerApi.CreateConnection();
                userUserRoleManagerApi.Connection.Open(userBrowserServer);
                // Labels are tried in the order the server returns them, and the first label with
                // a matching provider wins.
                System.Collections.ObjectModel.Collection<string> browserSearchLabels = new System.Collections.ObjectModel.Collection<string>(userUserRoleManagerApi.GetLabels());
                foreach (var item in browserSearchLabels)
                {
                    groupProviders = securityManagementApi.GetLabelGroupProviders(item);
                    if ((provider = RegisterdProviderForSite(securityManagementApi, spBrowser, item, groupProviders)) != null)
                    {
                        LableexsistForProvider = true;
                        // A label attribute read from the provider's init XML takes precedence
                        // over the label name being searched.
                        if (_securityLabel != null && _securityLabel != string.Empty)
                        {
                            label = _securityLabel;
                        }
                        else
                        {
                            label = item;
                        }
                        groupProvider = provider;
                        // Stops at the first match, so later labels are never asked for their
                        // providers.
                        break;

                    }

                }
            }
            finally
            {
                if (securityManagementApi != null && securityManagementApi.Connection != null)
                {
                    securityManagementApi.Connection.Close();
                    securityManagementApi.DeleteConnection();
                }
                if (userUserRoleManagerApi != null && userUserRoleManagerApi.Connection != null)
                {
                    userUserRoleManagerApi.Connection.Close();
                    userUserRoleManagerApi.DeleteConnection();
                }
            }

            return LableexsistForProvider;
        }
        /// <summary>
        /// Registers the provider for sharepointsite.
        /// </summary>
        /// <param name="_spBrowser">The browser reference.</param>
        /// <param name="label">The label.</param>
        /// <param name="providers">The providers. </param>
        /// <returns></returns>
        private static string RegisterdProviderForSite(SourceCode.Hosting.Client.SecurityManagementAPI securityManagementApi, SourceCode.Workflow.SharePoint.Common.Browser _spBrowser, string label, List<string> providers)
        {

            // Throws UriFormatException if the site context URL is not absolute.
            Uri SharePointUri = new Uri(_spBrowser.GetSiteContext().Url);
            foreach (var item in providers)
            {
                XmlDocument xmlDocument = null;
                try
                {
                    xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    XmlNode node = null;
                    _securityLabel = string.Empty;
                    // The XmlResolver is cleared before loading so the provider's init XML cannot
                    // pull in external entities.
                    xmlDocument.LoadXml(securityManagementApi.GetGroupProviderInit(label, item));
                    // Init blocks whose first child is a "label" element are skipped; only other
                    // first elements carry the name to compare.
                    if (!String.Equals(xmlDocument.SelectSingleNode("/init").ChildNodes[0].Name, "label",
                                       StringComparison.OrdinalIgnoreCase))
                    {
                        // If /init has no children, ChildNodes[0] throws before this null check is
                        // ever reached.
                        node = xmlDocument.SelectSingleNode("/init").ChildNodes[0];

                        if (node != null)
                        {
                            if (node.Attributes["label"] != null)
                            {
                                // SecurityLabel we will use to return
                                _securityLabel = node.Attributes["label"].Value;
                            }
                            //Here we are going to compare Uri, <name> parameter from group provider init and the sharePoint server

                            Uri groupProviderUri = new Uri(node.Attributes["name"].Value);
                            // A DNS site name and an IP provider name only match when one of the
                            // resolved addresses equals that IP.
                            if (SharePointUri.HostNameType == UriHostNameType.Dns && isIPUriType(groupProviderUri))
                            {
                                //Here if the sharePointUri is Dns type and groupProviderUri is Ip Type and both are on the same machine but diff uri and its valid scenario
                                if (isSameHost(SharePointUri.DnsSafeHost, groupProviderUri.DnsSafeHost))
                                {
                                    return item;
                                }
                            }
                            else if (groupProviderUri.HostNameType == UriHostNameType.Dns && isIPUriType(SharePointUri))
                            {
                                if (isSameHost(groupProviderUri.DnsSafeHost, SharePointUri.DnsSafeHost))
                                {
                                    return item;
                                }
                            }
                            else if (groupProviderUri == SharePointUri)
                            {
                                return item;
                            }

                        }
                    }
                }
                finally
                {
                    xmlDocument = null;
                }

            }

            return null;
        }


        /// <summary>
        /// Determines whether [is I p URI type] [the specified URI].
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns>
        /// 	<c>true</c> if [is I p URI type] [the specified URI]; otherwise, <c>false</c>.
        /// </returns>
        private static bool isIPUriType(Uri uri)
        {
            // IPv4 or IPv6 literal hosts count; DNS names and other host types do not.
            if (uri.HostNameType == UriHostNameType.IPv4 || uri.HostNameType == UriHostNameType.IPv6)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Determines whether [is same host] [the specified host to resolve].
        /// </summary>
        /// <param name="hostToResolve">The host to resolve.</param>
        /// <param name="ipToCompare">The ip to compare.</param>
        /// <returns>
        ///   <c>true</c> if [is same host] [the specified host to resolve]; otherwise, <c>false</c>.
        /// </returns>
        private static bool isSameHost(string hostToResolve, string ipToCompare)
        {
            //get the ip address of given host
            foreach (IPAddress address in Dns.GetHostAddresses(hostToResolve))
            {
                // The match is an exact text comparison with IPAddress.ToString(), so a bracketed
                // IPv6 DnsSafeHost or a zero-padded IPv4 address will not match.
                if (address.ToString() == ipToCompare) return true;
            }
            return false;
        }
        #endregion
    }

}
