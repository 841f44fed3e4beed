/*
 * Tests the form and view definition model. Definitions are built through calls, written with
 * ToXml and read back through the XML constructor, and a second ToXml must give the same text.
 * Other tests cover validation results keyed by help keyword, and cloning, which gives controls
 * new guids and points layout items and expressions at the copies. The rest check how namespaced
 * or unknown attributes survive a read, and how sections come back.
 */
using System;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Framework;
using Xunit;
using Equals = SourceCode.Forms.Authoring.Filters.Equals;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Authoring.Tests
{
    public class DefinitionTests
    {
        [Fact]
        public void View_BuiltFromCalls_WritesTheDefinitionXmlAndReadsItBack()
        {
            var view = new View("Customer", "A customer view");
            var box = view.Controls.Add("NameBox", "TextBox");
            box.Properties.Add("Text", "hello");
            var style = new Style();
            style.Padding.Default = new Unit("4px");
            style.Border.Default = new Border { Style = BorderStyle.Solid, Color = "#000", Width = new Unit("1px") };
            box.Styles.Add(style);
            // The expression refers to the text box through its guid as a string.
            view.Expressions.Add("IsAda", new Equals(
                new PropertyExpression(PropertyExpressionSourceType.Control, box.Guid.ToString(), ExpressionType.Text),
                new ValueExpression("Ada")));
            var rule = view.Events.Add(EventType.User, "OnChange", box.Guid, EventSourceType.Control);
            rule.Handlers.Add().Actions.Add(ActionType.Execute);

            string xml = view.ToXml();
            var back = new View(xml);

            // The same text after a write, read and write shows nothing was lost or reordered.
            Assert.Equal(xml, back.ToXml());
            // The border default is written as nested elements in the order Style, Color, Width.
            Assert.Contains("<Border><Default><Style>Solid</Style><Color>#000</Color><Width>1px</Width></Default></Border>", xml);
            var backBox = back.Controls["NameBox"];
            Assert.Equal(box.Guid, backBox.Guid);
            Assert.Equal("4px", backBox.Styles[0].Padding.Default.ToString());
            Assert.Equal(ActionType.Execute, back.Events[0].Handlers[0].Actions[0].ActionType);
        }

        [Fact]
        public void Form_WithPanelsAndViewItems_WritesTheDefinitionXmlAndReadsItBack()
        {
            var view = new View("Customer", "A customer view");
            var form = new Form("Order", "An order form");
            // Areas.Add(2) sets the area's Size to 2, which is checked after reading back.
            var area = form.Panels.Add("Main").Areas.Add(2);
            var viewControl = form.Controls.Add("CustomerView", "View");
            var item = new AreaItem(view);
            // The area item takes the view control's guid, while its ViewGuid and ViewName come
            // from the view it was built from.
            item.SetGuid(viewControl.Guid);
            area.Items.Add(item);

            string xml = form.ToXml();
            var back = new Form(xml);

            Assert.Equal(xml, back.ToXml());
            var backItem = back.Panels["Main"].Areas[0].Items[0];
            Assert.Equal(viewControl.Guid, backItem.Guid);
            Assert.Equal(view.Guid, backItem.ViewGuid);
            Assert.Equal("Customer", backItem.ViewName);
            Assert.Equal(2, back.Panels["Main"].Areas[0].Size);
        }

        [Fact]
        public void Validate_ReportsErrorsAndWarningsOfTheDefinition()
        {
            var form = new Form("Order", "An order form");
            form.Panels.Add("Empty");
            // A panel with no areas and a validation group with neither a name nor controls. The
            // view below has neither a source nor controls.
            form.ValidationGroups.Add();
            var view = new View("Customer", "A customer view");

            // ToDictionary throws if a help keyword repeats, so each keyword must appear only once
            // in a container's results.
            var formErrors = ((IValidationContainer)form).Validate().Cast<ValidationError>().ToDictionary(e => e.HelpKeyword);
            var viewErrors = ((IValidationContainer)view).Validate().Cast<ValidationError>().ToDictionary(e => e.HelpKeyword);

            Assert.True(formErrors["ValidationPanelHasNoAreas"].IsWarning);
            Assert.False(formErrors["ValidationValidationGroupNameNullOrEmpty"].IsWarning);
            Assert.True(formErrors["ValidationValidationGroupHasNoControls"].IsWarning);
            // The message keeps its {0} placeholder unformatted.
            Assert.Equal("Panel '{0}' has no areas.", formErrors["ValidationPanelHasNoAreas"].Message);
            Assert.False(viewErrors["ValidationViewHasNoPrimarySource"].IsWarning);
            Assert.True(viewErrors["ValidationViewHasNoControls"].IsWarning);
        }

        [Fact]
        public void Clone_InAContext_GivesLayoutItemsAndReferencesTheCopiesOfTheirControls()
        {
            var form = new Form("Order", "An order form");
            var panel = form.Panels.Add("Main");
            // The panel is tied to a Panel control through ControlGuid, and the clone check
            // expects the panel's Guid to follow that control's copy.
            panel.ControlGuid = form.Controls.Add("MainPanel", "Panel").Guid;
            var item = new AreaItem();
            item.SetGuid(form.Controls.Add("Sub", "View").Guid);
            panel.Areas.Add().Items.Add(item);
            var button = form.Controls.Add("Go", "Button");
            form.Expressions.Add("Clicked", new IsNotNull());
            ((OperatorExpression)form.Expressions[0].Expression).Operands.Add(
                new PropertyExpression(PropertyExpressionSourceType.Control, button.Guid.ToString(), ExpressionType.Text));

            var clone = (Form)((ICloneable)form).Clone();

            Assert.Equal(clone.Controls["MainPanel"].Guid, clone.Panels["Main"].Guid);
            Assert.Equal(clone.Controls["Sub"].Guid, clone.Panels["Main"].Areas[0].Items[0].Guid);
            var source = (PropertyExpression)((OperatorExpression)clone.Expressions[0].Expression).Operands[0];
            Assert.Equal(clone.Controls["Go"].Guid.ToString(), source.SourceID);
            // The copied controls get new guids, unlike the originals.
            Assert.NotEqual(button.Guid, clone.Controls["Go"].Guid);
            // The original area item keeps the original Sub guid, so cloning copies items rather
            // than changing them.
            Assert.Equal(form.Controls["Sub"].Guid, item.Guid);
        }

        [Fact]
        public void ReadXml_KeepsNamespacedAttributesAndTurnsUnknownEventAttributesIntoProperties()
        {
            // Custom is an unknown Event attribute, while x:tag and x:mark are namespaced
            // attributes.
            string xml = "<View ID=\"" + Guid.NewGuid() + "\" Type=\"Capture\" xmlns:x=\"urn:ext\" x:tag=\"1\"><Name>A</Name>"
                + "<Events><Event ID=\"" + Guid.NewGuid() + "\" Type=\"User\" SourceType=\"View\" Custom=\"c1\" x:mark=\"2\"><Name>Init</Name></Event></Events></View>";

            var view = new View(xml);
            string written = view.ToXml();

            Assert.Contains("x:tag=\"1\"", written);
            Assert.Contains("x:mark=\"2\"", written);
            Assert.Equal("c1", view.Events[0].Properties["Custom"]);
            // Custom is read into Properties and is not written back as an attribute.
            Assert.DoesNotContain("Custom=", written);
        }

        [Fact]
        public void View_WithABodyAndAHeaderSection_ReadsBothSectionsBack()
        {
            var view = new View("Customer", "A customer view");
            // The cast shows a new view's canvas starts with a SectionLayout.
            var layout = (SectionLayout)view.Canvas.Layout;
            layout.Sections.Add(SectionType.Body);
            layout.Sections.Add(SectionType.Header);

            var back = new View(view.ToXml());

            var sections = ((SectionLayout)back.Canvas.Layout).Sections;
            Assert.Equal(2, sections.Count);
            // Sections come back in the order they were added.
            Assert.Equal(SectionType.Header, sections[1].SectionType);
        }
    }
}
