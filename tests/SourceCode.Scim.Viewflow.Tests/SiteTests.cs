using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SourceCode.Scim.Viewflow.Tests
{
    public class SiteTests
    {
        [Fact]
        public void TheScimSiteStartsRoutesAndRefusesARefreshToAUserWhoIsNotAnAdministrator()
        {
            using (var site = new Site("266_SourceCodeWebApiScim/site"))
            {
                // WebApiConfig's attribute routes reach the operations controller, whose admin check
                // finds no data context to ask the server with; its swagger root redirects.
                Assert.Equal(HttpStatusCode.Unauthorized, site.Send("GET", "op/refresh").Status);
                var swagger = site.Send("GET", "swagger");
                Assert.Equal(HttpStatusCode.MovedPermanently, swagger.Status);
                Assert.Equal(site.Url + "swagger/index", swagger.Location.ToString());
            }
        }

        [Fact]
        public void TheHtml5ViewerAnswersAModelRequestItCannotServeWithItsErrorAsJson()
        {
            using (var site = new Site("079_SourceCode/site"))
            {
                // Global starts (the bundles), the script service answers; the workflow server
                // connection needs a signed-in user, and the failure comes back as the model's JSON.
                var answer = site.Send("POST", "WSViewFlow.asmx/GetViewflowJSON", "{\"procInstID\":1}");
                Assert.Equal(HttpStatusCode.OK, answer.Status);
                var error = JObject.Parse((string)JObject.Parse(answer.Body)["d"]);
                Assert.False(string.IsNullOrEmpty((string)error["Error"]));
                Assert.Contains("WorkFlowServer", (string)error["Stack"]);
            }
        }

        [Fact]
        public void TheSilverlightViewerHostAnswersALayoutRequestItCannotServeWithAnErrorElement()
        {
            using (var site = new Site("116_SourceCodeViewflowSLViewerWeb/site"))
            {
                var answer = site.Send("GET", "WSViewFlow.asmx/GetLayoutXML?procInstID=1&viewType=ProcessView&server=127.0.0.1:1");
                Assert.Equal(HttpStatusCode.OK, answer.Status);
                var layout = XElement.Parse(XElement.Parse(answer.Body).Value);
                Assert.Equal("Error", layout.Name.LocalName);
                Assert.NotEmpty(layout.Value);
            }
        }
    }
}
