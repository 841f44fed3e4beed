/*
 * Drives the generated SOAP client's GetMailboxDatabases call against an HttpListener on a
 * loopback port that accepts one request, records its body and returns a fixed envelope. The test
 * then checks both directions: the result the client decodes and the server parameter it sent.
 */
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.WebDesigner.Designer.Events.Exchange.ExchangeManagementService;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class ExchangeServiceClientTests
    {
        [Fact]
        public void Create_mailbox_page_gets_the_mailbox_databases_of_a_server_from_the_service()
        {
            // A local stand-in of the Exchange management web service answers the SOAP call.
            var listener = new HttpListener();
            // The prefix must cover the endpoint path the client uses below, and the port must be
            // free or Start throws.
            listener.Prefixes.Add("http://127.0.0.1:5461/EventWeb/");
            listener.Start();
            string request = null;
            // GetContext blocks on a pool thread until the client's request arrives; only that one
            // request is served.
            Task.Run(() =>
            {
                var context = listener.GetContext();
                // request is assigned before the reply is written, so it is set by the time the
                // completion handler runs.
                request = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The result element carries escaped XML, so the client is expected to hand back
                // the unescaped string.
                byte[] reply = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><GetMailboxDatabasesResponse xmlns=\"http://localhost/ExchangeService\"><GetMailboxDatabasesResult>&lt;Databases&gt;&lt;Database&gt;DB01&lt;/Database&gt;&lt;/Databases&gt;</GetMailboxDatabasesResult></GetMailboxDatabasesResponse></s:Body></s:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            });
            try
            {
                // Security mode None matches the plain http address; a secured binding would
                // refuse it.
                var client = new ExchangeSoapClient(new BasicHttpBinding(BasicHttpSecurityMode.None), new EndpointAddress("http://127.0.0.1:5461/EventWeb/ExchangeService.asmx"));
                var done = new ManualResetEventSlim();
                string result = null;
                // The handler is attached before the call so the completion cannot be missed; it
                // stores the result and releases the waiting test thread.
                client.GetMailboxDatabasesCompleted += (s, e) => { result = e.Result; done.Set(); };
                client.GetMailboxDatabasesAsync("EX01", "SG1");
                // Waits at most 10000 milliseconds; false means no reply came back in time.
                Assert.True(done.Wait(10000));
                Assert.Equal("<Databases><Database>DB01</Database></Databases>", result);
                Assert.Contains("<server>EX01</server>", request);
            }
            finally
            {
                // Closing the listener frees the port even when an assertion above fails.
                listener.Close();
            }
        }
    }
}
