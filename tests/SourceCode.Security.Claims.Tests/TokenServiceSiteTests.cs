using System;
using System.Text;
using System.Web;
using Xunit;

namespace SourceCode.Security.Claims.Tests
{
    public class TokenServiceSiteTests
    {
        [Fact]
        public void ASignInRequestReachesTheTokenServiceWhichSendsItToTheErrorPageWhenTheHostServerIsDown()
        {
            Site site = Site.Start();

            // No host server listens on the site's HostPort: the user lookup fails first.
            string response = site.Request("wsFed", "wa=wsignin1.0&wtrealm=urn:app&wreply=http://127.0.0.1/app/");
            Assert.StartsWith("302 ", response);
            Assert.Contains("Location: /Error?h=Authentication%20error&s=Connection%20refused\n", response);

            // The claims web handlers serve the sign-in page that lists the realm's issuers.
            response = site.Request("_trust/login.aspx", "ReturnUrl=%2f");
            Assert.StartsWith("200 ", response);
            Assert.Contains("<title>Sign in</title>", response);
            Assert.Contains("action=getIssuers", response);
        }

        [Fact]
        public void AnErrorTravelsProtectedAndSplitsAtTheFirstSeparator()
        {
            Site site = Site.Start();
            Assert.Equal(new[] { "Sign-in failed ", " twice$$detail" }, site.ReadError(site.ProtectError("Sign-in failed $$ twice", "detail")));

            // A token that was not protected by the site is not shown.
            Assert.Equal(new[] { "Unable to display STS error", null }, site.ReadError(HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes("Message$$Detail"))));
        }
    }
}
