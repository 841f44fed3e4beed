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
            using (var site = new Site())
            {
                // No host server listens on the site's HostPort: the user lookup fails first.
                string response = site.Request("wsFed", "wa=wsignin1.0&wtrealm=urn:app&wreply=http://127.0.0.1/app/");
                Assert.StartsWith("302 ", response);
                Assert.Contains("Location: /Error?h=Authentication%20error&s=Connection%20refused\n", response);

                // The claims web handlers serve the sign-in page that lists the realm's issuers, at
                // the login page the site sets for them.
                response = site.Request("_trust/MultiAuth.aspx", "ReturnUrl=%2f");
                Assert.StartsWith("200 ", response);
                Assert.Contains("<title>Sign in</title>", response);
                Assert.Contains("action=getIssuers", response);
            }
        }

        [Fact]
        public void TheSignInPageIsBuiltOnItsMasterPagesAndRunsUpToTheFederationModule()
        {
            using (var site = new Site())
            {
                // The page and its two master pages compile and initialise; its load reads the
                // realm from the federation module, which Mono does not have.
                string response = site.Request("_trust/login.aspx", "ReturnUrl=%2f");
                Assert.StartsWith("500 ", response);
                Assert.Contains("System.IdentityModel.Services", response);
            }
        }

        [Fact]
        public void AnErrorTravelsProtectedAndSplitsAtTheFirstSeparator()
        {
            ErrorProtection errors = ErrorProtection.Start();
            Assert.Equal(new[] { "Sign-in failed ", " twice$$detail" }, errors.ReadError(errors.ProtectError("Sign-in failed $$ twice", "detail")));

            // A token that was not protected by the site is not shown.
            Assert.Equal(new[] { "Unable to display STS error", null }, errors.ReadError(HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes("Message$$Detail"))));
        }
    }
}
