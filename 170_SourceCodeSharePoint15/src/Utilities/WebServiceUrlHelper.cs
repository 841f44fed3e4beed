using System.Collections.Generic;
using System.Security.Principal;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;

namespace SourceCode.SharePoint15.Utilities
{
    public class WebServiceUrlHelper
    {
        private string _sharePointSiteUrl = string.Empty;

        public WebServiceUrlHelper(string sharePointSiteUrl)
        {
            _sharePointSiteUrl = sharePointSiteUrl;
        }

        /// <summary>
        /// Returns the URL of the Web Service Environment Field whose value matches the protocol of the sharepoint site.
        /// Assumes https:// if the sharepoint site is not known.
        /// Falls back on the default field, or the first available field, if no field matches the protocol.
        /// </summary>
        /// <returns></returns>
        private string GetK2WebServiceUrlEnvironmentField()
        {
            string returnValue = string.Empty;
            var others = new List<WebServiceField>();
            WebServiceField defaultField = null;

            // The lookup runs as the process identity rather than the impersonated caller, and the
            // previous identity comes back when the using block ends.
            using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
            {
                using (var mgr = new EnvironmentSettingsManager(true, false))
                {
                    mgr.ConnectToServer(DesignHelper.GetSmartObjectServerConnectionString());
                    mgr.InitializeSettingsManager(true);
                    mgr.Refresh();
                    foreach (var item in mgr.CurrentEnvironment.EnvironmentFields)
                    {
                        if (item is WebServiceField)
                        {
                            if ((item as WebServiceField).IsDefaultField)
                                defaultField = item as WebServiceField;
                            else
                                others.Add(item as WebServiceField);
                        }
                    }

                    // The protocol is taken from the site URL prefix. Anything not starting with
                    // "https:" is treated as http, and an unknown site is assumed to use https.
                    if (!string.IsNullOrEmpty(_sharePointSiteUrl))
                    {
                        FindWebServiceURLForProtocol(
                            _sharePointSiteUrl.StartsWith("https:", System.StringComparison.InvariantCultureIgnoreCase)
                                ? "https:"
                                : "http:", defaultField, others, out returnValue);
                    }
                    else
                    {
                        // We don't have hold on to the site, but we still need to get the URL. We can only assume HTTPS 
                        FindWebServiceURLForProtocol("https:", defaultField, others, out returnValue);
                    }
                }
            }

            return returnValue;
        }


        private static void FindWebServiceURLForProtocol(string protocol, WebServiceField defaultField, List<WebServiceField> possibilities, out string result)
        {
            result = string.Empty;

            // The order of preference is: the default field when its value matches the protocol,
            // then a field whose name matches the SSL naming rule, then any field with a matching
            // protocol, then the default field, then the first other field. If none of these
            // exists, the result is empty.
            if ((defaultField != null) && defaultField.Value.StartsWith(protocol, System.StringComparison.InvariantCultureIgnoreCase))
            {
                result = defaultField.WebServiceURL;
                return;
            }

            // The default field does not meet the protocol requirements, so we need to look for other options
            foreach (var item in possibilities)
            {
                // In the cases where we want a https: URL, only assume https if the field has "SSL" in the name.
                // In the cases where we want a http: URL, only asume http:// if the field does NOT have "SSL" in the name
                var containsSSL = item.FieldName.ToLowerInvariant().Contains("ssl");
                if (((protocol.Equals("https:", System.StringComparison.InvariantCultureIgnoreCase) && containsSSL)) ||
                    ((protocol.Equals("http:", System.StringComparison.InvariantCultureIgnoreCase) && !containsSSL)))
                {
                    if (item.Value.StartsWith(protocol, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = item.WebServiceURL;
                        break;
                    }
                }
            }

            // If we could not find any environmentfield with the right naming convention to match the protocol, find anything that does match the protocol.
            if (string.IsNullOrEmpty(result))
            {
                foreach (var item in possibilities)
                {
                    if (item.Value.StartsWith(protocol, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = item.WebServiceURL;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(result))
                {
                    // if, after all the inspecting, there is still no result, we just fall back on the defaultfield we know nothing about the environment fields et all.
                    if (defaultField != null)
                        result = defaultField.WebServiceURL;
                    else
                    {
                        if (possibilities.Count > 0)
                        {
                            result = possibilities[0].WebServiceURL;
                        }
                        else
                        {
                            result = "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the web service url that returns data
        /// </summary>
        /// <returns></returns>
        public string GetWebServiceUrl()
        {
            var url = GetK2WebServiceUrlEnvironmentField();

            // A slash is added only when the base does not end in one. An empty base therefore
            // gives a path that starts with a slash and has no host.
            url = url.EndsWith("/") ? url + "SP15EventService/RemoteEventService.svc" : url + "/SP15EventService/RemoteEventService.svc";

            return url;
        }

        /// <summary>
        /// Returns the remote event service web hook url
        /// </summary>
        /// <returns></returns>
        public string GetWebHookServiceUrl()
        {
            var url = GetK2WebServiceUrlEnvironmentField();

            url = url.EndsWith("/") ? url + "SP15EventService/api/spwebhook" : url + "/SP15EventService/api/spwebhook";

            return url;
        }
    }
}
