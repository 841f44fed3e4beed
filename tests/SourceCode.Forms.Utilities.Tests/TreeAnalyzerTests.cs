/*
 * Builds a view holding a tree control whose definition is a JSON list with one source and two
 * display-template entries, then runs the analyzer on it and checks that it reports at least one
 * reference. The analyzer comes from a fake host server, whose answers come from another test
 * class's helper given the tree control type and the TreeAnalyzer type.
 */
using System;
using SourceCode.Clients.Tests;
using SourceCode.Forms.Controls.Web.ControlPack.Analysis;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Utilities.Design;
using Xunit;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Utilities.Tests
{
    public class TreeAnalyzerTests
    {
        /// <summary>
        /// The same control type name is given to the added control and to the fake server's answer
        /// helper, which links the TreeAnalyzer type with this control.
        /// </summary>
        private const string TreeType = "Tree";

        [Fact]
        public void Analyze_TreeWithDisplayTemplates_CollectsTheReferencesOfTheView()
        {
            // One source whose display shows fixed text and a template with no data.
            string definition = "[{\"id\":\"" + Guid.NewGuid() + "\",\"uid\":\"" + Guid.NewGuid() + "\",\"name\":\"Employee\",\"display\":\"Employee\"," +
                "\"parentSmartObject\":\"(NONE)\",\"displayTemplate\":[{\"type\":\"fixed\",\"text\":\"Name\",\"data\":\"Name\"},{\"type\":\"fixed\",\"text\":\"Empty\",\"data\":null}]}]";
            var view = new View("Employees", "Employees");
            view.Controls.Add(view.Name, "View").SetGuid(view.Guid);
            view.Controls.Add("Tree1", TreeType).Properties.Add("Definition", definition);

            using (Analyzer analyzer = ConnectionClass.GetAnalyzer(new FakeHostServer((m, a) => ReportingAnalyzerTests.Answer(m, TreeType, typeof(TreeAnalyzer))), null))
            {
                Assert.NotEmpty(analyzer.Analyze(view, resolveReferences: false, bypassMarks: true));
            }
        }
    }
}
