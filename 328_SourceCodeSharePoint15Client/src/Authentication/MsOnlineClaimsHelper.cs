namespace SourceCode.SharePoint15.Client.Authentication
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Xml.Linq;

    /// <summary>
    /// The claims sign-in to SharePoint Online: a WS-Trust (February 2005) security token request
    /// with the user name and password to the sign-in service, for a token that applies to the site;
    /// the token is then posted to the site's sign-in form, which answers with the sign-in cookies
    /// (FedAuth, rtFa) that every later request carries. The sign-in service is Microsoft Online's
    /// unless the "MsOnline.SecurityTokenServiceUrl" app setting names another.
    /// </summary>
    public class MsOnlineClaimsHelper
    {
        private const string DefaultSecurityTokenServiceUrl = "https://login.microsoftonline.com/extSTS.srf";
        private const string SignInFormPath = "_forms/default.aspx?wa=wsignin1.0";
        private const string UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";

        private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace Addressing = "http://www.w3.org/2005/08/addressing";
        private static readonly XNamespace Security = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private static readonly XNamespace Trust = "http://schemas.xmlsoap.org/ws/2005/02/trust";
        private static readonly XNamespace Policy = "http://schemas.xmlsoap.org/ws/2004/09/policy";

        private readonly Uri _siteUri;

        public MsOnlineClaimsHelper(string username, string password, string siteUrl)
        {
            CookieContainer = new CookieContainer();
            _siteUri = new Uri(siteUrl);
            string token = RequestToken(username, password);
            if (token != null)
            {
                SignIn(token);
            }
        }

        public CookieContainer CookieContainer { get; }

        /// <summary>
        /// True once the site has answered the token with its FedAuth cookie.
        /// </summary>
        public bool IsValidCredentials => CookieContainer.GetCookies(_siteUri)["FedAuth"] != null;

        private static string SecurityTokenServiceUrl =>
            ConfigurationManager.AppSettings["MsOnline.SecurityTokenServiceUrl"] ?? DefaultSecurityTokenServiceUrl;

        /// <summary>
        /// The binary security token the sign-in service issues for the site, or null when it
        /// refuses the credentials (a SOAP fault).
        /// </summary>
        private string RequestToken(string username, string password)
        {
            string sts = SecurityTokenServiceUrl;
            var envelope = new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", Soap), new XAttribute(XNamespace.Xmlns + "a", Addressing),
                new XElement(Soap + "Header",
                    new XElement(Addressing + "Action", new XAttribute(Soap + "mustUnderstand", "1"), "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue"),
                    new XElement(Addressing + "ReplyTo", new XElement(Addressing + "Address", "http://www.w3.org/2005/08/addressing/anonymous")),
                    new XElement(Addressing + "To", new XAttribute(Soap + "mustUnderstand", "1"), sts),
                    new XElement(Security + "Security", new XAttribute(Soap + "mustUnderstand", "1"),
                        new XElement(Security + "UsernameToken",
                            new XElement(Security + "Username", username),
                            new XElement(Security + "Password", password)))),
                new XElement(Soap + "Body",
                    new XElement(Trust + "RequestSecurityToken",
                        new XElement(Policy + "AppliesTo", new XElement(Addressing + "EndpointReference", new XElement(Addressing + "Address", _siteUri.ToString()))),
                        new XElement(Trust + "KeyType", "http://schemas.xmlsoap.org/ws/2005/05/identity/NoProofKey"),
                        new XElement(Trust + "RequestType", "http://schemas.xmlsoap.org/ws/2005/02/trust/Issue"),
                        new XElement(Trust + "TokenType", "urn:oasis:names:tc:SAML:1.0:assertion"))));

            XDocument answer = XDocument.Parse(Post(sts, "application/soap+xml; charset=utf-8", envelope.ToString(SaveOptions.DisableFormatting)));
            return answer.Descendants(Security + "BinarySecurityToken").Select(t => t.Value).FirstOrDefault();
        }

        /// <summary>
        /// Posts the token to the site's sign-in form; the cookies it sets land in CookieContainer.
        /// </summary>
        private void SignIn(string token)
        {
            Post(new Uri(_siteUri, SignInFormPath).ToString(), "application/x-www-form-urlencoded", token);
        }

        private string Post(string url, string contentType, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            request.UserAgent = UserAgent;
            request.CookieContainer = CookieContainer;
            request.AllowAutoRedirect = false;
            byte[] data = Encoding.UTF8.GetBytes(body);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // A refused sign-in comes back as a fault with an error status; its body is read
                // like any other answer.
                response = (HttpWebResponse)ex.Response;
            }

            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
