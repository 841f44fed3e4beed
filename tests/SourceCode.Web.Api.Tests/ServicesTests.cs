/*
 * Covers the REST services layer. Two tests serve the site folder from a separate server process
 * through Site and read real HTTP answers; the others call Helpers, Failure,
 * MultipleOperationResult and the Basic authentication module directly. ParseAuthHeader is
 * private, so it is invoked by reflection, and its out values are read back from the argument
 * array.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using SourceCode.Services;
using SourceCode.Services.Authentication;
using SourceCode.Services.DataContracts;
using Xunit;

namespace SourceCode.Web.Api.Tests
{
    public class ServicesTests
    {
        [Fact]
        public void TheRestServiceAnswersACallWithoutASignInWithAFailure()
        {
            // The folder path is resolved by Site against the repository root, and Dispose kills
            // the server when the using block ends.
            using (var site = new Site("214_SourceCodeServices/site"))
            {
                // Runtime.svc's core endpoint runs WhoAmI through the jsonOrXml formatter; with no
                // Basic credentials there is no user, and the failure comes back as the XML body.
                var answer = site.Get("Runtime.svc/Core/WhoAmI");
                Assert.StartsWith("<?xml", answer.Body);
                Assert.Contains("<Failure ", answer.Body);
            }
        }

        [Fact]
        public void TheRestServiceStillAnswersAfterPathsHoldingAColon()
        {
            using (var site = new Site("214_SourceCodeServices/site"))
            {
                // Mono takes no path holding ':' for a virtual path: each such call fails in the site's
                // start and the stand-in answers System.Web's error, four at a time on several of its
                // threads. The service's calls between them, on any of those threads, are still answered.
                ServicePointManager.DefaultConnectionLimit = 4;
                // Each of five rounds sends eight refused calls and then one WhoAmI, which must
                // still come back with a Failure body.
                for (int round = 0; round < 5; round++)
                {
                    Parallel.For(0, 8, new ParallelOptions { MaxDegreeOfParallelism = 4 }, i =>
                    {
                        // Both paths have a colon inside the parentheses: even i uses a label, odd
                        // i uses a serial number and a state.
                        var refused = site.Get(i % 2 == 0 ? "Runtime.svc/Identity/Users(Label:alice)" : "Runtime.svc/Worklist/Items(77_3:open)");
                        Assert.Equal(HttpStatusCode.InternalServerError, refused.Status);
                        Assert.Contains("is not a valid virtual path", refused.Body);
                    });
                    Assert.Contains("<Failure ", site.Get("Runtime.svc/Core/WhoAmI").Body);
                }
            }
        }

        [Fact]
        public void EscapedNamesTurnBackIntoLabelsDomainsAndPaths()
        {
            // Traced: "_C_" becomes ':', "_B_" becomes '\', "_S_" becomes '/' and "_U_" becomes
            // '_'.
            Assert.Equal("K2:DOM\\bob", Helpers.UnescapeAlways("K2_C_DOM_B_bob"));
            Assert.Equal("Folder/Process_1", Helpers.UnescapeAlways("Folder_S_Process_U_1"));
            // Sequences not written as underscore, code, underscore are left exactly as they are.
            Assert.Equal("a_Qb_Sx", Helpers.UnescapeAlways("a_Qb_Sx"));
        }

        [Fact]
        public void AServerErrorNumberIsSplitFromItsMessage()
        {
            // The leading integer before the first space becomes Code, the rest becomes Message,
            // and a ClientException gets the description "client-failure".
            var failure = new Failure(new ClientException("26030 Worklist item not found"));
            Assert.Equal(26030, failure.Code);
            Assert.Equal("Worklist item not found", failure.Message);
            Assert.Equal("client-failure", failure.Description);

            var plain = new Failure(new ClientException("Not a number first"));
            // With no leading number, Code is -1 and the whole text stays as Message.
            Assert.Equal(-1, plain.Code);
            Assert.Equal("Not a number first", plain.Message);
        }

        [Fact]
        public void ABatchResultKeepsItsFailuresWhenWrittenAsJson()
        {
            var result = new MultipleOperationResult();
            result.AddFailure(7, new Failure("Item locked", "client-failure", 26030));
            result.AddSuccess(8);

            using (var stream = new MemoryStream())
            {
                // The assertions show that the failure's message and item ID 7 both reach the
                // JSON.
                new DataContractJsonSerializer(typeof(MultipleOperationResult)).WriteObject(stream, result);
                string json = Encoding.UTF8.GetString(stream.ToArray());
                Assert.Contains("\"Message\":\"Item locked\"", json);
                Assert.Contains("\"ID\":7", json);
            }
        }

        [Fact]
        public void BasicCredentialsKeepTheirNonAsciiCharacters()
        {
            // Browsers send Basic credentials as UTF-8.
            var header = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("DOM\\josé:pässwörd"));
            var parse = typeof(BasicAuthenticationModule).GetMethod("ParseAuthHeader", BindingFlags.NonPublic | BindingFlags.Instance);
            // Slots 1 and 2 receive the out parameters, user name and password, after Invoke
            // returns.
            var args = new object[] { header, null, null };

            Assert.True((bool)parse.Invoke(new BasicAuthenticationModule(), args));
            // The non-ASCII characters come out intact, which they would not if the header were
            // decoded with a single-byte encoding.
            Assert.Equal("DOM\\josé", args[1]);
            Assert.Equal("pässwörd", args[2]);
        }
    }
}
