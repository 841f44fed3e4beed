/*
 * Runs a local HTTP listener that records the web service operation and path of each SOAP call and
 * answers every call with the same GetWeb response, whose site template text is "OFFILE".
 * SharePointValidation is then pointed at a site URL on that listener. The test checks that a
 * matching template passes regardless of case, that another template fails and sets the error
 * message, and that every call was GetWeb on the service path under the site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using Xunit;

namespace SourceCode.Workflow.Wizards.Tests
{
    /// <summary>
    /// The SharePoint wizards' check that a site named on a page is of the template a wizard needs (a
    /// records center and the like): it reads the site from its K2SPWebs web service (a local
    /// stand-in here) through the SharePoint client library.
    /// </summary>
    public class SharePointValidationTests
    {
        private static readonly XNamespace Ns = "http://SourceCode.SharePoint.WebServices/";

        [Fact]
        public void IsWebTemplateType_ReadsTheSitesTemplate_AndRefusesAnother()
        {
            var calls = new List<XElement>();
            // Listening on port 0 makes the system pick a free port, and the listener is stopped
            // so the HTTP listener can take that port for its prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/sites/records/";
            probe.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // The loop ends when GetContext throws, which happens once the HTTP listener is
                // disposed at the end of the using block.
                Task.Run(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        try { context = listener.GetContext(); } catch (Exception) { return; }
                        // The first element in the service namespace is the operation element
                        // inside the SOAP body, and its name is recorded together with the request
                        // path.
                        var call = XElement.Load(context.Request.InputStream).Descendants().First(e => e.Name.Namespace == Ns);
                        // The lock is needed because the background task writes to calls while the
                        // test thread reads it afterwards.
                        lock (calls) calls.Add(new XElement(call.Name, new XAttribute("path", context.Request.Url.AbsolutePath)));
                        var body = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><GetWebResponse xmlns=\""
                            + Ns + "\"><GetWebResult><Title>Records</Title><WebTemplate>OFFILE</WebTemplate></GetWebResult></GetWebResponse></soap:Body></soap:Envelope>");
                        context.Response.ContentType = "text/xml; charset=utf-8";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });

                var validation = new SharePointValidation(new CredentialCache());
                // "offile" matches the reported "OFFILE", so the template comparison ignores case.
                Assert.True(validation.IsWebTemplateType(url, "offile"));
                Assert.False(validation.IsWebTemplateType(url, "BLOG"));
                // The failed check leaves this message in ErrorMessage.
                Assert.Equal("The SharePoint site is not of the site template required.", validation.ErrorMessage);
            }

            Assert.All(calls, call => Assert.Equal("GetWeb", call.Name.LocalName));
            // The client appends the web service's .asmx path to the site URL it was given.
            Assert.Equal("/sites/records/_vti_bin/K2SPWebs.asmx", (string)calls.First().Attribute("path"));
        }
    }
}
