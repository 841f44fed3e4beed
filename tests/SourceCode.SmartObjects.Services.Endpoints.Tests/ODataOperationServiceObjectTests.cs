/*
 * Runs the v3 OData Broker against an in-process HTTP handler whose metadata has two function
 * imports, Baskets and Named, and checks how each becomes a service object. Service builds the
 * handler. Each test describes an instance from the handler's URL, then either inspects the
 * described methods or executes one and reads what the handler recorded. The list passed to
 * Service is the only state the handler and the test share.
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
    /// Function imports of the v3 OData broker (020).
    /// </summary>
    public class ODataOperationServiceObjectTests
    {
        /// <summary>
        /// Baskets returns a collection of the Basket complex type, whose only property is itself a
        /// collection of entities, so its element offers no plain return column. Named returns
        /// Products entities and takes two string parameters, name and town.
        /// </summary>
        const string Metadata = @"<?xml version=""1.0"" encoding=""utf-8""?>
<edmx:Edmx Version=""1.0"" xmlns:edmx=""http://schemas.microsoft.com/ado/2007/06/edmx"">
  <edmx:DataServices m:DataServiceVersion=""3.0"" xmlns:m=""http://schemas.microsoft.com/ado/2007/08/dataservices/metadata"">
    <Schema Namespace=""Shop"" xmlns=""http://schemas.microsoft.com/ado/2009/11/edm"">
      <EntityType Name=""Product"">
        <Key><PropertyRef Name=""ID"" /></Key>
        <Property Name=""ID"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
      </EntityType>
      <ComplexType Name=""Basket"">
        <Property Name=""Products"" Type=""Collection(Shop.Product)"" />
      </ComplexType>
      <EntityContainer Name=""ShopService"" m:IsDefaultEntityContainer=""true"">
        <EntitySet Name=""Products"" EntityType=""Shop.Product"" />
        <FunctionImport Name=""Baskets"" ReturnType=""Collection(Shop.Basket)"" m:HttpMethod=""GET"" />
        <FunctionImport Name=""Named"" ReturnType=""Collection(Shop.Product)"" EntitySet=""Products"" m:HttpMethod=""GET"">
          <Parameter Name=""name"" Type=""Edm.String"" />
          <Parameter Name=""town"" Type=""Edm.String"" />
        </FunctionImport>
      </EntityContainer>
    </Schema>
  </edmx:DataServices>
</edmx:Edmx>";

        /// <summary>
        /// Routes by absolute path only: $metadata gets the document above, Named records "name in
        /// town" from the query string and returns one Product, and every other path gets a 404
        /// error body. The handler adds no quotes of its own, so any quotes in a recorded entry
        /// were part of the values the broker sent.
        /// </summary>
        static LocalService Service(List<string> names)
        {
            return new LocalService((request, body) =>
            {
                var path = request.Url.AbsolutePath;
                if (path == "/shop.svc/$metadata")
                    return Tuple.Create(200, "application/xml", Metadata);
                if (path == "/shop.svc/Named")
                {
                    names.Add(request.QueryString["name"] + " in " + request.QueryString["town"]);
                    // The entity uri is built from the request's own authority, so it points back
                    // at this handler whatever port it was given.
                    return Tuple.Create(200, "application/json;odata=verbose", "{\"d\":[{\"__metadata\":{\"uri\":\"http://" + request.Url.Authority + "/shop.svc/Products(3)\",\"type\":\"Shop.Product\"},\"ID\":3,\"Name\":\"Fish & Chips\"}]}");
                }
                return Tuple.Create(404, "application/json", "{\"error\":{\"code\":\"\",\"message\":{\"value\":\"Not found\"}}}");
            });
        }

        /// <summary>
        /// A list operation whose element type gives no return column has no List method; the
        /// serialized-item methods are still described, and the rest of the service with them.
        /// </summary>
        [Fact]
        public void AListOperationWithNoReturnColumns_KeepsItsSerializedItemMethods()
        {
            using (var service = Service(new List<string>()))
            {
                var broker = typeof(SourceCode.SmartObjects.Services.Endpoints.OData.Broker);
                var instance = BrokerHost.Describe(broker, new Dictionary<string, string> { ["OData Service URL"] = service.Url + "shop.svc/" });
                // Takes the name of every descendant method element of the Baskets object in
                // document order, so the assertion also requires that no List method appears and
                // that the two methods come in this order.
                var methods = BrokerHost.Object(instance, "Baskets").Descendants("method").Select(m => (string)m.Attribute("name"));
                Assert.Equal(new[] { "ListToSerializedItem", "ReadToSerializedItem" }, methods);
            }
        }

        /// <summary>
        /// A parameter value holding an ampersand reaches the service whole, also when a later
        /// parameter is added to the query after it.
        /// </summary>
        [Fact]
        public void AParameterValueWithAnAmpersand_ReachesTheServiceWhole()
        {
            var names = new List<string>();
            using (var service = Service(names))
            {
                var broker = typeof(SourceCode.SmartObjects.Services.Endpoints.OData.Broker);
                var instance = BrokerHost.Describe(broker, new Dictionary<string, string> { ["OData Service URL"] = service.Url + "shop.svc/" });
                var doc = new XmlDocument();
                // Both parameters are sent, and town follows name in the query. An ampersand in
                // the name value that was not escaped would split the value, and the handler would
                // record a cut-off name and a wrong town.
                var result = BrokerHost.Execute(broker, instance, "Named", "List", doc, new Dictionary<string, string> { ["name"] = "Fish & Chips", ["town"] = "Hull" });
                Assert.True(result.Status, BrokerHost.Messages(doc));
                // Assert.Single also requires that the operation reached the service exactly once.
                Assert.Equal("'Fish & Chips' in 'Hull'", Assert.Single(names));
            }
        }
    }
}
