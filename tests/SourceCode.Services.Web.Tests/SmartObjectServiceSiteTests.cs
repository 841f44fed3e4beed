using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using SmartObjectService.Web;
using SourceCode.Web.Api.Common.Interfaces;
using Xunit;

namespace SourceCode.Services.Web.Tests
{
    public class SmartObjectServiceSiteTests
    {
        [Fact]
        public void TheSiteStartsUpToReadingItsEnvironmentFromTheHostServer()
        {
            using (var site = new Site("298_SmartObjectServiceWeb/site"))
            {
                // The application start registers its services and routes, then reads the
                // environment through the forms connection class: no host server listens here.
                var answer = site.Get("op/x");
                Assert.Equal(HttpStatusCode.InternalServerError, answer.Status);
                Assert.Contains("GetEnvironmentID", answer.Body);
            }
        }

        [Fact]
        public void TheRoutesTheSyncMapsServeTheMethodListMetadata()
        {
            var config = new HttpConfiguration();
            WebApiConfig.MapHttpRoutes(config, new List<ISmartObjectFacade>());
            using (var server = new HttpServer(config))
            using (var client = new HttpClient(server))
            {
                var answer = client.GetAsync("http://localhost/ml/$metadata").Result;
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                Assert.Contains("Name=\"MethodList\"", answer.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
