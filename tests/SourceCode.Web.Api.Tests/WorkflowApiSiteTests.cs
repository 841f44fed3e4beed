using System.Net;
using Xunit;

namespace SourceCode.Web.Api.Tests
{
    public class WorkflowApiSiteTests
    {
        [Fact]
        public void TheSiteRefusesARefreshToAUserWhoIsNotAnAdministrator()
        {
            using (var site = new Site("070_SourceCodeWebApiWorkflow/site"))
            {
                // The site starts (Global.asax, WebApiConfig), routes to the operations controller,
                // and its admin check finds no data context to ask the server with.
                Assert.Equal(HttpStatusCode.Unauthorized, site.Get("op/refresh").Status);
            }
        }
    }
}
