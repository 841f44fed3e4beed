using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.WebDesigner.Config;
using SourceCode.WebDesigner.Config.EventPlatform;
using Xunit;

namespace SourceCode.WebDesigner.Services.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void TheShapeToolboxIsReadFromTheDesignerDatabase()
        {
            // The logic shapes come from the designer database's [Designer].[GetShapes]; no SQL
            // Server listens here, so the call stops at that connection. Once another test has
            // touched System.Web, Mono reads the configuration as a web site's, which holds no
            // connection strings here: the call runs in a domain of its own on the test configuration.
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            AppDomain domain = AppDomain.CreateDomain("shapes", null, setup);
            try
            {
                var probe = (ShapesProbe)domain.CreateInstanceAndUnwrap(typeof(ShapesProbe).Assembly.FullName, typeof(ShapesProbe).FullName);
                Assert.Equal(typeof(SqlException).FullName, probe.GetShapesFailure());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void TheEventPlatformProxyCreatesOnlyWhereNothingIsAndDeletesOnlyTheVersionItWasGiven()
        {
            var platform = new Recorder();
            using (var proxy = new HttpProxy(new HttpClient(platform)))
            {
                // A subscription is created with If-None-Match: *, and deleted with the ETag its read returned.
                proxy.PutAsync("http://127.0.0.1/subscriptions/1", new StringContent("{}"), EntityTagHeaderValue.Any).Wait();
                Assert.Equal("*", platform.Last.Headers.IfNoneMatch.ToString());
                Assert.Empty(platform.Last.Headers.IfMatch);

                proxy.DeleteAsync("http://127.0.0.1/subscriptions/1", new EntityTagHeaderValue("\"7\"")).Wait();
                Assert.Equal("\"7\"", platform.Last.Headers.IfMatch.ToString());
                Assert.Empty(platform.Last.Headers.IfNoneMatch);
            }
        }

        private class Recorder : HttpMessageHandler
        {
            public HttpRequestMessage Last;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Last = request;
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK));
            }
        }

        public class ShapesProbe : MarshalByRefObject
        {
            public string GetShapesFailure()
            {
                try
                {
                    new Shapes().GetShapes();
                    return null;
                }
                catch (Exception ex)
                {
                    return ex.GetType().FullName;
                }
            }
        }
    }
}
