/*
 * Describes the accelerator broker through the static BrokerHost and lists the catalogue from a
 * local HTTP service that records each requested path and query. The service answers with one JSON
 * entry. The test checks the four described objects, the row mapped from that entry, and the exact
 * request sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using SourceCode.SmartObjects.Services.Endpoints.Tests;
using SourceCode.SmartObjects.Services.SharePoint.Accelerators;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.SharePoint.Tests
{
    /// <summary>
    /// The SharePoint accelerators broker (254) loaded by the SmartObjects broker (339), against a
    /// stand-in of the accelerator catalogue on 127.0.0.1.
    /// </summary>
    public class AcceleratorBrokerTests
    {
        [Fact]
        public void TheAcceleratorBroker_DescribesItsObjects_AndListsTheCatalogue()
        {
            // The handler may run on another thread, so each add takes a lock on the list.
            var requests = new List<string>();
            using (var catalogue = new LocalService((request, body) =>
            {
                lock (requests)
                    requests.Add(request.Url.PathAndQuery);
                // Status 200 with a JSON content type and an array holding one accelerator whose
                // TemplateTypeId is 100.
                return Tuple.Create(200, "application/json",
                    "[{\"Id\":4,\"Name\":\"Leave Requests\",\"Vendor\":\"Contoso\",\"ListType\":\"Custom List\",\"TemplateTypeId\":100,\"Version\":\"1.0\",\"CreatedDateUtc\":\"2020-05-01T10:00:00Z\"}]");
            }))
            {
                // The client offers a certificate of the machine's root store by its thumbprint.
                string thumbprint;
                using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.OpenExistingOnly);
                    // The first root certificate is taken, so the test needs a machine with at
                    // least one certificate in that store.
                    thumbprint = store.Certificates[0].Thumbprint;
                }
                // Base URI points the broker at the local catalogue service.
                var instance = BrokerHost.Describe(typeof(AcceleratorService), new Dictionary<string, string>
                {
                    ["Base URI"] = catalogue.Url, ["CDN Endpoint"] = "https://cdn.example/", ["Thumbprint"] = thumbprint
                });
                Assert.Equal(new[] { "SharePoint.Accelerators.Application", "SharePoint.Accelerators.Audit", "SharePoint.Accelerators.ListTypes", "SharePoint.Accelerators.Deployment" },
                    instance.Element("serviceobject").Element("objects").Elements("object").Select(o => (string)o.Attribute("name")));

                var doc = new XmlDocument();
                // VendorType 2 is the only input. The XmlDocument gathers the messages that
                // Messages turns into failure text.
                var result = BrokerHost.Execute(typeof(AcceleratorService), instance, "SharePoint.Accelerators.Application", "Get", doc,
                    new Dictionary<string, string> { ["VendorType"] = "2" });

                Assert.True(result.Status, BrokerHost.Messages(doc));
                var row = BrokerHost.Rows(result).Single();
                Assert.Equal("Leave Requests", row["Name"]);
                // TemplateTypeId 100 reaches the row as ListTemplateId, read as the string 100.
                Assert.Equal("100", row["ListTemplateId"]);
                // Exactly one request is made, and its query carries an empty listTemplateId and
                // vendorType 2.
                Assert.Equal(new[] { "/api/accelerators/getaccelerators?listTemplateId=&vendorType=2" }, requests);
            }
        }
    }
}
