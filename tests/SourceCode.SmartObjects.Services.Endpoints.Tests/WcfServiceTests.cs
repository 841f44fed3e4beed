/*
 * Runs the WCF broker against the local SOAP calculator. Its description imports the contract from
 * the WSDL address, calls then go to the separate endpoint address, and Read on Add returns the
 * sum of a and b.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.SmartObjects.Services.Endpoints.WCFService;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Endpoints.Tests
{
    /// <summary>
    /// The WCF broker (057) over a basic HTTP SOAP service on 127.0.0.1.
    /// </summary>
    public class WcfServiceTests
    {
        [Fact]
        public void TheWcfBroker_ImportsTheEndpointFromTheMetadata_AndCallsIt()
        {
            using (var service = SoapCalculator.Start())
            {
                // Both settings point at the same service path: only the metadata address carries
                // the "?wsdl" query.
                var instance = BrokerHost.Describe(typeof(WCFServiceBroker), new Dictionary<string, string>
                {
                    ["Service Metadata URL"] = service.Url + "calc?wsdl",
                    ["Endpoint URL"] = service.Url + "calc"
                });
                var doc = new XmlDocument();
                // The inputs are passed as text, "20" and "22", so the expected sum is 42.
                var result = BrokerHost.Execute(typeof(WCFServiceBroker), instance, "Add", "Read", doc, new Dictionary<string, string>(),
                    new Dictionary<string, string> { ["a"] = "20", ["b"] = "22" });
                Assert.True(result.Status, BrokerHost.Messages(doc));
                // The single row's Int32 column holds the sum. Convert.ToInt32 accepts it whether
                // the reader yields text or a number.
                Assert.Equal(42, Convert.ToInt32(Assert.Single(BrokerHost.Rows(result))["Int32"]));
            }
        }
    }
}
