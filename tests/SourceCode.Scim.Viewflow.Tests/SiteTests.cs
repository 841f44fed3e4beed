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
        public void TheScimSitesOwinStartPutsItsSignInsAheadOfTheApi()
        {
            using (var site = new Site("266_SourceCodeWebApiScim/site"))
            {
                // The OWIN host runs Startup, which registers the Basic, API key and Windows sign-ins;
                // Basic credentials reach the Basic sign-in, which finds no data context to check them
                // with, so the user stays anonymous.
                Assert.Equal(HttpStatusCode.Unauthorized, site.Send("GET", "op/refresh", credentials: "alice:secret").Status);
                Assert.True(site.Traced("Authentication setup complete."));
                Assert.True(site.Traced("No IDataContext provided."));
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
        public void TheHtml5ViewerPageTakesTheInstanceAndTheCultureAndItsTextsScriptAnswers()
        {
            using (var site = new Site("079_SourceCode/site"))
            {
                // The page on its master page: an instance id that is no number is reported in its error field.
                var page = site.Send("GET", "ViewFlow.aspx?ProcessID=x");
                Assert.Equal(HttpStatusCode.OK, page.Status);
                Assert.Contains("content=\"IE=9\"", page.Body);
                Assert.Contains("value=\"Please provide a valid process ID.\" data-error=\"true\"", page.Body);

                // A number is handed on with the culture; the question for the default view fails at the
                // Windows sign-in, which the page passes over as no shapes view.
                page = site.Send("GET", "ViewFlow.aspx?ProcessID=7");
                Assert.Contains("id=\"ctl00_PageVariables_InstanceID\" type=\"hidden\" value=\"7\"", page.Body);
                Assert.Contains("id=\"ctl00_PageVariables_LanguageCulture\" type=\"hidden\" value=\"en-US\"", page.Body);
                Assert.Contains("id=\"ctl00_PageVariables_ErrorMessage\" type=\"hidden\" />", page.Body);

                var script = site.Send("GET", "Localize.ashx");
                Assert.Equal(HttpStatusCode.OK, script.Status);
                Assert.Contains("SourceCode.Workflow.Resources.Localize = {\"workflow_title\": ", script.Body);
                Assert.EndsWith("\"error_title\": \"\"};", script.Body);
            }
        }

        [Fact]
        public void TheHtml5ViewerTextsScriptAnswersABrowserThatNamesNoLanguage()
        {
            using (var site = new Site("079_SourceCode/site"))
            {
                var request = (HttpWebRequest)WebRequest.Create(site.Url + "Localize.ashx");
                request.Proxy = null;
                using (var response = (HttpWebResponse)request.GetResponse())
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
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
