/*
 * Checks ConfigurationClient against FakeConfigurationService, which records the last request and
 * returns a fixed status and body. Each test creates a client for the fake's address and makes one
 * or more calls. It compares the recorded method and unescaped path and query with the route the
 * client should build, and checks how the canned JSON maps onto the client's models. Only the last
 * request is kept, so a test making several calls checks each route right after its call. The
 * error tests check messages built from the status, its reason phrase and the body, and a
 * transport failure.
 */
using System;
using System.Linq;
using SourceCode.Configuration.Client.Models;
using Xunit;

namespace SourceCode.Configuration.Tests
{
    public class ConfigurationClientTests
    {
        /// <summary>
        /// Every route except the shard routes starts with this prefix for the fake's environment
        /// id.
        /// </summary>
        private static string EnvRoute => "/api/v1.0/environments/" + FakeConfigurationService.Env;

        [Fact]
        public void GetFeatures_ReadsTheListFromTheEnvironmentsFeatureRoute()
        {
            // The canned list uses the service's JSON names; status 1 maps to FeatureState.Active.
            using (var server = new FakeConfigurationService(200, "[{\"name\":\"f1\",\"displayName\":\"Feature one\",\"description\":\"d\",\"status\":1}]"))
            {
                var feature = server.CreateClient().GetFeatures().Single();

                Assert.Equal("GET " + EnvRoute + "/features", server.Method + " " + server.PathAndQuery);
                Assert.Equal("f1", feature.Name);
                Assert.Equal("Feature one", feature.DisplayName);
                Assert.Equal(FeatureState.Active, feature.Status);
            }
        }

        [Fact]
        public void GetFeatureState_ReadsTheStatusOfOneFeature()
        {
            using (var server = new FakeConfigurationService(200, "1"))
            {
                Assert.Equal(FeatureState.Active, server.CreateClient().GetFeatureState("f1"));
                // The body 1 parses to Active; this client's route uses lowercase status.
                Assert.Equal("GET " + EnvRoute + "/features/f1/status", server.Method + " " + server.PathAndQuery);
            }
        }

        [Fact]
        public void UpdateFeatureState_PutsTheStateNameIntoThePath()
        {
            using (var server = new FakeConfigurationService(200))
            {
                // The enum member name, Inactive, goes into the path; no body is checked.
                server.CreateClient().UpdateFeatureState("f1", FeatureState.Inactive);

                Assert.Equal("PUT " + EnvRoute + "/features/f1/status/Inactive", server.Method + " " + server.PathAndQuery);
            }
        }

        [Fact]
        public void RegisterFeature_PostsTheFeatureAsJson()
        {
            using (var server = new FakeConfigurationService(201))
            {
                server.CreateClient().RegisterFeature("f1", "Feature one", "d", true);

                Assert.Equal("POST " + EnvRoute + "/features", server.Method + " " + server.PathAndQuery);
                Assert.StartsWith("application/json", server.ContentType);
                // Field names are compared ignoring case, so the test holds whatever casing the
                // serializer uses.
                Assert.Contains("\"featureName\":\"f1\"", server.Body, StringComparison.OrdinalIgnoreCase);
                Assert.Contains("\"isActive\":true", server.Body, StringComparison.OrdinalIgnoreCase);
            }
        }

        [Fact]
        public void GetService_ReadsTheServiceWithItsType()
        {
            // The service type arrives nested under serviceCategory and is read into ServiceType.
            var answer = "{\"id\":42,\"node\":\"srv1\",\"port\":5555,\"isRunning\":true,\"lastUpdateDate\":\"2020-01-01\",\"serviceCategory\":{\"id\":\"t1\",\"displayName\":\"Host\",\"endpoint\":\"e\",\"enabled\":true,\"timeoutInMinutes\":5}}";
            using (var server = new FakeConfigurationService(200, answer))
            {
                var service = server.CreateClient().GetService("t1", 42);

                Assert.Equal("GET " + EnvRoute + "/serviceTypes/t1/services/42", server.Method + " " + server.PathAndQuery);
                Assert.Equal(42, service.Id);
                Assert.Equal("srv1", service.Node);
                Assert.True(service.IsRunning);
                Assert.Equal(5, service.ServiceType.TimeoutInMinutes);
            }
        }

        [Fact]
        public void RegisterService_PostsNameAndPortAndUpdateStatus_PutsTheStateName()
        {
            // One canned answer serves both calls; it matters only for RegisterService, which
            // reads id 7 from it.
            using (var server = new FakeConfigurationService(200, "{\"id\":7,\"port\":80}"))
            {
                var client = server.CreateClient();
                Assert.Equal(7, client.RegisterService("t1", new ServiceRequest("web", 80)).Id);
                Assert.Equal("POST " + EnvRoute + "/serviceTypes/t1/services", server.Method + " " + server.PathAndQuery);
                // The body carries the node name under name.
                Assert.Contains("\"name\":\"web\"", server.Body, StringComparison.OrdinalIgnoreCase);

                // The recorded request is now this PUT; the earlier POST's route has been
                // overwritten.
                client.UpdateServiceStatus("t1", 7, ServiceState.Running);
                Assert.Equal("PUT " + EnvRoute + "/serviceTypes/t1/services/7/status/Running", server.Method + " " + server.PathAndQuery);
            }
        }

        [Fact]
        public void ServiceTypes_AreAddedAsJsonAndReadAsAList()
        {
            using (var server = new FakeConfigurationService(200, "[{\"id\":\"t1\",\"displayName\":\"Host\",\"endpoint\":\"e\",\"enabled\":true,\"timeoutInMinutes\":5}]"))
            {
                var client = server.CreateClient();
                Assert.Equal("Host", client.GetServiceTypes().Single().DisplayName);
                Assert.Equal("GET " + EnvRoute + "/serviceTypes", server.Method + " " + server.PathAndQuery);

                // The update body is JSON with the timeout in minutes, and the route carries the
                // type id.
                client.UpdateServiceType("t1", new ServiceTypeRequest { DisplayName = "Host", Endpoint = "e", TimeoutInMinutes = 5 });
                Assert.Equal("PUT " + EnvRoute + "/serviceTypes/t1", server.Method + " " + server.PathAndQuery);
                Assert.Contains("\"timeoutInMinutes\":5", server.Body, StringComparison.OrdinalIgnoreCase);
            }
        }

        [Fact]
        public void Shard_IsAddressedByEnvironmentAndUpdatedThroughTheQuery()
        {
            using (var server = new FakeConfigurationService(200, "{\"environmentId\":\"" + FakeConfigurationService.Env + "\",\"value\":\"s1\"}"))
            {
                var client = server.CreateClient();
                // Shard routes sit under /shards/ with the environment id, not under the
                // environments prefix.
                var shard = client.GetShard();
                Assert.Equal("GET /api/v1.0/shards/" + FakeConfigurationService.Env, server.Method + " " + server.PathAndQuery);
                Assert.Equal(FakeConfigurationService.EnvironmentId, shard.EnvironmentId);
                Assert.Equal("s1", shard.Value);

                // The new value travels in the query, not in a body.
                client.UpdateShard("s2");
                Assert.Equal("PUT /api/v1.0/shards/" + FakeConfigurationService.Env + "?value=s2", server.Method + " " + server.PathAndQuery);
            }
        }

        [Fact]
        public void Variables_AreReadForThisNodeAndWrittenThroughTheQuery()
        {
            using (var server = new FakeConfigurationService(200, "{\"variableToken\":\"v1\",\"variableValue\":\"x\"}"))
            {
                var client = server.CreateClient();
                Assert.Equal("x", client.GetVariable("v1").VariableValue);
                // Variables are read for the local machine name as the node.
                Assert.Equal("GET " + EnvRoute + "/variables/node/" + Environment.MachineName + "/v1", server.Method + " " + server.PathAndQuery);

                // encrypt is written with bool's ToString, so it reads True with a capital T.
                client.SetVariable("v1", "y", true);
                Assert.Equal("PUT " + EnvRoute + "/variables?variableToken=v1&variableValue=y&encrypt=True", server.Method + " " + server.PathAndQuery);

                client.DeleteVariable("v1");
                Assert.Equal("DELETE " + EnvRoute + "/variables?variableToken=v1", server.Method + " " + server.PathAndQuery);
            }
        }

        [Fact]
        public void FailedAnswer_ThrowsWithStatusAndBody()
        {
            // The message joins the status code and its reason phrase, then the body after a
            // colon.
            using (var server = new FakeConfigurationService(404, "The specified feature could not be found"))
            {
                var error = Assert.Throws<Exception>(() => server.CreateClient().UnregisterFeature("f1"));
                Assert.Equal("Error (404) Not Found: The specified feature could not be found", error.Message);
            }

            // With an empty body, the message ends in a full stop instead of a colon and text.
            using (var server = new FakeConfigurationService(500))
            {
                var error = Assert.Throws<Exception>(() => server.CreateClient().GetVariables());
                Assert.Equal("Error (500) Internal Server Error.", error.Message);
            }
        }

        [Fact]
        public void UnreachableService_ThrowsWithTheTransportErrorInside()
        {
            // FreePort releases the port before returning, so nothing listens there and the
            // connection fails.
            var client = FakeConfigurationService.CreateClient(new Uri($"http://127.0.0.1:{FakeConfigurationService.FreePort()}/"));

            var error = Assert.Throws<Exception>(() => client.GetShard());
            // A transport failure reports status 0 and keeps the original error as the inner
            // exception.
            Assert.StartsWith("Error (0)", error.Message);
            Assert.NotNull(error.InnerException);
        }

        [Fact]
        public void Create_RefusesARelativeEndpointOrAnEmptyEnvironment()
        {
            // An empty certificate is enough, because both calls are expected to fail on the
            // endpoint or on the environment id.
            var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
            Assert.Throws<ArgumentException>(() => Client.ConfigurationClient.Create(new Uri("config/", UriKind.Relative), FakeConfigurationService.EnvironmentId, cert));
            Assert.Throws<ArgumentException>(() => Client.ConfigurationClient.Create(new Uri("http://127.0.0.1/"), Guid.Empty, cert));
        }
    }
}
