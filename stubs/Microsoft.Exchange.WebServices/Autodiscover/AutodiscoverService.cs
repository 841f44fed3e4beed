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

        public AutodiscoverService(ExchangeService service)
        {
            _service = service;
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
            var request = _service.CreateRequest(url);
            var body = new XDocument(new XElement(XName.Get("Autodiscover", RequestNamespace),
                new XElement(XName.Get("Request", RequestNamespace),
                    new XElement(XName.Get("EMailAddress", RequestNamespace), emailAddress),
                    new XElement(XName.Get("AcceptableResponseSchema", RequestNamespace), ResponseSchema))));
            var bytes = new UTF8Encoding(false).GetBytes(body.ToString());
            using (var stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
                return XDocument.Load(stream);
        }

        private static string Value(XDocument document, string name)
        {
            return document.Descendants().Where(x => x.Name.LocalName == name).Select(x => x.Value).FirstOrDefault();
        }
    }
}
