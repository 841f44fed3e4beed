/*
 * Checks both OData broker types end to end against in-process HTTP handlers: V4Service answers a
 * v4 shop under /shop/ and V3Service a v3 shop under /shop.svc/, each from fixed metadata and JSON
 * bodies. Every test describes an instance from the service URL, reads the object names out of the
 * described XML, executes a method into a fresh XmlDocument and inspects the returned rows. Each
 * handler appends every request it sees to a list the test owns, so tests can assert which URLs
 * were asked for (and, for v3, which Accept header was sent) and which were not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Endpoints.Tests
{
    /// <summary>
    /// The OData brokers (093 for v4, 020 for v3) over a product service on 127.0.0.1 that
    /// publishes its $metadata.
    /// </summary>
    public class ODataServiceTests
    {
        /// <summary>
        /// v4 metadata with one Product entity keyed by ID. Price is a non-nullable decimal, so
        /// rows carry a numeric column beside the strings.
        /// </summary>
        const string V4Metadata = @"<?xml version=""1.0"" encoding=""utf-8""?>
<edmx:Edmx Version=""4.0"" xmlns:edmx=""http://docs.oasis-open.org/odata/ns/edmx"">
  <edmx:DataServices>
    <Schema Namespace=""Shop"" xmlns=""http://docs.oasis-open.org/odata/ns/edm"">
      <EntityType Name=""Product"">
        <Key><PropertyRef Name=""ID"" /></Key>
        <Property Name=""ID"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
        <Property Name=""Price"" Type=""Edm.Decimal"" Nullable=""false"" />
      </EntityType>
      <EntityContainer Name=""ShopService"">
        <EntitySet Name=""Products"" EntityType=""Shop.Product"" />
      </EntityContainer>
    </Schema>
  </edmx:DataServices>
</edmx:Edmx>";

        /// <summary>
        /// Logs the path and query of every request before routing, so a test can check both what
        /// was asked for and what was not.
        /// </summary>
        static LocalService V4Service(List<string> requests)
        {
            return new LocalService((request, body) =>
            {
                requests.Add(request.Url.PathAndQuery);
                var path = request.Url.AbsolutePath;
                // Only exact paths match. Products(2) is the single known key and Products is the
                // whole set. Everything else, Products(9) included, falls through to the 404
                // below.
                if (path == "/shop/$metadata")
                    return Tuple.Create(200, "application/xml", V4Metadata);
                if (path == "/shop/Products(2)")
                    return Tuple.Create(200, "application/json;odata.metadata=minimal", "{\"@odata.context\":\"$metadata#Products/$entity\",\"ID\":2,\"Name\":\"Milk\",\"Price\":1.25}");
                if (path == "/shop/Products")
                    return Tuple.Create(200, "application/json;odata.metadata=minimal",
                        "{\"@odata.context\":\"$metadata#Products\",\"value\":[{\"ID\":1,\"Name\":\"Bread\",\"Price\":2.5},{\"ID\":2,\"Name\":\"Milk\",\"Price\":1.25}]}");
                // The v4 error body carries message as a plain string.
                return Tuple.Create(404, "application/json", "{\"error\":{\"code\":\"\",\"message\":\"Not found\"}}");
            });
        }

        /// <summary>
        /// v3 metadata with the Product set, a non-nullable DateTime property Released, and one GET
        /// function import, Cheapest, that returns Products entities.
        /// </summary>
        const string V3Metadata = @"<?xml version=""1.0"" encoding=""utf-8""?>
<edmx:Edmx Version=""1.0"" xmlns:edmx=""http://schemas.microsoft.com/ado/2007/06/edmx"">
  <edmx:DataServices m:DataServiceVersion=""3.0"" xmlns:m=""http://schemas.microsoft.com/ado/2007/08/dataservices/metadata"">
    <Schema Namespace=""Shop"" xmlns=""http://schemas.microsoft.com/ado/2009/11/edm"">
      <EntityType Name=""Product"">
        <Key><PropertyRef Name=""ID"" /></Key>
        <Property Name=""ID"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
        <Property Name=""Released"" Type=""Edm.DateTime"" Nullable=""false"" />
      </EntityType>
      <EntityContainer Name=""ShopService"" m:IsDefaultEntityContainer=""true"">
        <EntitySet Name=""Products"" EntityType=""Shop.Product"" />
        <FunctionImport Name=""Cheapest"" ReturnType=""Collection(Shop.Product)"" EntitySet=""Products"" m:HttpMethod=""GET"" />
      </EntityContainer>
    </Schema>
  </edmx:DataServices>
</edmx:Edmx>";

        static LocalService V3Service(List<string> requests)
        {
            return new LocalService((request, body) =>
            {
                // Each log entry is the path and query, a space, then the Accept header, so one
                // string comparison checks both the URL and the response format the broker asked
                // for.
                requests.Add(request.Url.PathAndQuery + " " + request.Headers["Accept"]);
                var path = request.Url.AbsolutePath;
                if (path == "/shop.svc/$metadata")
                    return Tuple.Create(200, "application/xml", V3Metadata);
                // Cheapest answers with a bare array under d, while the set below nests its rows
                // under d.results, so the broker has to read both verbose shapes.
                if (path == "/shop.svc/Cheapest")
                    return Tuple.Create(200, "application/json;odata=verbose", "{\"d\":[{\"__metadata\":{\"uri\":\"http://" + request.Url.Authority + "/shop.svc/Products(3)\",\"type\":\"Shop.Product\"},\"ID\":3,\"Name\":\"Salt\",\"Released\":\"\\/Date(0)\\/\"}]}");
                // Verbose JSON writes dates as a \/Date(...)\/ string. The backslashes are doubled
                // in the C# literal so that the JSON text itself carries the escaped slash.
                if (path == "/shop.svc/Products")
                    return Tuple.Create(200, "application/json;odata=verbose", "{\"d\":{\"results\":[" +
                        "{\"__metadata\":{\"uri\":\"" + "http://" + request.Url.Authority + "/shop.svc/Products(1)\",\"type\":\"Shop.Product\"},\"ID\":1,\"Name\":\"Bread\",\"Released\":\"\\/Date(1577836800000)\\/\"}]}}");
                // Unlike the v4 body, the v3 error nests message in an object with a value
                // property.
                return Tuple.Create(404, "application/json", "{\"error\":{\"code\":\"\",\"message\":{\"value\":\"Not found\"}}}");
            });
        }

        [Fact]
        public void TheODataV3Broker_DescribesTheServiceFromItsMetadata_AndListsAnEntitySet()
        {
            var requests = new List<string>();
            using (var service = V3Service(requests))
            {
                var broker = typeof(SourceCode.SmartObjects.Services.Endpoints.OData.Broker);
                var instance = BrokerHost.Describe(broker, new Dictionary<string, string> { ["OData Service URL"] = service.Url + "shop.svc/" });
                // Object names come from the serviceobject/objects/object elements of the
                // description. If Product is missing, the failure message prints the names and the
                // whole instance.
                var names = instance.Element("serviceobject").Element("objects").Elements("object").Select(o => (string)o.Attribute("name")).ToList();
                Assert.True(names.Contains("Product"), string.Join(", ", names) + "\n" + instance);
                var doc = new XmlDocument();
                // List with no input properties asks for the whole Products set.
                var result = BrokerHost.Execute(broker, instance, "Product", "List", doc, new Dictionary<string, string>());
                Assert.True(result.Status, BrokerHost.Messages(doc));
                var row = Assert.Single(BrokerHost.Rows(result));
                Assert.Equal("Bread", row["Name"]);
                // The Released value is converted from whatever type the row holds, then compared
                // with a DateTime that has no time part.
                Assert.Equal(new DateTime(2020, 1, 1), Convert.ToDateTime(row["Released"]));
                // This is an exact list entry, so the set was requested with no query string and
                // with the verbose Accept header.
                Assert.Contains("/shop.svc/Products application/json;odata=verbose", requests);
            }
        }

        [Fact]
        public void TheODataV4Broker_DescribesTheServiceFromItsMetadata_AndListsAnEntitySet()
        {
            var requests = new List<string>();
            using (var service = V4Service(requests))
            {
                // The v4 broker is a separate type in the EndpointsV4 namespace and is described
                // in the same way.
                var broker = typeof(SourceCode.SmartObjects.Services.EndpointsV4.OData.Broker);
                var instance = BrokerHost.Describe(broker, new Dictionary<string, string> { ["OData Service URL"] = service.Url + "shop/" });
                var names = instance.Element("serviceobject").Element("objects").Elements("object").Select(o => (string)o.Attribute("name")).ToList();
                Assert.True(names.Contains("Product"), string.Join(", ", names) + "\n" + instance);
                var doc = new XmlDocument();
                var result = BrokerHost.Execute(broker, instance, "Product", "List", doc, new Dictionary<string, string>());
                Assert.True(result.Status, BrokerHost.Messages(doc));
                var rows = BrokerHost.Rows(result);
                // The names must come back in the order of the value array.
                Assert.Equal(new[] { "Bread", "Milk" }, rows.Select(r => (string)r["Name"]));
                // This is an exact entry, so the set was requested without any query string.
                Assert.Contains("/shop/Products", requests);
            }
        }

        /// <summary>
        /// A metadata file path configured for the instance is the source the proxies are
        /// generated from; the service's own $metadata is not asked for.
        /// </summary>
        [Fact]
        public void TheODataV4Broker_DescribesTheServiceFromAConfiguredMetadataFile()
        {
            var requests = new List<string>();
            // GetTempFileName creates an empty file, which is then filled with the same v4
            // metadata the service publishes.
            var file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(file, V4Metadata);
            using (var service = V4Service(requests))
            {
                try
                {
                    var broker = typeof(SourceCode.SmartObjects.Services.EndpointsV4.OData.Broker);
                    // The service URL is still given; only the source of the metadata changes.
                    var instance = BrokerHost.Describe(broker, new Dictionary<string, string> { ["OData Service URL"] = service.Url + "shop/", ["Metadata URL or file path"] = file });
                    var names = instance.Element("serviceobject").Element("objects").Elements("object").Select(o => (string)o.Attribute("name")).ToList();
                    Assert.True(names.Contains("Product"), string.Join(", ", names) + "\n" + instance);
                    // The handler logs every request and none asked for $metadata, which shows the
                    // description came from the file.
                    Assert.DoesNotContain("/shop/$metadata", requests);
                }
                finally
                {
                    // The delete sits in finally, so the temporary file is removed even when an
                    // assertion fails; the using block then disposes the service.
                    System.IO.File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Load names the entity by its key in the URL; a key the service does not know is no
        /// row, as the instance ignores resources not found.
        /// </summary>
        [Fact]
        public void TheODataV4Broker_LoadsAnEntityByItsKey_AndAnUnknownKeyIsNoRow()
        {
            var requests = new List<string>();
            using (var service = V4Service(requests))
            {
                var broker = typeof(SourceCode.SmartObjects.Services.EndpointsV4.OData.Broker);
                var instance = BrokerHost.Describe(broker, new Dictionary<string, string> { ["OData Service URL"] = service.Url + "shop/" });
                var doc = new XmlDocument();
                // Load takes the key from the ID input; the log check at the end confirms the key
                // went into the path as Products(2).
                var result = BrokerHost.Execute(broker, instance, "Product", "Load", doc, new Dictionary<string, string> { ["ID"] = "2" });
                Assert.True(result.Status, BrokerHost.Messages(doc));
                Assert.Equal("Milk", Assert.Single(BrokerHost.Rows(result))["Name"]);

                // The same XmlDocument is reused. The handler does not know ID 9 and answers 404,
                // yet the call must still report success.
                result = BrokerHost.Execute(broker, instance, "Product", "Load", doc, new Dictionary<string, string> { ["ID"] = "9" });
                Assert.True(result.Status, BrokerHost.Messages(doc));
                var table = result.SmartObjectServiceResults.Single().ResultTable;
                // No row may come back, whether the table is missing or empty.
                Assert.True(table == null || table.Rows.Count == 0);
                // Filtering the log to key requests drops $metadata and set requests. Exactly
                // these two must remain, in call order.
                Assert.Equal(new[] { "/shop/Products(2)", "/shop/Products(9)" }, requests.Where(r => r.StartsWith("/shop/Products(")));
            }
        }

        /// <summary>
        /// A function import of the v3 service is a service object whose list calls it with the
        /// HTTP method its metadata names.
        /// </summary>
        [Fact]
        public void TheODataV3Broker_ListsAFunctionImportsResults()
        {
            var requests = new List<string>();
            using (var service = V3Service(requests))
            {
                var broker = typeof(SourceCode.SmartObjects.Services.Endpoints.OData.Broker);
                var instance = BrokerHost.Describe(broker, new Dictionary<string, string> { ["OData Service URL"] = service.Url + "shop.svc/" });
                var doc = new XmlDocument();
                // The function import is described as its own object named Cheapest and is
                // executed with List and no inputs.
                var result = BrokerHost.Execute(broker, instance, "Cheapest", "List", doc, new Dictionary<string, string>());
                Assert.True(result.Status, BrokerHost.Messages(doc));
                Assert.Equal("Salt", Assert.Single(BrokerHost.Rows(result))["Name"]);
                // The request went to the function's own path with the verbose Accept header,
                // matching the GET that m:HttpMethod names in the metadata.
                Assert.Contains("/shop.svc/Cheapest application/json;odata=verbose", requests);
            }
        }
    }
}
