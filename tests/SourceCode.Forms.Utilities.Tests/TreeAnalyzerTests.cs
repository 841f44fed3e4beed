using System;
using System.Collections.Generic;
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
        private const string TreeType = "Tree";

        // The forms server's control types: one tree whose registration names the tree analyzer.
        private static object Answer(string method)
        {
            if (method != "GetControlTypesAx")
                return null;
            return FakeHostServer.Answer(ax =>
            {
                ax.AddVersion(2);
                ax.AddInt32(1);
                ax.AddGuid(Guid.NewGuid());
                ax.AddInt32(0);
                ax.AddInt32(0);
                ax.AddString(TreeType);
                for (int i = 0; i < 16; i++)
                    ax.AddString(string.Empty);
                ax.AddString(typeof(TreeAnalyzer).AssemblyQualifiedName);
                for (int i = 0; i < 4; i++)
                    ax.AddBool(false);
                ax.AddInt32(0); ax.AddInt32(0); ax.AddInt32(0); ax.AddBool(false);
            });
        }

        [Fact]
        public void Analyze_TreeWithDisplayTemplates_CollectsTheReferencesOfTheView()
        {
            // One source whose display shows fixed text and a template with no data.
            string definition = "[{\"id\":\"" + Guid.NewGuid() + "\",\"uid\":\"" + Guid.NewGuid() + "\",\"name\":\"Employee\",\"display\":\"Employee\"," +
                "\"parentSmartObject\":\"(NONE)\",\"displayTemplate\":[{\"type\":\"fixed\",\"text\":\"Name\",\"data\":\"Name\"},{\"type\":\"fixed\",\"text\":\"Empty\",\"data\":null}]}]";
            var view = new View("Employees", "Employees");
            view.Controls.Add(view.Name, "View").SetGuid(view.Guid);
            view.Controls.Add("Tree1", TreeType).Properties.Add("Definition", definition);

            using (Analyzer analyzer = ConnectionClass.GetAnalyzer(new FakeHostServer((m, a) => Answer(m)), null))
            {
                Assert.NotEmpty(analyzer.Analyze(view, resolveReferences: false, bypassMarks: true));
            }
        }
    }
}
