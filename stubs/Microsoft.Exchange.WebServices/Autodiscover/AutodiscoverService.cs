// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>
    /// Plain-XML autodiscover: asks https://DOMAIN and then https://autodiscover.DOMAIN for the
    /// mailbox's settings, follows a redirection the callback accepts, and gives the EWS URL.
    /// </summary>
    public class AutodiscoverService
    {
        private const string RequestNamespace = "http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006";
        private const string ResponseSchema = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a";
        private const int MaxRedirections = 10;

        private readonly ExchangeService _service;

        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Addressing = "http://www.w3.org/2005/08/addressing";
        private static readonly XNamespace SoapAutodiscover = "http://schemas.microsoft.com/exchange/2010/Autodiscover";

        public AutodiscoverService(ExchangeService service)
        {
            _service = service;
        }

        /// <summary>
        /// Autodiscover by SOAP, at autodiscover.DOMAIN and then DOMAIN.
        /// </summary>
        public AutodiscoverService()
        {
        }

        public ExchangeCredentials Credentials { get; set; }

        public AutodiscoverRedirectionUrlValidationCallback RedirectionUrlValidationCallback { get; set; }

        /// <summary>Kept for the caller's setting: requests are not traced here.</summary>
        public bool TraceEnabled { get; set; }

        /// <summary>Kept for the caller's setting: no directory is searched here.</summary>
        public bool EnableScpLookup { get; set; }

        /// <summary>The headers of the last response.</summary>
        public System.Collections.Generic.IDictionary<string, string> HttpResponseHeaders { get; } = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The version of the server that answered the last SOAP request.</summary>
        public ExchangeServerInfo ServerInfo { get; private set; }

        public GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames)
        {
            var request = new XElement(SoapAutodiscover + "Request",
                new XElement(SoapAutodiscover + "Users", new XElement(SoapAutodiscover + "User", new XElement(SoapAutodiscover + "Mailbox", userSmtpAddress))),
                new XElement(SoapAutodiscover + "RequestedSettings", userSettingNames.Select(n => new XElement(SoapAutodiscover + "Setting", n.ToString()))));
            var result = new GetUserSettingsResponse();
            foreach (var setting in Call(userSmtpAddress.Substring(userSmtpAddress.IndexOf('@') + 1), "GetUserSettings", request).Descendants().Where(x => x.Name.LocalName == "UserSetting"))
            {
                UserSettingName name;
                if (!Enum.TryParse(Value(setting, "Name"), out name))
                    continue;

                var connections = setting.Elements().FirstOrDefault(x => x.Name.LocalName == "ProtocolConnections");
                if (connections == null)
                {
                    result.Settings[name] = Value(setting, "Value");
                    continue;
                }

                var collection = new ProtocolConnectionCollection();
                foreach (var connection in connections.Elements())
                    collection.Connections.Add(new ProtocolConnection { Hostname = Value(connection, "Hostname"), Port = int.Parse(Value(connection, "Port") ?? "0"), EncryptionMethod = Value(connection, "EncryptionMethod") });
                result.Settings[name] = collection;
            }
            return result;
        }

        public GetDomainSettingsResponse GetDomainSettings(string domain, ExchangeVersion? requestedVersion, params DomainSettingName[] domainSettingNames)
        {
            var request = new XElement(SoapAutodiscover + "Request",
                new XElement(SoapAutodiscover + "Domains", new XElement(SoapAutodiscover + "Domain", domain)),
                new XElement(SoapAutodiscover + "RequestedSettings", domainSettingNames.Select(n => new XElement(SoapAutodiscover + "Setting", n.ToString()))),
                requestedVersion == null ? null : new XElement(SoapAutodiscover + "RequestedVersion", requestedVersion.ToString()));
            var result = new GetDomainSettingsResponse();
            foreach (var setting in Call(domain, "GetDomainSettings", request).Descendants().Where(x => x.Name.LocalName == "DomainSetting"))
            {
                DomainSettingName name;
                if (Enum.TryParse(Value(setting, "Name"), out name))
                    result.Settings[name] = Value(setting, "Value");
            }
            return result;
        }

        /// <summary>
        /// Posts one SOAP request to the domain's autodiscover service, following a redirection the
        /// callback accepts; an error code other than NoError throws.
        /// </summary>
        private XDocument Call(string domain, string action, XElement request)
        {
            Exception last = null;
            // Only these two HTTPS endpoints are tried in this stub. The library also looks for a
            // directory service connection point, tries a DNS SRV record and follows an HTTP
            // redirect from the plain-HTTP autodiscover address; none of those lookups happens
            // here.
            foreach (var url in new[] { "https://autodiscover." + domain + "/autodiscover/autodiscover.svc", "https://" + domain + "/autodiscover/autodiscover.svc" })
            {
                var target = url;
                try
                {
                    for (int hop = 0; hop < MaxRedirections; hop++)
                    {
                        var envelope = new XDocument(new XElement(Soap + "Envelope",
                            new XElement(Soap + "Header",
                                new XElement(SoapAutodiscover + "RequestedServerVersion", "Exchange2010"),
                                new XElement(Addressing + "Action", SoapAutodiscover.NamespaceName + "/Autodiscover/" + action),
                                new XElement(Addressing + "To", target)),
                            new XElement(Soap + "Body", new XElement(SoapAutodiscover + (action + "RequestMessage"), request))));
                        var response = Send(new Uri(target), envelope.ToString(), "text/xml; charset=utf-8");
                        ServerInfo = ExchangeServerInfo.Read(response) ?? ServerInfo;
                        var errorCode = Value(response.Root, "ErrorCode") ?? "NoError";
                        if (errorCode == "NoError")
                            return response;
                        // This stub throws AutodiscoverLocalException for every error code other
                        // than NoError or RedirectUrl, including a single user's own error. In the
                        // library, GetUserSettingsResponse carries a per-user error in its
                        // ErrorCode property instead.
                        if (errorCode != "RedirectUrl")
                            throw new AutodiscoverLocalException("Autodiscover answered " + errorCode + ".", null);

                        target = Value(response.Root, "RedirectTarget");
                        // This stub throws InvalidOperationException when no callback is set. The
                        // library's default handling, with no callback set, blocks the redirection
                        // with an AutodiscoverLocalException instead.
                        if (target == null || RedirectionUrlValidationCallback == null || !RedirectionUrlValidationCallback(target))
                            throw new InvalidOperationException("Autodiscover redirection to " + target + " was not allowed.");
                    }
                }
                catch (WebException ex)
                {
                    last = ex;
                }
            }
            throw new AutodiscoverLocalException("Autodiscover found no service for " + domain + ".", last);
        }

        private XDocument Send(Uri url, string body, string contentType)
        {
            HttpWebRequest request;
            if (_service != null)
            {
                request = _service.CreateRequest(url);
            }
            else
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                if (Credentials != null)
                    Credentials.Apply(request);
            }
            request.ContentType = contentType;
            var bytes = new UTF8Encoding(false).GetBytes(body);
            using (var stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                HttpResponseHeaders.Clear();
                foreach (string header in response.Headers)
                    HttpResponseHeaders[header] = response.Headers[header];
                return XDocument.Load(stream);
            }
        }

        public Uri GetEwsUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            Exception last = null;
            for (int redirection = 0; redirection < MaxRedirections; redirection++)
            {
                var domain = emailAddress.Substring(emailAddress.IndexOf('@') + 1);
                string redirectAddress = null;
                foreach (var url in new[] { "https://" + domain + "/autodiscover/autodiscover.xml", "https://autodiscover." + domain + "/autodiscover/autodiscover.xml" })
                {
                    try
                    {
                        var target = url;
                        for (int hop = 0; hop < MaxRedirections && target != null; hop++)
                        {
                            var response = Post(new Uri(target), emailAddress);
                            var ewsUrl = Value(response, "EwsUrl");
                            if (ewsUrl != null)
                                return new Uri(ewsUrl);
                            var action = Value(response, "Action");
                            target = null;
                            if (action == "redirectUrl")
                            {
                                target = Value(response, "RedirectUrl");
                                if (target == null || validateRedirectionUrlCallback == null || !validateRedirectionUrlCallback(target))
                                    throw new InvalidOperationException("Autodiscover redirection to " + target + " was not allowed.");
                            }
                            else if (action == "redirectAddr")
                                redirectAddress = Value(response, "RedirectAddr");
                        }
                        if (redirectAddress != null)
                            break;
                    }
                    catch (Exception ex)
                    {
                        last = ex;
                    }
                }
                if (redirectAddress == null)
                    break;
                emailAddress = redirectAddress;
            }
            throw new AutodiscoverLocalException("Autodiscover found no service URL for " + emailAddress + ".", last);
        }

        private XDocument Post(Uri url, string emailAddress)
        {
            var body = new XDocument(new XElement(XName.Get("Autodiscover", RequestNamespace),
                new XElement(XName.Get("Request", RequestNamespace),
                    new XElement(XName.Get("EMailAddress", RequestNamespace), emailAddress),
                    new XElement(XName.Get("AcceptableResponseSchema", RequestNamespace), ResponseSchema))));
            return Send(url, body.ToString(), "text/xml; charset=utf-8");
        }

        private static string Value(XContainer container, string name)
        {
            return container.Descendants().Where(x => x.Name.LocalName == name).Select(x => x.Value).FirstOrDefault();
        }
    }
}
