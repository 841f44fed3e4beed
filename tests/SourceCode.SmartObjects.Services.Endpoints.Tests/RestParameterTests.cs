/*
 * Serves a Swagger 2.0 descriptor whose GetPet operation lists an inline path parameter and a $ref
 * to a shared header parameter. The test describes the REST Broker from that descriptor and reads
 * a pet through it. Every path other than the descriptor gets the same pet body.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.SmartObjects.Services.Endpoints.Rest;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Endpoints.Tests
{
    /// <summary>
    /// An operation whose parameter list holds a "$ref" entry (no "in") is still described and run.
    /// </summary>
    public class RestParameterTests
    {
        [Fact]
        public void AnOperationWithAReferencedParameter_IsStillDescribed()
        {
            LocalService service = null;
            // The host is taken from the request's authority, so the descriptor points the
            // generated proxy back at this handler.
            service = new LocalService((request, body) => request.Url.AbsolutePath == "/swagger.json"
                ? Tuple.Create(200, "application/json", @"{
  ""swagger"": ""2.0"", ""info"": { ""title"": ""Pets"", ""version"": ""1"" },
  ""host"": """ + request.Url.Authority + @""", ""basePath"": ""/api"", ""schemes"": [ ""http"" ],
  ""parameters"": { ""Trace"": { ""name"": ""trace"", ""in"": ""header"", ""type"": ""string"" } },
  ""paths"": {
    ""/pets/{id}"": { ""get"": { ""operationId"": ""GetPet"", ""produces"": [ ""application/json"" ],
      ""parameters"": [ { ""name"": ""id"", ""in"": ""path"", ""required"": true, ""type"": ""integer"", ""format"": ""int64"" }, { ""$ref"": ""#/parameters/Trace"" } ],
      ""responses"": { ""200"": { ""description"": ""The pet"", ""schema"": { ""$ref"": ""#/definitions/Pet"" } } } } }
  },
  ""definitions"": { ""Pet"": { ""type"": ""object"", ""properties"": { ""id"": { ""type"": ""integer"", ""format"": ""int64"" }, ""name"": { ""type"": ""string"" } } } }
}")
                : Tuple.Create(200, "application/json", "{\"id\":3,\"name\":\"pet 3\"}"));
            using (service)
            {
                // The descriptor's location is the only setting given.
                var instance = BrokerHost.Describe(typeof(Broker), new Dictionary<string, string> { ["Descriptor Location"] = service.Url + "swagger.json" });
                var doc = new XmlDocument();
                // The input name joins the parameter name and the method name with an underscore;
                // id fills the {id} path segment.
                var result = BrokerHost.Execute(typeof(Broker), instance, "Pet", "Read_GetPet", doc, new Dictionary<string, string>(),
                    new Dictionary<string, string> { ["id_Read_GetPet"] = "3" });
                Assert.True(result.Status, BrokerHost.Messages(doc));
                // The handler answers every call with pet 3, so this checks that the call runs and
                // the body is mapped, not which id reached the path. The column is Name although
                // the JSON property is name.
                Assert.Equal("pet 3", Assert.Single(BrokerHost.Rows(result))["Name"]);
            }
        }
    }
}
