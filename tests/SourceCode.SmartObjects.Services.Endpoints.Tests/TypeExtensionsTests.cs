/*
 * Checks that both OData brokers can list an entity type whose base type is itself derived from
 * the only entity set's type. Each test runs a local HTTP service that records every requested
 * path and serves just two paths: the metadata document and the set cast to the deepest type.
 * Anything else gets a 404, so a broker that builds any other URL fails the call. The recorded
 * paths are added to the failure message next to the broker's own messages, which shows which URL
 * a failing broker asked for.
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
    /// The entity base type of the OData brokers (020 for v3, 093 for v4): an entity two levels
    /// below the entity that owns the set is listed through that set.
    /// </summary>
    public class TypeExtensionsTests
    {
        /// <summary>
        /// v3 schema: Fruit derives from Food, which derives from Item. Only Item has an entity
        /// set, so Fruit can be reached only as Items cast to Shop.Fruit. Fruit declares no Key and
        /// inherits ID through Food from Item.
        /// </summary>
        const string Metadata = @"<?xml version=""1.0"" encoding=""utf-8""?>
<edmx:Edmx Version=""1.0"" xmlns:edmx=""http://schemas.microsoft.com/ado/2007/06/edmx"">
  <edmx:DataServices m:DataServiceVersion=""3.0"" xmlns:m=""http://schemas.microsoft.com/ado/2007/08/dataservices/metadata"">
    <Schema Namespace=""Shop"" xmlns=""http://schemas.microsoft.com/ado/2009/11/edm"">
      <EntityType Name=""Item"">
        <Key><PropertyRef Name=""ID"" /></Key>
        <Property Name=""ID"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
      </EntityType>
      <EntityType Name=""Food"" BaseType=""Shop.Item"">
        <Property Name=""Calories"" Type=""Edm.Int32"" Nullable=""false"" />
      </EntityType>
      <EntityType Name=""Fruit"" BaseType=""Shop.Food"">
        <Property Name=""Colour"" Type=""Edm.String"" />
      </EntityType>
      <EntityContainer Name=""ShopService"" m:IsDefaultEntityContainer=""true"">
        <EntitySet Name=""Items"" EntityType=""Shop.Item"" />
      </EntityContainer>
    </Schema>
  </edmx:DataServices>
</edmx:Edmx>";

        /// <summary>
        /// The same three-level hierarchy in the v4 namespaces, without the DataServiceVersion and
        /// default-container attributes that the v3 document carries.
        /// </summary>
        const string V4Metadata = @"<?xml version=""1.0"" encoding=""utf-8""?>
<edmx:Edmx Version=""4.0"" xmlns:edmx=""http://docs.oasis-open.org/odata/ns/edmx"">
  <edmx:DataServices>
    <Schema Namespace=""Shop"" xmlns=""http://docs.oasis-open.org/odata/ns/edm"">
      <EntityType Name=""Item"">
        <Key><PropertyRef Name=""ID"" /></Key>
        <Property Name=""ID"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
      </EntityType>
      <EntityType Name=""Food"" BaseType=""Shop.Item"">
        <Property Name=""Calories"" Type=""Edm.Int32"" Nullable=""false"" />
      </EntityType>
      <EntityType Name=""Fruit"" BaseType=""Shop.Food"">
        <Property Name=""Colour"" Type=""Edm.String"" />
      </EntityType>
      <EntityContainer Name=""ShopService"">
        <EntitySet Name=""Items"" EntityType=""Shop.Item"" />
      </EntityContainer>
    </Schema>
  </edmx:DataServices>
</edmx:Edmx>";

        [Fact]
        public void TheODataV4Broker_ListsAnEntityTwoLevelsBelowItsSetsType()
        {
            // Written from the service's handler and read only in the assertion message.
            var requests = new List<string>();
            using (var service = new LocalService((request, body) =>
            {
                requests.Add(request.Url.AbsolutePath);
                // The service URL given to the broker ends in "shop/", so its metadata request
                // lands on this path.
                if (request.Url.AbsolutePath == "/shop/$metadata")
                    return Tuple.Create(200, "application/xml", V4Metadata);
                // The only data path served is the set name followed by the namespace-qualified
                // type segment. A request for a Fruit set, or for Items without the cast, falls
                // through to the 404.
                if (request.Url.AbsolutePath == "/shop/Items/Shop.Fruit")
                    return Tuple.Create(200, "application/json;odata.metadata=minimal",
                        "{\"@odata.context\":\"$metadata#Items/Shop.Fruit\",\"value\":[{\"ID\":4,\"Name\":\"Apple\",\"Calories\":52,\"Colour\":\"Red\"}]}");
                // The error body uses the v4 JSON shape, in which message is a plain string.
                return Tuple.Create(404, "application/json", "{\"error\":{\"code\":\"\",\"message\":\"Not found\"}}");
            }))
            {
                var broker = typeof(SourceCode.SmartObjects.Services.EndpointsV4.OData.Broker);
                var instance = BrokerHost.Describe(broker, new Dictionary<string, string> { ["OData Service URL"] = service.Url + "shop/" });
                var doc = new XmlDocument();
                // Runs List on Fruit, two levels below Items, with no inputs.
                var result = BrokerHost.Execute(broker, instance, "Fruit", "List", doc, new Dictionary<string, string>());
                Assert.True(result.Status, BrokerHost.Messages(doc) + "\n" + string.Join("\n", requests));
                // Colour is declared only on Fruit, so reading it from the single row shows the
                // row was read as the derived type. Assert.Single fails on zero rows or on
                // several.
                Assert.Equal("Red", Assert.Single(BrokerHost.Rows(result))["Colour"]);
            }
        }

        [Fact]
        public void TheODataV3Broker_ListsAnEntityTwoLevelsBelowItsSetsType()
        {
            var requests = new List<string>();
            using (var service = new LocalService((request, body) =>
            {
                requests.Add(request.Url.AbsolutePath);
                // The v3 service sits under "shop.svc/", so both served paths carry that prefix.
                if (request.Url.AbsolutePath == "/shop.svc/$metadata")
                    return Tuple.Create(200, "application/xml", Metadata);
                // Verbose JSON wraps the rows in d.results. Each row carries __metadata with its
                // own URI, built from the request's authority, and its type name Shop.Fruit.
                if (request.Url.AbsolutePath == "/shop.svc/Items/Shop.Fruit")
                    return Tuple.Create(200, "application/json;odata=verbose", "{\"d\":{\"results\":[{\"__metadata\":{\"uri\":\"http://" + request.Url.Authority +
                        "/shop.svc/Items(4)\",\"type\":\"Shop.Fruit\"},\"ID\":4,\"Name\":\"Apple\",\"Calories\":52,\"Colour\":\"Red\"}]}}");
                // The v3 error shape nests the message text inside a value object.
                return Tuple.Create(404, "application/json", "{\"error\":{\"code\":\"\",\"message\":{\"value\":\"Not found\"}}}");
            }))
            {
                var broker = typeof(SourceCode.SmartObjects.Services.Endpoints.OData.Broker);
                var instance = BrokerHost.Describe(broker, new Dictionary<string, string> { ["OData Service URL"] = service.Url + "shop.svc/" });
                var doc = new XmlDocument();
                var result = BrokerHost.Execute(broker, instance, "Fruit", "List", doc, new Dictionary<string, string>());
                Assert.True(result.Status, BrokerHost.Messages(doc) + "\n" + string.Join("\n", requests));
                Assert.Equal("Red", Assert.Single(BrokerHost.Rows(result))["Colour"]);
            }
        }
    }
}
