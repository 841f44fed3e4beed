/*
 * Tests the reference analyzer on forms and views against a FakeHostServer. Answer scripts what
 * the server knows: the one view's definition and an empty control-type list. Every other call
 * returns null, so the server knows no SmartObjects. The tests build a definition, analyze it and
 * use Find to pick out one reference type from the tree. They then check that reference's guid,
 * name and status, or rebind an item and check its value references.
 */
using System;
using System.Linq;
using SourceCode.Clients.Tests;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Utilities.Design;
using Xunit;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Utilities.Tests
{
    public class FormAnalysisTests
    {
        /// <summary>
        /// A single static guid is shared by the view's source and the assertions, so the
        /// SmartObject reference can be matched to it.
        /// </summary>
        private static readonly Guid EmployeeGuid = Guid.NewGuid();

        // A view that reads the Employee SmartObject, on a form as its one area item.
        private static View EmployeeView()
        {
            var view = new View("Employee_Capture", "Employee capture");
            // The view's own control, as the designer saves one with every view.
            view.Controls.Add(view.Name, "View").SetGuid(view.Guid);
            // The SmartObject guid is passed twice as a string, and the analyzer reports this guid
            // as the Object reference.
            view.Source = new Source("Employee", "Employee", "Employee", ViewSourceType.SmartObject, EmployeeGuid.ToString(), 0, ViewSourceContextType.Primary, EmployeeGuid.ToString());
            return view;
        }

        private static Form OrderForm(View view)
        {
            var form = new Form("Order", "An order form");
            var area = form.Panels.Add("Main").Areas.Add(2);
            var viewControl = form.Controls.Add("EmployeeView", "View");
            var item = new AreaItem(view);
            // Giving the area item the guid of the form's View control makes the control and the
            // item that holds the view one identity.
            item.SetGuid(viewControl.Guid);
            area.Items.Add(item);
            return form;
        }

        // The forms server knows the view and no control types; the SmartObject server knows no SmartObject.
        private static object Answer(View view, string method, object[] args)
        {
            switch (method)
            {
                case "GetViewDefinition":
                    // The view's XML is returned only when the second argument is this view's
                    // guid. Any other view guid comes back null, which would leave that view
                    // unresolved.
                    return (Guid)args[1] == view.Guid ? view.ToXml() : null;
                case "GetControlTypesAx":
                    // Four zero counts and a false flag answer the request with no control types,
                    // so every control type comes back Missing.
                    return FakeHostServer.Answer(ax => { ax.AddInt32(0); ax.AddInt32(0); ax.AddInt32(0); ax.AddInt32(0); ax.AddBool(false); });
                default:
                    return null;
            }
        }

        /// <summary>
        /// Searches depth-first and returns the first reference of the given type, checking each
        /// reference before its children. It returns null when none matches.
        /// </summary>
        private static Reference Find(ReferenceCollection references, ReferenceTypeBase type)
        {
            foreach (var reference in references)
            {
                if (reference.ReferenceType == type)
                    return reference;
                var child = Find(reference.Children, type);
                if (child != null)
                    return child;
            }
            return null;
        }

        [Fact]
        public void Analyze_Form_FindsTheViewOnItAndResolvesItFromTheServer()
        {
            View view = EmployeeView();
            Form form = OrderForm(view);
            using (Analyzer analyzer = ConnectionClass.GetAnalyzer(new FakeHostServer((m, a) => Answer(view, m, a)), null))
            {
                // The view is known only from the server, so a Resolved status shows the analyzer
                // fetched it by guid.
                ReferenceCollection references = analyzer.Analyze(form, bypassMarks: true);

                Reference viewReference = Find(references, ReferenceType.View);
                Assert.Equal(view.Guid, viewReference.Guid);
                Assert.Equal("Employee_Capture", viewReference.Name);
                Assert.Equal(ReferenceStatus.Resolved, viewReference.ReferenceStatus);
                // The form's View control has a type the server does not list, so that control
                // type reference is Missing.
                Assert.Equal(ReferenceStatus.Missing, Find(references, ReferenceType.ControlType).ReferenceStatus);
            }
        }

        [Fact]
        public void Analyze_View_FindsItsSmartObjectAndMarksTheSourceWhenTheServerHasNone()
        {
            View view = EmployeeView();
            using (Analyzer analyzer = ConnectionClass.GetAnalyzer(new FakeHostServer((m, a) => Answer(view, m, a)), null))
            {
                ReferenceCollection references = analyzer.Analyze(view);

                Reference objectReference = Find(references, ReferenceType.Object);
                Assert.Equal(EmployeeGuid, objectReference.Guid);
                Assert.Equal(ReferenceStatus.Missing, objectReference.ReferenceStatus);
                // Only the Error flag is masked out of the source's validation status, because
                // other flags may also be set on it.
                Assert.Equal(SourceCode.Framework.ValidationStatus.Error, view.Source.Validation.Status & SourceCode.Framework.ValidationStatus.Error);
                Assert.True(analyzer.ContainsErrors(view));
            }
        }

        // The references of a form with one rule whose one action has the given property.
        private static ReferenceCollection AnalyzeRuleAction(string property, string value, string nameValue)
        {
            var form = new Form("Order", "An order form");
            // One Validate action under one handler, raised by the form's own Init rule. The
            // property under test is the only data the analyzer can draw references from.
            var action = new Action(Guid.NewGuid()) { ActionType = ActionType.Validate };
            action.Properties.Set(property, value, nameValue, null);
            var handler = new Handler();
            handler.Actions.Add(action);
            var rule = new Event { EventType = EventType.Rule, Name = "Init", SourceGuid = form.Guid, SourceType = EventSourceType.Form };
            rule.Handlers.Add(handler);
            form.Events.Add(rule);
            // Analyze returns its collection before the using block disposes the analyzer, and the
            // tests only read that collection.
            using (Analyzer analyzer = ConnectionClass.GetAnalyzer(new FakeHostServer((m, a) => Answer(EmployeeView(), m, a)), null))
                return analyzer.Analyze(form, bypassMarks: true);
        }

        [Fact]
        public void Analyze_ValidationGroupReboundToAnotherGroup_KeepsTheGroupGuid()
        {
            ReferenceItem group = Find(AnalyzeRuleAction("GroupID", Guid.NewGuid().ToString(), "Group1"), ReferenceType.ValidationGroup).Items[0];
            Guid other = Guid.NewGuid();

            // Rebinding replaces both the guid and the name reference of the item with the new
            // group's values.
            group.Rebind(new Reference { ReferenceType = ReferenceType.ValidationGroup, Guid = other, Name = "Group2" });

            Assert.Equal(other, group.GuidReference.Value);
            Assert.Equal("Group2", group.NameReference.Value);
        }

        [Fact]
        public void Analyze_SorterNamedByItsSourceId_TakesThatName()
        {
            // A sorter holds its property in SourceID with no separate name value, so the analyzer
            // must use SourceID as the item's name.
            ReferenceCollection references = AnalyzeRuleAction("Order", "<Sorters><Sorter SourceType=\"ObjectProperty\" SourceID=\"LastName\" /></Sorters>", null);

            Assert.Equal("LastName", Find(references, ReferenceType.ObjectMethodReturn).Items[0].NameReference.Value);
        }
    }
}
