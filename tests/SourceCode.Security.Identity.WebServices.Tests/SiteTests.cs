/*
 * Drives the identity site through the shared Site fixture, whose Get returns the status and body
 * of a browser GET. Requests that pass the site's own checks reach the host server call, fail
 * there, and show 'refused' on their error page. Requests with no state stop earlier with their
 * own message.
 */
using System.Net;
using Xunit;

namespace SourceCode.Security.Identity.WebServices.Tests
{
    /// <summary>
    /// The site's controllers as a browser reaches them; no host server listens, so the jobs that need it
    /// end on the error page at that call.
    /// </summary>
    public class SiteTests : IClassFixture<Site>
    {
        /// <summary>
        /// Fixed ids placed in the URLs; RealmId is also sent as the state value.
        /// </summary>
        private const string RealmId = "6f9619ff-8b86-d011-b42d-00cf4fc964ff";
        private const string ClientId = "0b5b6c1e-3f1a-4a8e-9d0c-1a2b3c4d5e6f";
        private readonly Site _site;

        public SiteTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void Authorize_without_state_ends_on_the_error_page()
        {
            var (status, body) = _site.Get("Authorize/OAuth/2");

            // The error page comes back with 200 OK, so failure shows only in the body.
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("OAuth authorization failed", body);
            Assert.Contains("The request has no state parameter.", body);
        }

        [Fact]
        public void Authorize_and_consent_run_up_to_the_host_server()
        {
            var (_, authorize) = _site.Get("Authorize/OAuth/2?state=" + RealmId);
            var (_, consent) = _site.Get($"aadconsent/{RealmId}/{ClientId}");

            Assert.Contains("OAuth authorization failed", authorize);
            Assert.Contains("refused", authorize);
            // The consent route reports its failure as a bad request, while authorize uses the
            // OAuth failure page.
            Assert.Contains("Bad request", consent);
            Assert.Contains("refused", consent);
        }

        [Fact]
        public void Token_exchange_refuses_anonymous_users()
        {
            // Unlike the other routes, the token callback answers an anonymous caller with 401,
            // even with code and state present.
            Assert.Equal(HttpStatusCode.Unauthorized, _site.Get("Token/OAuth/2?code=abc&state=" + RealmId).Status);
        }

        [Fact]
        public void Consent_callback_without_state_ends_on_the_error_page()
        {
            var (_, body) = _site.Get("aadconsent/Authorize?code=abc");

            Assert.Contains("The request has no state parameter.", body);
        }
    }
}
