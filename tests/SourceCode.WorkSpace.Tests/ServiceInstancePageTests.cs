using System.IO;
using System.Net;
using Xunit;

namespace SourceCode.WorkSpace.Tests
{
    /// <summary>
    /// The SmartObjects plug-in's service instance pages (ServerMgmnt.ascx.cs) as the site serves them.
    /// </summary>
    public class ServiceInstancePageTests : IClassFixture<SiteFixture>
    {
        private readonly string url;

        public ServiceInstancePageTests(SiteFixture site)
        {
            url = site.Url + "Management/Plugins/SmartObjects/Pages/";
        }

        [Fact]
        public void TheServiceInstancePagesReadTheirNodeAndTheConfigPageAsksForTheOAuthResources()
        {
            string node = "?Name=i&xdata=HostServerName!host1*HostServerPort!5555*ServiceTypeGuid!t1*";

            Assert.Contains("id=\"ServiceTypeGuid\" value=\"t1\"", Answer(url + "ServiceInstanceCredentials.aspx" + node));

            // The configuration page first lists the OAuth resources, through the OAuth management
            // client, from the host server the site's settings name, which does not run here.
            string answer = Answer(url + "ServiceInstanceConfig.aspx" + node);
            Assert.Contains("Connection refused", answer);
            Assert.Contains("ServiceInstanceConfig.PopulateOauthResourceList", answer);
        }

        private static string Answer(string address)
        {
            try
            {
                return new WebClient { Proxy = null }.DownloadString(address);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
