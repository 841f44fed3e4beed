/*
 * Reloads the SCIM settings context from a fresh application cache that holds a settings
 * dictionary and CORS origins. It then checks whether the API is enabled and which origins the
 * CORS policy provider returns. The provider is built once, before any reload, yet reports the
 * newest origins, so reloads reach a provider made earlier. A second test checks that the
 * operations controller answers an unknown operation with Not Found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Scim;
using SourceCode.Web.Api.Scim.Controllers;
using SourceCode.Web.Api.Scim.DataContext;
using Xunit;

namespace SourceCode.Scim.Viewflow.Tests
{
    public class ScimRulesTests
    {
        private static void Reload(string enable, params string[] origins)
        {
            var cache = new ApplicationCache();
            var settings = new Dictionary<string, string>();
            // A null enable leaves the scim_ENABLE key out, which is the missing-setting case.
            if (enable != null) settings["scim_ENABLE"] = enable;
            cache.AddOrUpdate("Settings", settings);
            cache.AddOrUpdate("CORS", new ApiCorsSettings { AllowedOrigins = origins.ToList() });
            // Reload acts on the static Instance, so each call replaces what the previous one set.
            ScimSettingsContext.Reload(cache);
        }

        [Fact]
        public void TheSettingsEnableTheApiOnlyForATrueScimEnableAndTheCorsPolicyFollowsTheirOrigins()
        {
            var provider = new CorsPolicyProvider(ScimSettingsContext.Instance);

            Reload("True", "https://a.example", "https://b.example");
            Assert.True(ScimSettingsContext.Instance.IsEnabled);
            // The policy task's Result is read synchronously, and its origins keep the order
            // given.
            Assert.Equal(new[] { "https://a.example", "https://b.example" }, provider.GetCorsPolicyAsync(new HttpRequestMessage(), CancellationToken.None).Result.Origins);

            // A removed origin is no longer allowed; "yes" and a missing setting disable the API.
            Reload("yes", "https://b.example");
            Assert.False(ScimSettingsContext.Instance.IsEnabled);
            Assert.Equal(new[] { "https://b.example" }, provider.GetCorsPolicyAsync(new HttpRequestMessage(), CancellationToken.None).Result.Origins);
            Reload(null);
            Assert.False(ScimSettingsContext.Instance.IsEnabled);
        }

        [Fact]
        public void TheOperationsControllerServesOnlyTheRefreshOperation()
        {
            // Request and Configuration are set because Web API controllers build their responses
            // from them.
            var controller = new OperationsController { Request = new HttpRequestMessage(), Configuration = new HttpConfiguration() };

            // reload is not a served operation, so Get throws an HttpResponseException whose
            // status is Not Found.
            var unknown = Assert.Throws<HttpResponseException>(() => controller.Get("reload"));
            Assert.Equal(HttpStatusCode.NotFound, unknown.Response.StatusCode);
        }
    }
}
