/*
 * Tests the CRM functions broker. Describing it lists four objects, and GetAllEntities reaches the
 * discovery service and fails there. The constructor finds a free port by binding a TcpListener to
 * port 0, stops it, and starts an HttpListener on that port. A background thread records each
 * request's method and path and answers every one with 503 and no body. Dispose closes the
 * listener, and that ends the thread through the exception from GetContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SourceCode.SmartObjects.Services.Management.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Cloud.Tests
{
    /// <summary>
    /// The CRM functions broker (086): its objects described through the service broker, and a
    /// call that runs up to the CRM server's discovery service, here a local listener that
    /// answers every request 503.
    /// </summary>
    public class CrmFunctionsTests : IDisposable
    {
        readonly HttpListener _crm = new HttpListener();
        readonly List<string> _requests = new List<string>();
        readonly string _url;

        public CrmFunctionsTests()
        {
            // Port 0 lets the operating system choose a free port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            _url = "http://127.0.0.1:" + ((IPEndPoint)socket.LocalEndpoint).Port;
            // Stopping the socket frees the port before the HttpListener claims it.
            socket.Stop();
            _crm.Prefixes.Add(_url + "/");
            _crm.Start();
            new Thread(() =>
            {
                while (_crm.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _crm.GetContext(); }
                    catch (Exception) { return; }
                    lock (_requests) _requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                    context.Response.StatusCode = 503;
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _crm.Close();
        }

        [Fact]
        public void GetAllEntities_AsksTheServersDiscoveryService_AndReportsItsFailure()
        {
            // No marshalling fakes are passed here.
            var host = new BrokerHost(typeof(CRM5Functions.CRM5FunctionsService));
            var instance = host.Describe(new Dictionary<string, string>());
            Assert.Equal(new[] { "CRM5 Entities", "CRM5 Metadata", "CRM5 Metadata Item Reference", "CRM5 Workflow" },
                instance.Element("serviceobject").Element("objects").Elements("object").Select(o => (string)o.Attribute("name")));

            // The server URL points at the local listener, so the call's first request goes there.
            Assert.Null(host.Execute("CRM5 Entities", "GetAllEntities", new Dictionary<string, string> { ["CRMServerURL"] = _url, ["OrganizationName"] = "contoso" },
                "MetadataID", "DisplayName", "SystemName"));
            // First is used because the broker may send further requests after this one. Discovery
            // is requested by POST with a wsdl query.
            Assert.StartsWith("POST /XRMServices/2011/Discovery.svc?wsdl", _requests.First());
            // The test checks only that the failure produced some message.
            Assert.NotEmpty(host.Messages);
        }
    }
}
