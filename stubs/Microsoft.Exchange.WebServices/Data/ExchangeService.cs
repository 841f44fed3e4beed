// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// A connection to the service at Url: each operation is one SOAP request.
    /// </summary>
    public partial class ExchangeService
    {
        internal const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        internal const string TypesNamespace = "http://schemas.microsoft.com/exchange/services/2006/types";
        internal const string MessagesNamespace = "http://schemas.microsoft.com/exchange/services/2006/messages";

        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
            RequestedServerVersion = requestedServerVersion;
            HttpHeaders = new Dictionary<string, string>();
        }

        public ExchangeService(ExchangeVersion requestedServerVersion, TimeZoneInfo timeZone)
            : this(requestedServerVersion)
        {
            TimeZone = timeZone;
        }

        /// <summary>The time zone the service reads and writes times in, when one is given.</summary>
        public TimeZoneInfo TimeZone { get; private set; }

        public ExchangeVersion RequestedServerVersion { get; private set; }
        public ExchangeCredentials Credentials { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        public IDictionary<string, string> HttpHeaders { get; private set; }
        public Uri Url { get; set; }
        public bool EnableScpLookup { get; set; }

        /// <summary>The version of the server that answered the last request.</summary>
        public ExchangeServerInfo ServerInfo { get; private set; }

        /// <summary>The folders under a well-known folder, one page of the view's size.</summary>
        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, FolderView view)
        {
            // This overload always asks for a shallow, IdOnly page starting at offset 0 and
            // ignores the view's traversal, property set and offset. It returns only the total
            // count, with Folders left empty. The library instead honours the whole view and
            // returns the folders it finds.
            var response = Execute(writer =>
            {
                writer.WriteStartElement("FindFolder", MessagesNamespace);
                writer.WriteAttributeString("Traversal", "Shallow");
                writer.WriteStartElement("FolderShape", MessagesNamespace);
                writer.WriteElementString("BaseShape", TypesNamespace, "IdOnly");
                writer.WriteEndElement();
                writer.WriteStartElement("IndexedPageFolderView", MessagesNamespace);
                writer.WriteAttributeString("MaxEntriesReturned", view.PageSize.ToString());
                writer.WriteAttributeString("Offset", "0");
                writer.WriteAttributeString("BasePoint", "Beginning");
                writer.WriteEndElement();
                writer.WriteStartElement("ParentFolderIds", MessagesNamespace);
                writer.WriteStartElement("DistinguishedFolderId", TypesNamespace);
                writer.WriteAttributeString("Id", parentFolderName.ToString().ToLowerInvariant());
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            var root = response.Descendants().FirstOrDefault(x => x.Name.LocalName == "RootFolder");
            return new FindFoldersResults((int?)root?.Attribute("TotalItemsInView") ?? 0);
        }

        /// <summary>Sets Url to the service of the mailbox, found by autodiscover.</summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            Url = new AutodiscoverService(this).GetEwsUrl(emailAddress, validateRedirectionUrlCallback);
        }

        internal HttpWebRequest CreateRequest(Uri url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.UseDefaultCredentials = UseDefaultCredentials;
            if (Credentials != null)
                Credentials.Apply(request);
            foreach (var header in HttpHeaders)
                request.Headers[header.Key] = header.Value;
            return request;
        }

        /// <summary>
        /// Posts one operation and returns its response message; an error response code throws.
        /// </summary>
        internal XElement Execute(Action<XmlWriter> writeOperation, bool wholeBody = false)
        {
            // When Url is not set, this stub throws InvalidOperationException, whereas the library
            // throws ServiceLocalException.
            if (Url == null)
                throw new InvalidOperationException("The service URL is not set.");

            var envelope = new MemoryStream();
            using (var writer = XmlWriter.Create(envelope, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("soap", "Envelope", SoapNamespace);
                writer.WriteAttributeString("xmlns", "t", null, TypesNamespace);
                writer.WriteAttributeString("xmlns", "m", null, MessagesNamespace);
                writer.WriteStartElement("Header", SoapNamespace);
                writer.WriteStartElement("RequestServerVersion", TypesNamespace);
                writer.WriteAttributeString("Version", RequestedServerVersion.ToString());
                writer.WriteEndElement();
                if (ImpersonatedUserId != null)
                {
                    writer.WriteStartElement("ExchangeImpersonation", TypesNamespace);
                    writer.WriteStartElement("ConnectingSID", TypesNamespace);
                    writer.WriteElementString(ImpersonatedUserId.IdType == ConnectingIdType.SmtpAddress ? "SmtpAddress" : ImpersonatedUserId.IdType.ToString(), TypesNamespace, ImpersonatedUserId.Id);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                if (TimeZone != null)
                {
                    writer.WriteStartElement("TimeZoneContext", TypesNamespace);
                    writer.WriteStartElement("TimeZoneDefinition", TypesNamespace);
                    writer.WriteAttributeString("Id", TimeZone.Id);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteStartElement("Body", SoapNamespace);
                writeOperation(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            // The SOAPAction names the operation, the first element of the body.
            envelope.Position = 0;
            var operation = XDocument.Load(envelope).Root.Element(XName.Get("Body", SoapNamespace)).Elements().First().Name.LocalName;
            var request = CreateRequest(Url);
            request.Headers["SOAPAction"] = "\"" + MessagesNamespace + "/" + operation.Replace("Request", string.Empty) + "\"";
            using (var stream = request.GetRequestStream())
                envelope.WriteTo(stream);

            XDocument response;
            try
            {
                using (var webResponse = request.GetResponse())
                    response = Read(webResponse);
            }
            catch (WebException ex)
            {
                var httpResponse = ex.Response as HttpWebResponse;
                if (httpResponse == null)
                    throw new ServiceRequestException("The request failed. " + ex.Message, ex);
                if (httpResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
                    throw new ServerBusyException(ex.Message);
                try
                {
                    response = Read(httpResponse);
                }
                catch (XmlException)
                {
                    throw new ServiceRequestException("The request failed. " + ex.Message, ex);
                }
            }

            ServerInfo = ExchangeServerInfo.Read(response) ?? ServerInfo;
            var message = response.Descendants().FirstOrDefault(x => x.Attribute("ResponseClass") != null);
            var code = response.Descendants().FirstOrDefault(x => x.Name.LocalName == "ResponseCode");
            if (message != null && (string)message.Attribute("ResponseClass") != "Error")
                return wholeBody ? response.Root : message;
            if (message == null && code == null)
                throw new InvalidOperationException("The service gave no response message.");

            ServiceError error;
            if (code == null || !Enum.TryParse(code.Value, out error))
                error = ServiceError.ErrorInternalServerError;
            var text = response.Descendants().Where(x => x.Name.LocalName == "MessageText" || x.Name.LocalName == "faultstring").Select(x => x.Value).FirstOrDefault() ?? error.ToString();
            if (error == ServiceError.ErrorServerBusy)
                throw new ServerBusyException(text);
            throw new ServiceResponseException(error, text);
        }

        private static XDocument Read(WebResponse response)
        {
            using (var stream = response.GetResponseStream())
                return XDocument.Load(stream);
        }
    }
}
