using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using SourceCode.ServiceObjectModel.Core.Runtime.WebServices;
using Xunit;

namespace SourceCode.ServiceObjectModel.Tests
{
    public class WebServiceDirectoryTests
    {
        /// <summary>
        /// A local listener answers get_serviceDetail as a UDDI registry would: one binding with two descriptions
        /// and an http access point, one with a mailto access point, one with an https access point.
        /// </summary>
        [Fact]
        public void DescriptionUrlsAreTheWebAccessPointsOncePerBinding()
        {
            int port = TestSettings.FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/uddi/");
            listener.Start();
            string request = null;
            Task serve = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                request = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(
                    "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                    "<serviceDetail generic=\"2.0\" xmlns=\"urn:uddi-org:api_v2\"><businessService serviceKey=\"k1\"><bindingTemplates>" +
                    "<bindingTemplate><description>SOAP</description><description>WSDL</description><accessPoint URLType=\"http\">http://127.0.0.1/orders.asmx</accessPoint></bindingTemplate>" +
                    "<bindingTemplate><description>Mail</description><accessPoint URLType=\"mailto\">mailto:orders@example.org</accessPoint></bindingTemplate>" +
                    "<bindingTemplate><description>Secure</description><accessPoint URLType=\"https\">https://127.0.0.1/orders.asmx</accessPoint></bindingTemplate>" +
                    "</bindingTemplates></businessService></serviceDetail></soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            });
            try
            {
                ArrayList urls = new UddiDirectory("http://127.0.0.1:" + port + "/uddi/inquire").GetServiceDescriptionUrls("k1");

                serve.Wait(10000);
                Assert.Contains("<serviceKey>k1</serviceKey>", request);
                Assert.Equal(new[] { "http://127.0.0.1/orders.asmx", "https://127.0.0.1/orders.asmx" }, urls.ToArray());
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
