/*
 * Tests that ReportingAnalyzer finds workflow process and activity references in the properties of
 * reporting controls. The FakeHostServer registers one control type whose entry names
 * ReportingAnalyzer. This makes the analyzer hand controls of that type to it. Collect gathers
 * every reference of a type from the tree, and the tests compare the names found. Analysis runs
 * without resolving references, so only the property text is examined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Clients.Tests;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Utilities.Design;
using Xunit;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Utilities.Tests
{
    public class ReportingAnalyzerTests
    {
        private const string GridType = "WorkflowInstancesGrid";

        // The forms server's control types: one control type whose registration names the given analyzer.
        internal static object Answer(string method, string controlType, Type analyzer)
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
                ax.AddString(controlType);
                for (int i = 0; i < 16; i++)
                    ax.AddString(string.Empty);
                // The analyzer is written as an assembly-qualified name so that it can be loaded
                // by type name.
                ax.AddString(analyzer.AssemblyQualifiedName);
                for (int i = 0; i < 4; i++)
                    ax.AddBool(false);
                ax.AddInt32(0); ax.AddInt32(0); ax.AddInt32(0); ax.AddBool(false);
            });
        }

        /// <summary>
        /// Unlike a first-match search, this walks the whole tree depth-first and adds every
        /// reference of the type to found, including duplicates.
        /// </summary>
        private static void Collect(ReferenceCollection references, ReferenceTypeBase type, List<Reference> found)
        {
            foreach (var reference in references)
            {
                if (reference.ReferenceType == type)
                    found.Add(reference);
                Collect(reference.Children, type, found);
            }
        }

        private static List<string> ProcessesNamedBy(string fullProcName)
        {
            var view = new View("Instances", "Instances");
            view.Controls.Add(view.Name, "View").SetGuid(view.Guid);
            // FullProcName is the one property the analyzer reads process names from in this
            // helper.
            view.Controls.Add("Grid", GridType).Properties.Add("FullProcName", fullProcName);
            using (Analyzer analyzer = ConnectionClass.GetAnalyzer(new FakeHostServer((m, a) => Answer(m, GridType, typeof(ReportingAnalyzer))), null))
            {
                var found = new List<Reference>();
                Collect(analyzer.Analyze(view, resolveReferences: false, bypassMarks: true), ReferenceType.WorkflowProcess, found);
                // The same process can be referenced more than once, so names are made distinct
                // and sorted before they are compared.
                return found.Select(r => r.Name).Distinct().OrderBy(n => n).ToList();
            }
        }

        [Fact]
        public void Analyze_ReportingGrid_ReferencesEachProcessItsPropertyLists()
        {
            // The property separates the two names with ";;". Sorting puts Expense Claim before
            // Leave.
            Assert.Equal(new[] { @"Finance\Expense Claim", @"Finance\Leave" }, ProcessesNamedBy(@"Finance\Leave;;Finance\Expense Claim"));
        }

        [Fact]
        public void Analyze_ReportingControl_ReferencesABareActivityNameUnderItsProcess()
        {
            var view = new View("Instances", "Instances");
            view.Controls.Add(view.Name, "View").SetGuid(view.Guid);
            var chart = view.Controls.Add("Chart", GridType);
            chart.Properties.Add("FullProcName", @"Finance\Leave");
            // The activity is named without its process, and the analyzer adds the process path in
            // front, giving Finance\Leave\Approve.
            chart.Properties.Add("ActivityName", "Approve");
            using (Analyzer analyzer = ConnectionClass.GetAnalyzer(new FakeHostServer((m, a) => Answer(m, GridType, typeof(ReportingAnalyzer))), null))
            {
                var found = new List<Reference>();
                Collect(analyzer.Analyze(view, resolveReferences: false, bypassMarks: true), ReferenceType.WorkflowProcessActivity, found);
                Assert.Contains(@"Finance\Leave\Approve", found.Select(r => r.Name));
            }
        }

        [Fact]
        public void Analyze_ReportingGrid_OnAllProcessesReferencesNone()
        {
            // "(All)" stands for every process rather than naming one, so no process reference is
            // made.
            Assert.Empty(ProcessesNamedBy("(All)"));
        }
    }
}
