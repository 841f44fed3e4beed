/*
 * Tests three content helpers: JavaScript minifying through a Node.js process, expression previews
 * and HTML sanitizing. NodeScript serves as both the process and the file helper. It records what
 * the minifier writes to standard input and always answers with one fixed success reply. This lets
 * the test read back the JSON request the minifier sent.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SourceCode.Forms.Utilities.Tests
{
    public class ContentTests
    {
        /// <summary>
        /// Reports that every file exists and reads nothing, so NodeJsProcess can start without a
        /// script on disk. Each write to standard input is kept in Requests.
        /// </summary>
        private sealed class NodeScript : IDiagnosticsProcess, IFileHelper
        {
            public readonly List<string> Requests = new List<string>();

            public void Start(string fileName, string arguments, string workingDirectory) { }

            public void WriteToStandardInput(string input) { Requests.Add(input); }

            /// <summary>
            /// A JSON reply with success true, whose response field the minifier returns as its
            /// result.
            /// </summary>
            public string ReadFromStandardOutput() { return "{\"success\":true,\"response\":\"a{b:c}\"}"; }

            public string ReadAllText(string path) { return null; }

            public void WriteAllText(string path, string contents) { }

            public bool Exists(string path) { return true; }
        }

        [Fact]
        public void MinifyJavaScript_SendsTheNodeScriptItsCommandCodeAndLoader()
        {
            var script = new NodeScript();
            var minifier = new Minifier(new NodeJsProcess(script, script, "node"));

            // The input contains a non-breaking space (U+00A0). The request checked below shows it
            // was sent as an ordinary space.
            Assert.Equal("a{b:c}", minifier.MinifyJavaScript("var a\u00A0= 1;", "ts"));

            // Assert.Single shows the minifier wrote exactly one request to the process.
            JObject request = JObject.Parse(Assert.Single(script.Requests));
            Assert.Equal("minifyjs", (string)request["command"]);
            Assert.Equal("var a = 1;", (string)request["code"]);
            Assert.Equal("ts", (string)request["loader"]);
        }

        [Fact]
        public void GeneratePreview_UnresolvedProperty_ShowsItsSourceDisplayName()
        {
            var expression = new SourceCode.Forms.Authoring.Filters.PropertyExpression { SourceType = SourceCode.Forms.Authoring.Filters.PropertyExpressionSourceType.ViewField, SourceName = "FirstName", SourceDisplayName = "First name" };
            // Marking the expression Missing makes the preview fall back to its SourceDisplayName
            // instead of the SourceName.
            expression.Validation.AddState(SourceCode.Framework.ValidationStatus.Missing);

            Assert.Equal("First name", new ExpressionHelper((string)null).GeneratePreview(expression));
        }

        [Fact]
        public void Sanitize_DropsScriptAndKeepsMarkup()
        {
            // The script element is removed along with its content, and the onclick attribute is
            // stripped, while the b element and its text stay.
            Assert.Equal("<b>bold</b>", HtmlSanitizerHelper.Instance.Sanitize("<script>alert(1)</script><b onclick=\"x()\">bold</b>"));
        }
    }
}
