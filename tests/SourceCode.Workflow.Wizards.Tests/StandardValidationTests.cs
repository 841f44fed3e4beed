/*
 * Tests the wizard validation helpers: URL form, SharePoint site names, letter and letter-or-digit
 * checks, and a reachability check that pings the site.
 */
using System.Net;
using System.Net.Sockets;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;
using Xunit;

namespace SourceCode.Workflow.Wizards.Tests
{
    public class StandardValidationTests
    {
        [Theory]
        [InlineData("ftp://server/sites/finance")]
        [InlineData("server/sites/finance")]
        [InlineData("")]
        public void IsWebServer_RejectsWhatIsNoHttpUrl_WithTheSharedText(string input)
        {
            string error;
            Assert.False(StandardValidation.IsWebServer(input, out error));
            // Every input that is not http or https, the empty string included, gets the same
            // message.
            Assert.Equal("Specify a valid URL that starts with http:// or https://.", error);
        }

        [Theory]
        [InlineData("server.example.local", false)]
        [InlineData("_layouts", true)]
        [InlineData("sites..a", true)]
        [InlineData("fin#ance", true)]
        public void EvaluateSharePointSiteExpression_FlagsNamesSharePointRefuses(string site, bool rejected)
        {
            // True means the name is refused. A plain host name passes, while a leading
            // underscore, a double dot and '#' are each flagged.
            Assert.Equal(rejected, SharePointValidation.EvaluateSharePointSiteExpression(site));
        }

        [Theory]
        [InlineData("Finance", true, true)]
        [InlineData("Finance2", false, true)]
        [InlineData("Fin-ance", false, false)]
        public void IsAlphaAndIsAlphaNumeric_AcceptOnlyTheirCharacters(string input, bool alpha, bool alphaNumeric)
        {
            Assert.Equal(alpha, StandardValidation.IsAlpha(input));
            Assert.Equal(alphaNumeric, StandardValidation.IsAlphaNumeric(input));
        }

        [Fact]
        public void CheckForUrl_WithPing_RefusesASiteThatDoesNotAnswer()
        {
            // Binding port 0 lets the system pick a free port. Stopping the listener leaves that
            // port with nothing answering, so CheckForUrl with ping on must return false.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/sites/finance/";
            probe.Stop();
            Assert.False(K2Regex.CheckForUrl(url, true, new CredentialCache()));
        }
    }
}
