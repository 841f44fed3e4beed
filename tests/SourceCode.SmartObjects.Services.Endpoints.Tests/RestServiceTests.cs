/*
 * Runs the REST Broker against an in-process pet service that serves a Swagger descriptor and
 * answers /api/pets/{id}. PetService routes the requests, and Descriptor fills in the host the
 * request arrived at. Each test describes an instance from the descriptor URL and executes
 * Read_GetPet. Ids above 100 get a 404 with a JSON message, which the second test uses to check
 * both settings of Break On Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.SmartObjects.Services.Endpoints.Rest;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Endpoints.Tests
{
    /// <summary>
    /// The REST broker (291) over a pet service on 127.0.0.1 that publishes its Swagger descriptor.
    /// </summary>
    public class RestServiceTests
    {
        static LocalService PetService()
        {
            LocalService service = null;
            service = new LocalService((request, body) =>
            {
                var path = request.Url.AbsolutePath;
                if (path == "/swagger.json")
                    return Tuple.Create(200, "application/json", Descriptor(request.Url.Authority));
                if (path.StartsWith("/api/pets/"))
                {
                    // The rest of the path is parsed as a long, matching the int64 id the
                    // descriptor declares.
                    var id = long.Parse(path.Substring("/api/pets/".Length));
                    // For example, id 7 gets 200 with name "pet 7", while id 404 is above 100 and
                    // gets 404 with no pet.
                    return id > 100
                        ? Tuple.Create(404, "application/json", "{\"message\":\"no such pet\"}")
                        : Tuple.Create(200, "application/json", "{\"id\":" + id + ",\"name\":\"pet " + id + "\"}");
                }
                // Any other path gets an empty 404.
                return Tuple.Create(404, "text/plain", "");
            });
            return service;
        }

        /// <summary>
        /// The proxy's target is the http scheme, the given host, the base path /api, then
        /// /pets/{id}.
        /// </summary>
        static string Descriptor(string host) => @"{
  ""swagger"": ""2.0"", ""info"": { ""title"": ""Pets"", ""version"": ""1"" },
  ""host"": """ + host + @""", ""basePath"": ""/api"", ""schemes"": [ ""http"" ],
  ""paths"": {
    ""/pets/{id}"": { ""get"": { ""operationId"": ""GetPet"", ""produces"": [ ""application/json"" ],
      ""parameters"": [ { ""name"": ""id"", ""in"": ""path"", ""required"": true, ""type"": ""integer"", ""format"": ""int64"" } ],
      ""responses"": { ""200"": { ""description"": ""The pet"", ""schema"": { ""$ref"": ""#/definitions/Pet"" } } } } }
  },
  ""definitions"": { ""Pet"": { ""type"": ""object"", ""properties"": { ""id"": { ""type"": ""integer"", ""format"": ""int64"" }, ""name"": { ""type"": ""string"" } } } }
}";

        [Fact]
        public void TheRestBroker_BuildsItsProxyFromTheDescriptor_AndReadsThroughIt()
        {
            using (var service = PetService())
            {
                var instance = BrokerHost.Describe(typeof(Broker), new Dictionary<string, string> { ["Descriptor Location"] = service.Url + "swagger.json" });
                var doc = new XmlDocument();
                var result = BrokerHost.Execute(typeof(Broker), instance, "Pet", "Read_GetPet", doc, new Dictionary<string, string>(),
                    new Dictionary<string, string> { ["id_Read_GetPet"] = "7" });
                Assert.True(result.Status, BrokerHost.Messages(doc));
                var row = Assert.Single(BrokerHost.Rows(result));
                Assert.Equal("pet 7", row["Name"]);
                // The row carries the HTTP status in HttpResponseCode, alongside the pet's
                // columns.
                Assert.Equal(200, Convert.ToInt32(row["HttpResponseCode"]));
            }
        }

        /// <summary>
        /// An HTTP error of the service comes back as the row's response code, unless the instance
        /// breaks on errors: then the method fails with the service's status.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnHttpError_IsAResponseCode_OrAFailureWhenBreakingOnErrors(bool breakOnError)
        {
            using (var service = PetService())
            {
                // Break On Error receives "True" or "False", as bool.ToString writes them.
                var instance = BrokerHost.Describe(typeof(Broker), new Dictionary<string, string> { ["Descriptor Location"] = service.Url + "swagger.json", ["Break On Error"] = breakOnError.ToString() });
                var doc = new XmlDocument();
                var result = BrokerHost.Execute(typeof(Broker), instance, "Pet", "Read_GetPet", doc, new Dictionary<string, string>(),
                    new Dictionary<string, string> { ["id_Read_GetPet"] = "404" });
                Assert.Equal(!breakOnError, result.Status);
                // When breaking on errors, the failure messages must include the service's 404.
                // Otherwise the single row must hold 404 as its response code.
                if (breakOnError)
                    Assert.Contains("404", BrokerHost.Messages(doc));
                else
                    Assert.Equal(404, Convert.ToInt32(Assert.Single(BrokerHost.Rows(result))["HttpResponseCode"]));
            }
        }
    }
}
