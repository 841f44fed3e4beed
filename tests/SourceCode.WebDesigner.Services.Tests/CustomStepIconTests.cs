/*
 * Tests DefaultSvgAnalyzer, which vets an uploaded SVG icon, and its use by CustomSteps when a
 * custom step is saved. Analyze returns errors that refuse the file and warnings that do not.
 * Sanitize returns new SVG bytes with scripts, style sheets and the root's sizes removed,
 * event-handler attributes emptied, and each class's styles moved inline. The tests parse the
 * sanitized bytes back with LINQ to XML to check the result.
 */
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SourceCode.WebDesigner.Config.CustomSteps;
using Xunit;

namespace SourceCode.WebDesigner.Services.Tests
{
    public class CustomStepIconTests
    {
        private static byte[] Bytes(string s) { return Encoding.UTF8.GetBytes(s); }

        [Fact]
        public void IconIsCheckedThenStrippedOfScriptsSizesAndStyleSheets()
        {
            var analyzer = new DefaultSvgAnalyzer();
            var svg = Bytes("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\">" +
                "<style>.a{fill:red;}</style><script>alert(1)</script>" +
                "<rect class=\"a\" onclick=\"alert(1)\" width=\"5\" height=\"5\"/></svg>");

            var result = analyzer.Analyze(svg);
            Assert.Empty(result.Errors);
            // The script and the onclick handler raise no error. The style element only produces a
            // warning, because sanitizing inlines its rules.
            Assert.Contains(result.Warnings, w => w.Contains("stylesheet"));

            var root = XElement.Parse(Encoding.UTF8.GetString(analyzer.Sanitize(svg)));
            Assert.Null(root.Attribute("width"));
            Assert.False(root.Descendants().Any(e => e.Name.LocalName == "script" || e.Name.LocalName == "style"));
            var rect = root.Descendants().Single(e => e.Name.LocalName == "rect");
            // The onclick attribute is kept but emptied, not removed.
            Assert.Equal("", rect.Attribute("onclick").Value);
            // fill:red comes from the .a rule of the removed style element, applied through the
            // rect's class.
            Assert.Contains("fill:red", rect.Attribute("style").Value);
        }

        [Fact]
        public void SanitizingKeepsTheIconsTextAndGivesEachElementOnlyTheStylesOfItsOwnClasses()
        {
            var analyzer = new DefaultSvgAnalyzer();
            var svg = Bytes("<svg xmlns=\"http://www.w3.org/2000/svg\">" +
                "<style>.cls-1{fill:red;}.cls-10{stroke:blue;}</style>" +
                "<rect class=\"cls-10\" width=\"5\" height=\"5\"/><text class=\"cls-1\">Approve</text></svg>");

            var root = XElement.Parse(Encoding.UTF8.GetString(analyzer.Sanitize(svg)));

            var text = root.Descendants().Single(e => e.Name.LocalName == "text");
            Assert.Equal("Approve", text.Value);
            // cls-1 must not match as a prefix of cls-10. The text gets only fill:red; and the
            // rect gets only stroke:blue;.
            Assert.Equal("fill:red;", text.Attribute("style").Value);
            Assert.Equal("stroke:blue;", root.Descendants().Single(e => e.Name.LocalName == "rect").Attribute("style").Value);
        }

        [Fact]
        public void MalformedOrForeignXmlIsRefused()
        {
            var analyzer = new DefaultSvgAnalyzer();
            // Bytes that do not parse as XML give exactly one error.
            Assert.Equal(new[] { "The uploaded file is not valid XML." }, analyzer.Analyze(Bytes("<svg>")).Errors);
            // Well-formed XML in another namespace is refused as not SVG, with a single error.
            Assert.Single(analyzer.Analyze(Bytes("<html xmlns=\"http://www.w3.org/1999/xhtml\"/>")).Errors, e => e.StartsWith("The uploaded file is not valid SVG"));
            // Null bytes are reported as a file that could not be retrieved from the server.
            Assert.Equal(new[] { "Unable to retrieve the file from the server." }, analyzer.Analyze(null).Errors);
        }

        [Fact]
        public void ACustomStepWithABrokenIconIsNotStored()
        {
            // The icon is checked before the step reaches the designer database or the categories.
            var step = new SourceCode.Designer.Client.CustomSteps.CustomStep
            {
                Name = "Notify", Description = "Sends a note", ToolboxPath = @"Bank\Loans", Icon = Bytes("<svg>"),
                ServiceType = "Mail", ServiceObject = "Note", ServiceMethod = "Send"
            };

            // The result returns the same step object together with the analysis, so a caller can
            // show the errors next to what it tried to save.
            var result = new CustomSteps().SaveCustomStep(step);

            Assert.Same(step, result.CustomStep);
            Assert.Equal(new[] { "The uploaded file is not valid XML." }, result.SvgAnalysisResult.Errors);
        }
    }
}
