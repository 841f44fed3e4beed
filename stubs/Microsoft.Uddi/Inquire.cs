// Stand-in for the UDDI SDK's inquiry settings and its SOAP call: each request is posted as a UDDI version 2 message
// to Url, and the body of the answer is returned; a SOAP fault is thrown as an exception.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Microsoft.Uddi
{
    public static class Inquire
    {
        public const string Namespace = "urn:uddi-org:api_v2";

        public static string Url { get; set; }

        public static AuthenticationMode AuthenticationMode { get; set; }

        internal static XmlElement Send(string requestXml)
        {
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + requestXml + "</soap:Body></soap:Envelope>";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"\"");
            request.UseDefaultCredentials = AuthenticationMode == AuthenticationMode.WindowsAuthentication;
            byte[] body = Encoding.UTF8.GetBytes(envelope);
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);

            XmlDocument answer = new XmlDocument();
            try
            {
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                    answer.Load(stream);
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                    throw;
                using (Stream stream = ex.Response.GetResponseStream())
                    answer.Load(stream);
            }

            XmlNamespaceManager ns = new XmlNamespaceManager(answer.NameTable);
            ns.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
            XmlElement fault = (XmlElement)answer.SelectSingleNode("//soap:Fault", ns);
            if (fault != null)
                throw new InvalidOperationException("UDDI fault: " + fault.InnerText);
            XmlElement result = (XmlElement)answer.SelectSingleNode("//soap:Body/*", ns);
            if (result == null)
                throw new InvalidOperationException("The UDDI registry sent no answer.");
            return result;
        }

        internal static string Escape(string value)
        {
            return System.Security.SecurityElement.Escape(value ?? string.Empty);
        }
    }
}
