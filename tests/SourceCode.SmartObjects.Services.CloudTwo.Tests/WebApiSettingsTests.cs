/*
 * Checks the Web API settings broker two ways: hosted through Instance.Describe, and by building
 * Broker, Refresh and RefreshManager directly with faked token and database interfaces. The hosted
 * tests expect RefreshWorkflowService to fail without a request when the host supplies no database
 * or no signed-in user. The direct test sets the non-public static refresh endpoint through
 * reflection so that it reaches StandIn. The RefreshManager tests supply settings and CORS entries
 * whose LastModified values sit around a fixed time, then check which ones GetSettings shares and
 * the checksum it reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.SmartObjects.Services.Management.Tests;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.WebApiSettings;
using SourceCode.SmartObjects.Services.WebApiSettings.Data.Models;
using SourceCode.SmartObjects.Services.WebApiSettings.Interfaces;
using RefreshManager = SourceCode.SmartObjects.Services.WebApiSettings.ServiceObjects.RefreshManager;
using Refresh = SourceCode.SmartObjects.Services.WebApiSettings.ServiceObjects.Refresh;
using Xunit;

namespace SourceCode.SmartObjects.Services.CloudTwo.Tests
{
    /// <summary>
    /// The Web API settings broker (221): its refresh of the workflow service goes to the address
    /// the instance configures, with a token it keeps in the host server database.
    /// </summary>
    public class WebApiSettingsTests
    {
        [Fact]
        public void RefreshWorkflowService_IssuesItsTokenThroughTheHostDatabase_BeforeCallingTheService()
        {
            using (var api = new StandIn((request, body) => StandIn.Ok("{\"Message\":\"Refreshed\"}")))
            {
                // Only the refresh endpoint setting is given, and no service or server marshalling
                // is passed to the host.
                var host = Instance.Describe(typeof(Broker), new Dictionary<string, string> { ["WorkflowRefreshEndpoint"] = api.Url + "api/workflow/preview/op/refresh" }, null);
                Assert.Contains("RefreshWorkflowService", host.Object("Refresh").Descendants("method").Select(m => (string)m.Attribute("name")));

                // With no host database to issue the token, the method fails and reports why, and
                // StandIn sees no request at all.
                Assert.Null(host.Execute("Refresh", "RefreshWorkflowService", new Dictionary<string, string>(), "HttpStatusCode", "Message"));
                Assert.NotEqual(string.Empty, host.Messages);
                Assert.Empty(api.Requests);
            }
        }

        [Fact]
        public void RefreshWorkflowService_ReportsTheFailure_WhenOnlyThePreviewEndpointFails()
        {
            // The preview endpoint fails with 500, while any other path succeeds.
            using (var api = new StandIn((request, body) => request.Contains("/preview/") ? Tuple.Create(500, "{\"Message\":\"Failed\"}") : StandIn.Ok("{\"Message\":\"Refreshed\"}")))
            {
                // Broker is built directly, with empty service instance and package objects that
                // receive the configuration and the outcome.
                var broker = new Broker { Service = new ServiceInstance(), ServicePackage = new ServicePackage() };
                // The endpoint is a non-public static property, so the value holds for every
                // Broker in the process until it is changed.
                typeof(Broker).GetProperty("WorkflowRefreshEndpoint", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, api.Url + "api/workflow/preview/op/refresh");
                // The token fake returns "token" for every call and the database fake returns
                // null. The refresh shares the broker's service configuration.
                var refresh = new Refresh(Fake<IToken>.Create((name, args) => "token"), Fake<IK2DbContext>.Create((name, args) => null)) { ServiceConfiguration = broker.Service.ServiceConfiguration };

                refresh.RefreshWorkflowService();

                // Both the preview and the v1 refresh paths are called, preview first, even though
                // the preview call failed.
                Assert.Equal(new[] { "GET /api/workflow/preview/op/refresh", "GET /api/workflow/v1/op/refresh" }, api.Requests);
                // The status and message come from the failed preview call even though v1
                // succeeded, and the package is marked unsuccessful.
                Assert.Equal(500, refresh.HttpStatusCode);
                Assert.Equal("Failed", refresh.Message);
                Assert.False(broker.ServicePackage.IsSuccessful);
            }
        }

        [Fact]
        public void AHostedCall_IsRefused_WhenNoUserIsSignedIn()
        {
            // The session manager gives a cookie, but the security manager fake returns null for
            // everything.
            var session = Fake<ISessionManager>.Create((name, args) => name == "get_CurrentSessionCookie" ? "cookie" : null);
            var security = Fake<ISecurityManager>.Create((name, args) => null);
            var host = Instance.Describe(typeof(Broker), new Dictionary<string, string>(), null, Fake<IServiceMarshalling>.Create((name, args) => null),
                Fake<IServerMarshaling>.Create((name, args) => name == "GetSessionManagerContext" ? session : name == "GetSecurityManagerContext" ? (object)security : null));

            // The call is refused with null and an empty message, unlike the database failure in
            // the first test.
            Assert.Null(host.Execute("Refresh", "RefreshWorkflowService", new Dictionary<string, string>(), "HttpStatusCode"));
            Assert.Equal(string.Empty, host.Messages);
        }

        /// <summary>
        /// Builds a manager over two settings and one CORS entry: OData_ENABLE changed two days
        /// before changed, workflow_enable at changed, and the CORS origin three days before.
        /// endpointCorsChecksum is the checksum the refresh already holds.
        /// </summary>
        static RefreshManager Manager(DateTime changed, int? endpointCorsChecksum)
        {
            var db = Fake<IK2DbContext>.Create((name, args) =>
                name == "GetSettings" ? new List<Setting>
                {
                    new Setting { Name = "OData_ENABLE", Value = "True", LastModified = changed.AddDays(-2) },
                    new Setting { Name = "workflow_enable", Value = "no", LastModified = changed }
                }
                : name == "GetCorsSettings" ? (object)new List<CorsSetting> { new CorsSetting { Value = "https://app.example.com", LastModified = changed.AddDays(-3) } } : null);
            return new RefreshManager(new Refresh(Fake<IToken>.Create((name, args) => null), db) { CorsChecksum = endpointCorsChecksum }, db);
        }

        [Fact]
        public void RefreshManager_ReadsTheEnabledSetting_AndSharesOnlyWhatChangedSinceTheLastCheck()
        {
            var changed = new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc);
            var manager = Manager(changed, null);
            // Service names match the setting names without regard to case; "True" reads as
            // enabled and "no" as disabled, and an unknown name throws.
            Assert.True(manager.GetIsEnabled("odata"));
            Assert.False(manager.GetIsEnabled("Workflow"));
            Assert.Equal("Unrecognized service type.", Assert.Throws<InvalidOperationException>(() => manager.GetIsEnabled("rest")).Message);

            // since is one day before changed, so only workflow_enable is newer. The older CORS
            // origin is still shared because the refresh holds no checksum yet.
            var settings = manager.GetSettings(changed.AddDays(-1), out var checksum);
            // With one CORS entry, the checksum is that entry's LastModified ticks cut to an int
            // without an overflow check.
            Assert.Equal(unchecked((int)changed.AddDays(-3).Ticks), checksum);
            // The list sits under $values, and the CORS entry appears after the ordinary settings
            // as cors_Origin.
            Assert.Equal(new[] { "workflow_enable=no", "cors_Origin=https://app.example.com" },
                Newtonsoft.Json.Linq.JObject.Parse(settings)["$values"].Select(s => s["Name"] + "=" + s["Value"]));

            // When the refresh already holds the same checksum and since is changed, nothing is
            // newer, so GetSettings gives an empty string.
            Assert.Equal(string.Empty, Manager(changed, checksum).GetSettings(changed, out checksum));
        }

        [Fact]
        public void RefreshManager_ChecksumsManyCorsSettings()
        {
            var changed = new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc);
            // Twenty CORS entries, all with the same LastModified.
            var cors = Enumerable.Range(0, 20).Select(i => new CorsSetting { Value = "https://app" + i + ".example.com", LastModified = changed }).ToList();
            var db = Fake<IK2DbContext>.Create((name, args) =>
                name == "GetSettings" ? new List<Setting> { new Setting { Name = "OData_ENABLE", Value = "True", LastModified = changed } }
                : name == "GetCorsSettings" ? (object)cors : null);
            var manager = new RefreshManager(new Refresh(Fake<IToken>.Create((name, args) => null), db), db);

            var settings = manager.GetSettings(changed, out var checksum);
            // The checksum is expected to equal twenty times changed.Ticks, cut to an int without
            // an overflow check, so the count of entries affects it and the large total must not
            // throw.
            Assert.Equal(unchecked((int)(changed.Ticks * 20)), checksum);
            // All twenty entries are shared when the refresh holds no checksum.
            Assert.Equal(20, Newtonsoft.Json.Linq.JObject.Parse(settings)["$values"].Count());
        }
    }
}
