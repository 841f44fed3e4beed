/*
 * Runs the deployment AJAX handler inside a real HttpContext built on a hand-made worker request,
 * with no web server. The request carries a form-encoded body, so the handler reads its action and
 * session fields as posted form data. Its response goes to a StringWriter that the tests inspect.
 * A POST reaches the host server call and answers with an exception report, while any other verb
 * yields an empty result.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using SourceCode.Deployment.SharePoint.Web;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class DeploymentAjaxHandlerTests
    {
        /// <summary>A request to the handler with its form fields in the body.</summary>
        private class Request : SimpleWorkerRequest
        {
            private readonly string _verb;
            private readonly byte[] _body;

            public Request(string verb, string form, TextWriter output)
                : base("/", Path.GetTempPath(), "AjaxHandler.ashx", "", output)
            {
                _verb = verb;
                _body = Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName() => _verb;

            public override string GetKnownRequestHeader(int index)
            {
                // Declaring the body form-encoded, with its exact length, is what lets HttpRequest
                // parse it into Form fields.
                if (index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (index == HeaderContentLength) return _body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }

            /// <summary>
            /// The whole body is supplied up front, so nothing is read from a connection.
            /// </summary>
            public override byte[] GetPreloadedEntityBody() => _body;

            public override bool IsEntireEntityBodyIsPreloaded() => true;
        }

        private static string Process(string verb, string form, out HttpContext context)
        {
            using (StringWriter output = new StringWriter())
            {
                context = new HttpContext(new Request(verb, form, output));
                new AjaxHandler().ProcessRequest(context);
                // Read inside the using block, before the writer is disposed.
                return output.ToString();
            }
        }

        [Fact]
        public void ReadingTheModelFieldsRunsUpToTheHostServerAndAnswersTheExceptionReport()
        {
            string body = Process("POST", "action=getmodelFields&session=s1", out HttpContext context);

            // The failure is reported through the status description and an XML body rather than a
            // thrown exception.
            Assert.Equal("ServerError", context.Response.StatusDescription);
            Assert.Equal("text/xml", context.Response.ContentType);
            Assert.Contains("<Exception ExtendedDetail=\"F\" Title=\"An Exception Occurred\"", body);
            Assert.Contains("<Message Name=\"Error Message\">", body);
        }

        [Fact]
        public void OnlyPostedFieldsAreReadSoAnotherVerbAnswersAnEmptyResult()
        {
            string body = Process("GET", "action=getmodelFields&session=s1", out HttpContext context);

            Assert.Equal("<result/>", body);
            Assert.Equal("text/xml", context.Response.ContentType);
        }
    }
}
