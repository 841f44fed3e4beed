using System.Net;
using Xunit;

namespace SourceCode.Web.Api.Tests
{
    public class WorkflowApiSiteTests
    {
        [Fact]
        public void TheSiteRefusesARefreshToAUserWhoIsNotAnAdministratorAndAnEventWhileTheServiceIsOff()
        {
            using (var site = new Site("070_SourceCodeWebApiWorkflow/site"))
            {
                // The site starts (Global.asax, WebApiConfig), routes to the operations controller,
                // and its admin check asks the data context about a user who has not signed in.
                Assert.Equal(HttpStatusCode.Unauthorized, site.Get("op/refresh").Status);

                // The enabled check reads the settings through the data context: the settings sync
                // found no server to read them from, so the service counts as switched off.
                var answer = site.Get("serverEvents/1_2");
                Assert.Equal(HttpStatusCode.Forbidden, answer.Status);
                Assert.Contains("disabled", answer.Body);
            }
        }
    }
}
