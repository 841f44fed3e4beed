/*
 * Drives the generated SOAP client's GetSettingsEvents call against an HttpListener on a loopback
 * port that serves a single request, keeps its body and replies with a fixed envelope. The test
 * checks the decoded result and that the settings id was sent.
 */
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class SharePoint15ServiceClientTests
    {
        [Fact]
        public void Main_screen_settings_get_the_saved_events_of_a_settings_id_from_the_service()
        {
            // A local stand-in of the SharePoint15 web service answers the SOAP call.
            var listener = new HttpListener();
            // The prefix must cover the endpoint path below and differ from the other listener
            // test's port, or Start fails.
            listener.Prefixes.Add("http://127.0.0.1:5462/EventWeb/");
            listener.Start();
            string request = null;
            // The listener thread blocks in GetContext until the client calls, then answers once
            // and stops.
            Task.Run(() =>
            {
                var context = listener.GetContext();
                request = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The envelope's namespace must match the one the client expects, and the result
                // carries escaped XML for the client to unescape.
                byte[] reply = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><GetSettingsEventsResponse xmlns=\"http://tempuri.org/\"><GetSettingsEventsResult>&lt;Events&gt;&lt;Event&gt;10001&lt;/Event&gt;&lt;/Events&gt;</GetSettingsEventsResult></GetSettingsEventsResponse></s:Body></s:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            });
            try
            {
                // Security mode None matches the plain http endpoint.
                var client = new SharePoint15ServiceSoapClient(new BasicHttpBinding(BasicHttpSecurityMode.None), new EndpointAddress("http://127.0.0.1:5462/EventWeb/SharePoint15Service.asmx"));
                var done = new ManualResetEventSlim();
                string result = null;
                // Subscribing before the call ensures the completion is caught; the handler stores
                // the result and signals the waiting thread.
                client.GetSettingsEventsCompleted += (s, e) => { result = e.Result; done.Set(); };
                client.GetSettingsEventsAsync("Host=localhost", "42");
                // Waits at most 10000 milliseconds for the completion; false means no reply
                // arrived.
                Assert.True(done.Wait(10000));
                Assert.Equal("<Events><Event>10001</Event></Events>", result);
                // The second argument, 42, must be sent as the settingsId element.
                Assert.Contains("<settingsId>42</settingsId>", request);
            }
            finally
            {
                // Closing the listener frees the port even when an assertion fails.
                listener.Close();
            }
        }
    }
}
