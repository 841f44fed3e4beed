/*
 * Drives the web service broker and the WCF broker against the same local SOAP calculator, each
 * test starting and disposing its own service. One test has the web service broker build its proxy
 * from the WSDL and read Add's result. The other sends inputs the calculator rejects and checks
 * that both brokers report failure carrying the fault's text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.SmartObjects.Services.Endpoints.WebService;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Endpoints.Tests
{
    /// <summary>
    /// The web service broker (369) over a SOAP service on 127.0.0.1.
    /// </summary>
    public class WebServiceTests
    {
        /// <summary>
        /// Broker inputs are strings, so the numbers are converted here; for example Numbers(1, -1)
        /// gives a = "1" and b = "-1".
        /// </summary>
        static Dictionary<string, string> Numbers(int a, int b) => new Dictionary<string, string> { ["a"] = a.ToString(), ["b"] = b.ToString() };

        [Fact]
        public void TheWebServiceBroker_BuildsAProxyFromTheWsdl_AndCallsTheService()
        {
            using (var service = SoapCalculator.Start())
            {
                // This broker takes only the WSDL address, with no separate endpoint setting.
                var instance = BrokerHost.Describe(typeof(WebServiceBroker), new Dictionary<string, string> { ["Web Service URL"] = service.Url + "calc?wsdl" });
                var doc = new XmlDocument();
                var result = BrokerHost.Execute(typeof(WebServiceBroker), instance, "Add", "Read", doc, new Dictionary<string, string>(),
                    Numbers(20, 22));
                Assert.True(result.Status, BrokerHost.Messages(doc));
                Assert.Equal(42, Convert.ToInt32(Assert.Single(BrokerHost.Rows(result))["Int32"]));
            }
        }
    

        /// <summary>
        /// A SOAP fault fails the method with the fault's text, through the web service proxy and
        /// through the WCF proxy alike.
        /// </summary>
        [Fact]
        public void ASoapFault_FailsTheMethodWithTheFaultText()
        {
            using (var service = SoapCalculator.Start())
            {
                // Keyed by broker type, each entry holding the settings its own description needs.
                var brokers = new Dictionary<Type, Dictionary<string, string>>
                {
                    [typeof(WebServiceBroker)] = new Dictionary<string, string> { ["Web Service URL"] = service.Url + "calc?wsdl" },
                    [typeof(SourceCode.SmartObjects.Services.Endpoints.WCFService.WCFServiceBroker)] = new Dictionary<string, string> { ["Service Metadata URL"] = service.Url + "calc?wsdl", ["Endpoint URL"] = service.Url + "calc" }
                };
                foreach (var broker in brokers)
                {
                    var doc = new XmlDocument();
                    // Setting b to -1 makes the calculator answer with a SOAP fault. Each broker
                    // gets its own description and result document, so one broker's messages
                    // cannot satisfy the other's assertion.
                    var result = BrokerHost.Execute(broker.Key, BrokerHost.Describe(broker.Key, broker.Value), "Add", "Read", doc, new Dictionary<string, string>(), Numbers(1, -1));
                    Assert.False(result.Status);
                    Assert.Contains("b must not be negative", BrokerHost.Messages(doc));
                }
            }
        }
    }
}
