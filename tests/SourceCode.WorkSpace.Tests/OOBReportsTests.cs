/*
 * Fetches the out-of-box report pages from the site started by SiteFixture and checks their HTML.
 * Criteria.aspx shows the search panel chosen by the report's definition and hides the rest.
 * ReportFilter.aspx names the report in its breadcrumb and shows an error block when the report
 * cannot be loaded. It answers a Refresh postback of its viewer by redirecting to itself.
 */
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace SourceCode.WorkSpace.Tests
{
    /// <summary>
    /// The out-of-box reports' criteria page and report viewer page, as the site serves them.
    /// </summary>
    public class OOBReportsTests : IClassFixture<SiteFixture>
    {
        private readonly string url;

        public OOBReportsTests(SiteFixture site)
        {
            url = site.Url + "OOBReports/";
        }

        [Fact]
        public void TheCriteriaPageShowsOnlyThePanelOfItsReportsSearch()
        {
            // Report 3 is searched by process statistics (OOBReports.xml), which needs no server.
            string answer = Get("Criteria.aspx?ReportID=3&ProcessName=P1");

            Assert.Contains("<div id=\"ProcessStatistics\">", answer);
            Assert.Contains("<span id=\"lblProcessStatisticsHeader\">P1</span>", answer);
            Assert.Contains("onclick=\"generateProcessStatistics();\"", answer);
            // The panels of other searches are still written out, only hidden with display:none.
            Assert.Contains("<div id=\"ActivityStatistics\" style=\"display:none;\">", answer);
            Assert.Contains("<div id=\"UserPerformance\" style=\"display:none;\">", answer);

            // A report the definitions lack shows no panel.
            answer = Get("Criteria.aspx?ReportID=99");
            Assert.Contains("<div id=\"ProcessStatistics\" style=\"display:none;\">", answer);
        }

        [Fact]
        public void TheReportViewerNamesItsReportAsksTheHostServerAndRefreshesTheWholePage()
        {
            // Report 4 is named Open Processes, and its viewer is rendered together with a
            // reportError block.
            string answer = Get("ReportFilter.aspx?ReportID=4");

            Assert.Contains("<div id=\"breadCrumb\">Open Processes</div>", answer);
            Assert.Contains("<div id=\"MyReportViewer\">", answer);
            Assert.Contains("class=\"reportError\"", answer);
            // An unknown report id fails the whole page, not just the viewer.
            Assert.Contains("An error occured loading the page", Get("ReportFilter.aspx?ReportID=99"));

            var request = (HttpWebRequest)WebRequest.Create(url + "ReportFilter.aspx?ReportID=4");
            request.Proxy = null;
            // Redirects are not followed, so the 302 status and its Location header can be read.
            request.AllowAutoRedirect = false;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // The body names the viewer as the event target with the Refresh argument, in the same
            // fields an ASP.NET postback sends.
            byte[] form = Encoding.ASCII.GetBytes("__EVENTTARGET=MyReportViewer&__EVENTARGUMENT=Refresh");
            using (Stream body = request.GetRequestStream())
            {
                body.Write(form, 0, form.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                // The Location is the page itself with its ReportID, given as a path from the site
                // root.
                Assert.Equal("/OOBReports/ReportFilter.aspx?&ReportID=4", response.Headers["Location"]);
            }
        }

        private string Get(string page)
        {
            return new WebClient { Proxy = null }.DownloadString(url + page);
        }
    }
}
