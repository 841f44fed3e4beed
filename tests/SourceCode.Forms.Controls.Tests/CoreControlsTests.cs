/*
 * Tests the core form controls by building each one from its properties, forcing its child
 * controls to be created, and rendering the result to an HTML string that the assertions search.
 * Render and Built are shared by most tests: Built runs first so the visible child and the
 * extender exist side by side in Controls. The extender is then either checked for the values it
 * carries or removed before Render, so only markup remains. Label and text box tests instead go
 * through ControlPackAssembliesTests.Render with a property dictionary. The constructor runs the
 * text box's type initializer before each test.
 */
using System.IO;
using System.Linq;
using System.Web.UI;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.Picker;
using SourceCode.Forms.Controls.Web.Shared;
using Xunit;
using StyleCollection = SourceCode.Forms.Client.Styling.StyleCollection;

namespace SourceCode.Forms.Controls.Tests
{
    /// <summary>
    /// The core form controls (325), set up from their properties as the forms runtime does. Their client behaviours
    /// register through a ScriptManager whose scripts are in no part, so the extenders are checked for what they carry
    /// and the markup is rendered without them.
    /// </summary>
    [Collection("BundleOrdering")]
    public class CoreControlsTests
    {
        /// <summary>
        /// Writes the control and everything under it through an HtmlTextWriter into a
        /// StringWriter; the writer is flushed before the string is read so nothing it still holds
        /// is left out of the result.
        /// </summary>
        private static string Render(Control control)
        {
            using (StringWriter text = new StringWriter())
            using (HtmlTextWriter writer = new HtmlTextWriter(text))
            {
                control.RenderControl(writer);
                writer.Flush();
                return text.ToString();
            }
        }

        // The page builds a control's children before it renders it; FindControl builds them the same way.
        private static T Built<T>(T control) where T : Control
        {
            // The result of the lookup is ignored; the call is made only so the children exist
            // when the control is returned.
            control.FindControl("_");
            return control;
        }

        [Fact]
        public void PickerRendersItsTextBoxAndButtonsAndIsReadOnlyInTheDesignerUntilItHasASmartObject()
        {
            // A design-time picker with no AssociationSO gets the read-only class; the two icon
            // checks need both the use reference and the symbol with that id in the same output.
            string html = Render(new Picker { ControlID = "P1", State = ControlState.Designtime, WaterMarkText = "Pick a user" });

            Assert.Contains("Pick a user", html);
            Assert.Contains("<use xlink:href=\"#svg-icon-picker-search\">", html);
            Assert.Contains("id=\"svg-icon-picker-search\"", html);
            Assert.Contains("picker-input double-buttons read-only", html);

            // Same ID and state, with only AssociationSO added, is enough to drop the read-only
            // class.
            string configured = Render(new Picker { ControlID = "P1", State = ControlState.Designtime, AssociationSO = "Users" });
            Assert.DoesNotContain("read-only", configured);
        }

        [Fact]
        public void CheckBoxRendersItsTextAndHandsItsIdsAndStateToItsExtender()
        {
            // After Built, Controls[0] is the part that renders the check box, and the extender is
            // a sibling in the same collection.
            CheckBox checkBox = Built(new CheckBox { ControlID = "X1", State = ControlState.Runtime, Text = "Agree", IsChecked = true, AccessibilityText = "Terms" });

            string html = Render(checkBox.Controls[0]);
            Assert.Contains("Agree", html);
            Assert.Contains("X1_CheckBox", html);
            Assert.Contains("data-accessibilitytext=\"Terms\"", html);
            // Single fails the test if the control built no extender or more than one.
            CheckBoxExtender extender = checkBox.Controls.OfType<CheckBoxExtender>().Single();
            Assert.Equal("X1", extender.ControlID);
            // The target is the ControlID with "_CheckBox" appended, so X1 becomes X1_CheckBox,
            // the same id the markup carries.
            Assert.Equal("X1_CheckBox", extender.TargetControlID);
        }

        [Fact]
        public void CalendarRendersItsPickerBoxWithTheIconOfItsPickerKind()
        {
            // The one-default-style XML used here is the same one the tree, multi-select,
            // drop-down and radio list tests pass.
            Calendar calendar = Built(new Calendar { ControlID = "C1", State = ControlState.Runtime, DataType = "DateTime", CalendarPicker = "timePicker", WaterMarkText = "When",
                Styles = StyleCollection.FromXml("<Styles><Style IsDefault=\"True\" /></Styles>") });

            string html = Render(calendar.Controls[0]);
            Assert.Contains("id=\"C1_TextBox\"", html);
            Assert.Contains("When", html);
            // The timePicker kind selects the time icon, and the extender receives the picker kind
            // string unchanged.
            Assert.Contains("<use xlink:href=\"#svg-icon-calendar-time\" />", html);
            CalendarExtender extender = calendar.Controls.OfType<CalendarExtender>().Single();
            Assert.Equal("C1", extender.ControlID);
            Assert.Equal("timePicker", extender.CalendarPicker);
        }

        [Fact]
        public void RatingHandsItsStarsToTheRatingExtender()
        {
            Rating rating = Built(new Rating { ControlID = "R1", State = ControlState.Runtime, MaxRating = 7 });

            RatingExtender extender = rating.Controls.OfType<RatingExtender>().Single();
            Assert.Equal(7, extender.MaxRating);
            Assert.Equal("R1", extender.ControlID);
            // R1 becomes R1_Div as the extender's target; the filled star class is expected even
            // though the control never sets it.
            Assert.Equal("R1_Div", extender.TargetControlID);
            Assert.Equal("filledRatingStar", extender.FilledStarCssClass);
        }

        /// <summary>
        /// Builds a label, or the given label type, with Text and LiteralVal always set and
        /// LiteralVal defaulting to "true"; Name is added only when given, so named and unnamed
        /// labels can be compared.
        /// </summary>
        private static string RenderLabel(ControlState state, string text, string literal = "true", string name = null, System.Type type = null)
        {
            var properties = new System.Collections.Generic.Dictionary<string, string> { { "Text", text }, { "LiteralVal", literal } };
            if (name != null)
            {
                properties["Name"] = name;
            }
            return ControlPackAssembliesTests.Render(type ?? typeof(Label), state, properties);
        }

        // What the label writes inside its element (its options go out as JSON, with markup escaped, on the start tag).
        private static string Contents(string html)
        {
            // Returns everything after the first '>', closing tag included; for "<span
            // a=\"1\">Hi</span>" it returns "Hi</span>".
            return html.Substring(html.IndexOf('>') + 1);
        }

        [Fact]
        public void LabelWritesSanitizedMarkupWithAPlainTextTitle()
        {
            // One input mixes allowed bold markup, a style block and an image with an event
            // handler attribute, so every sanitizer rule is checked on a single render.
            string html = RenderLabel(ControlState.Runtime, "<b>Hi</b><style>p{}</style><img src=\"x\" onerror=\"alert(1)\">");

            Assert.StartsWith("<b>Hi</b>", Contents(html));
            Assert.DoesNotContain("onerror", Contents(html));
            Assert.DoesNotContain("<style", Contents(html));
            // The title holds the text with its tags removed, so "<b>Hi</b>" gives Hi.
            Assert.Contains("title=\"Hi\"", html);
        }

        [Fact]
        public void LabelKeepsScriptOutOfItsTextAndEncodesNonLiteralText()
        {
            // Outside the designer text holding a script is replaced by the label's token (its resource holds no text).
            string runtime = RenderLabel(ControlState.Runtime, "Hi<script>x()</script>");
            Assert.DoesNotContain("Hi", Contents(runtime));
            Assert.DoesNotContain("x()", Contents(runtime));
            // In the designer the text is sanitized instead, so the script alone goes.
            string designer = RenderLabel(ControlState.Designer, "Hi<script>x()</script>");
            Assert.StartsWith("Hi<", Contents(designer));
            Assert.DoesNotContain("script", Contents(designer));

            // With LiteralVal "false" the markup is HTML-encoded rather than sanitized, so the
            // tags show as text.
            Assert.Contains("&lt;b&gt;Hi&lt;/b&gt;", RenderLabel(ControlState.Runtime, "<b>Hi</b>", "false"));
        }

        [Fact]
        public void EmptyLabelShowsItsNameOrTypeOutsideTheDesigner()
        {
            // The > and < around each expected string make sure the name or type is the element's
            // content and not part of an attribute.
            Assert.Contains(">[Total]<", RenderLabel(ControlState.Runtime, "", name: "Total"));
            Assert.Contains(">DataLabel<", RenderLabel(ControlState.Runtime, "", type: typeof(DataLabel)));
            // In the designer an empty label does not show its bracketed name.
            Assert.DoesNotContain("[Total]", RenderLabel(ControlState.Designer, "", name: "Total"));
        }

        // The text box reads its application setting in its type initializer. The site runs that outside a request, but the
        // render helper builds controls inside one, so it runs here first.
        public CoreControlsTests()
        {
            // RunClassConstructor does nothing when the static constructor has already run, so
            // calling it for every test is harmless.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TextBox).TypeHandle);
        }

        [Fact]
        public void TextBoxWritesItsTextAsValueAtRuntimeAndAsEncodedContentInTheDesigner()
        {
            // The '<' in the text shows encoding in both states; MaxLength 5 shows that the
            // attribute is written at runtime.
            var values = new System.Collections.Generic.Dictionary<string, string> { { "Text", "a<b" }, { "MaxLength", "5" } };
            string runtime = ControlPackAssembliesTests.Render(typeof(TextBox), ControlState.Runtime, values);
            Assert.StartsWith("<input", runtime);
            Assert.Contains("value=\"a&lt;b\"", runtime);
            Assert.Contains("maxlength=\"5\"", runtime);
            // The leading space keeps the match from landing inside a longer word.
            Assert.Contains(" SFE", runtime);

            string designer = ControlPackAssembliesTests.Render(typeof(TextBox), ControlState.Designtime, values);
            // In the designer the same text becomes the encoded content of a span instead of an
            // input value.
            Assert.StartsWith("<span", designer);
            Assert.EndsWith(">a&lt;b</span>", designer);
        }

        [Fact]
        public void TextBoxShowsItsWatermarkOnlyWhenEditable()
        {
            string editable = ControlPackAssembliesTests.Render(typeof(TextBox), ControlState.Runtime,
                new System.Collections.Generic.Dictionary<string, string> { { "WaterMarkText", "Type here" } });
            // An editable box with no Text writes its watermark as the value; MaxLength was not
            // given, so no maxlength attribute is written.
            Assert.Contains("value=\"Type here\"", editable);
            Assert.Contains("watermark", editable);
            Assert.DoesNotContain("maxlength", editable);

            string readOnly = ControlPackAssembliesTests.Render(typeof(TextBox), ControlState.Runtime,
                new System.Collections.Generic.Dictionary<string, string> { { "WaterMarkText", "Type here" }, { "IsReadOnly", "true" } });
            // Once IsReadOnly is true, the watermark value and the SFE token both go and the
            // readonly attribute is written.
            Assert.DoesNotContain("value=", readOnly);
            Assert.Contains("readonly=\"readonly\"", readOnly);
            Assert.DoesNotContain(" SFE", readOnly);
        }

        [Fact]
        public void ButtonTakesTheClassOfItsStyleAndLinksOnlyAtRuntime()
        {
            // The ampersand in Text shows content encoding; ButtonStyle mainaction maps to the
            // button-primary class.
            var values = new System.Collections.Generic.Dictionary<string, string> { { "ButtonStyle", "mainaction" }, { "Text", "Save & close" }, { "TabIndex", "3" } };
            string runtime = ControlPackAssembliesTests.Render(typeof(Button), ControlState.Runtime, values);
            Assert.StartsWith("<a", runtime);
            Assert.Contains("button-primary", runtime);
            Assert.Contains("href=\"#\"", runtime);
            Assert.Contains("tabindex=\"3\"", runtime);
            Assert.EndsWith(">Save &amp; close</a>", runtime);

            // The designer render of the same values uses a javascript: href and drops the tab
            // index.
            string designer = ControlPackAssembliesTests.Render(typeof(Button), ControlState.Designtime, values);
            Assert.Contains("href=\"javascript:\"", designer);
            Assert.DoesNotContain("tabindex", designer);
        }

        [Fact]
        public void TreeDrawsItsDisabledPlaceholderOnlyInTheDesigner()
        {
            Tree designer = Built(new Tree { ControlID = "T1", State = ControlState.DesignTime, IsBorderless = true,
                Styles = StyleCollection.FromXml("<Styles><Style IsDefault=\"True\" /></Styles>") });
            // The target is the ControlID plus "_Tree", and IsBorderless is passed through to the
            // extender.
            TreeExtender extender = designer.Controls.OfType<TreeExtender>().Single();
            Assert.Equal("T1_Tree", extender.TargetControlID);
            Assert.True(extender.IsBorderless);

            // With the extender gone, the tree's own markup shows the placeholder panel with its
            // disabled and borderless classes and a 100px height.
            designer.Controls.Remove(extender);
            string html = Render(designer);
            Assert.Contains("id=\"T1_panel\"", html);
            Assert.Contains("tree-outer-panel image borderless disabled", html);
            Assert.Contains("height:100px", html);

            Tree runtime = Built(new Tree { ControlID = "T1", State = ControlState.Runtime,
                Styles = StyleCollection.FromXml("<Styles><Style IsDefault=\"True\" /></Styles>") });
            runtime.Controls.Remove(runtime.Controls.OfType<TreeExtender>().Single());
            // Built at runtime, the tree writes no placeholder panel at all.
            Assert.DoesNotContain("T1_panel", Render(runtime));
        }

        /// <summary>
        /// Builds a design-time multi-select with the given source type and items, removes its
        /// extender and renders what remains.
        /// </summary>
        private static string RenderMultiSelect(string dataSourceType, string fixedListItems)
        {
            MultiSelectCheckBox control = Built(new MultiSelectCheckBox { ControlID = "M1", State = ControlState.DesignTime, DataSourceType = dataSourceType,
                FixedListItems = fixedListItems, Styles = StyleCollection.FromXml("<Styles><Style IsDefault=\"True\" /></Styles>") });
            control.Controls.Remove(control.Controls.OfType<MultiSelectCheckBoxExtender>().Single());
            return Render(control);
        }

        [Fact]
        public void MultiSelectCheckBoxListsItsStaticItemsFromJsonOrXmlAndSamplesForOtherSources()
        {
            string json = RenderMultiSelect("Static", "[{\"Display\":\"Red\",\"Value\":\"r\"},{\"Display\":\"Blue\",\"Value\":\"b\"}]");
            Assert.Contains("id=\"M1_MultiSelectPanel\"", json);
            Assert.Contains("Red", json);
            Assert.Contains("Blue", json);

            // The source type is matched whatever its case: lowercase "static" still lists the XML
            // items, as "Static" listed the JSON ones.
            string xml = RenderMultiSelect("static", "<Items><Item>Green</Item></Items>");
            Assert.Contains("Green", xml);
            // Splitting on the item id suffix and skipping the text before the first match leaves
            // one piece per item, so Single asserts one checkbox for one XML item.
            Assert.Single(xml.Split(new[] { "_checkBoxItem\"" }, System.StringSplitOptions.None).Skip(1));

            // For a smartobject source the fixed items are ignored and sample options are drawn
            // instead, one with the id option3_checkBoxItem.
            string samples = RenderMultiSelect("smartobject", "<Items><Item>Green</Item></Items>");
            Assert.DoesNotContain("Green", samples);
            Assert.Contains("id=\"option3_checkBoxItem\"", samples);
        }

        [Fact]
        public void DropDownHidesItsSelectAndHandsItsSourceAndStateToItsExtender()
        {
            // The Unit of 50 percent is written as width:50% in the markup and handed to the
            // extender as the string "50%".
            DropDown dropDown = Built(new DropDown { ControlID = "D1", State = ControlState.Runtime, IsVisible = false, AllowEmptySelection = true,
                Width = System.Web.UI.WebControls.Unit.Percentage(50), DataSourceType = "static", FixedListItems = "<Items><Item>Red</Item></Items>",
                Styles = StyleCollection.FromXml("<Styles><Style IsDefault=\"True\" /></Styles>") });

            string html = Render(dropDown.Controls[0]);
            Assert.Contains("id=\"D1_DropDown\"", html);
            Assert.Contains("input-control runtime", html);
            Assert.Contains("data-isvisible=\"false\"", html);
            // A true AllowEmptySelection is written with the attribute's own name as its value,
            // the usual HTML form for boolean attributes.
            Assert.Contains("data-allowemptyselection=\"allowemptyselection\"", html);
            Assert.Contains("width:50%", html);
            DropDownExtender extender = dropDown.Controls.OfType<DropDownExtender>().Single();
            Assert.Equal("static", extender.DataSourceType);
            Assert.Equal("<Items><Item>Red</Item></Items>", extender.FixedListItems);
            Assert.Equal("50%", extender.Width);
            Assert.False(extender.IsVisible);
        }

        [Fact]
        public void HyperlinkKeepsAnAllowedAddressAndLeavesARejectedOneOffTheAnchor()
        {
            // An http address is kept as the anchor's href.
            string html = Render(Built(new Hyperlink { ControlID = "H1", State = ControlState.Runtime, URL = "http://example.org/a", Text = "Docs" }).Controls[0]);
            Assert.Contains("href=\"http://example.org/a\"", html);
            Assert.Contains(">Docs</a>", html);

            // A javascript: address is rejected, but the text still renders.
            string rejected = Render(Built(new Hyperlink { ControlID = "H2", State = ControlState.Runtime, URL = "javascript:alert(1)", Text = "Bad" }).Controls[0]);
            // The anchor gets no address: its default value records an empty href.
            Assert.Contains(">Bad</a>", rejected);
            // The expected attribute holds the default value's markup HTML-encoded, with &#39; for
            // each quote and the '>' left as it is.
            Assert.Contains("data-defaultValue=\"&lt;a href=&#39;&#39;>Bad&lt;/a>\"", rejected);
        }

        [Fact]
        public void HyperlinkPreviewInAPopupDoesNotRepeatTheLiveAnchorsId()
        {
            // In the Popup state the anchor is rendered twice, but only one copy may carry the
            // H1_Hyperlink id.
            Hyperlink hyperlink = Built(new Hyperlink { ControlID = "H1", State = ControlState.Popup, URL = "http://example.org/a", Text = "Docs" });
            hyperlink.Controls.Remove(hyperlink.Controls.OfType<HyperlinkExtender>().Single());

            string html = Render(hyperlink);
            // Splitting on the id and skipping the first piece leaves one piece per occurrence;
            // the next line counts anchors as pieces minus one, so two anchors give three pieces.
            Assert.Single(html.Split(new[] { "id=\"H1_Hyperlink\"" }, System.StringSplitOptions.None).Skip(1));
            Assert.Equal(2, html.Split(new[] { ">Docs</a>" }, System.StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void ModalPickerSendsItsClampedPagingAndDelimiterToTheClient()
        {
            // With no paging set, the client settings come out with page size and max rows of 1
            // and a semicolon delimiter.
            PickerProperties client = Built(new Picker(true) { ControlID = "P1", State = ControlState.Runtime }).Controls.OfType<PickerProperties>().Single();

            Assert.Equal(1, client.PageSize);
            Assert.Equal(1, client.MaxRows);
            Assert.Equal(";", client.Delimiter);
        }

        [Fact]
        public void SaveAsPdfLeavesTheHtmlAsItIsWhenNoBaseUrlIsKnown()
        {
            // An empty UrlBase means no base is known, so the relative image address must come
            // back untouched.
            var request = new SaveAsPDFRequest { HTML = "<img src=\"/Runtime/File.ashx?id=1\" />", UrlBase = "" };

            // The method works on the request itself, so the result is read back from
            // request.HTML.
            SaveAsPDFRequest.FixSMOImageMappingOnBaseURL(request);
            Assert.Equal("<img src=\"/Runtime/File.ashx?id=1\" />", request.HTML);
        }

        [Fact]
        public void TextAreaRendersItsTextAreaWithItsAccessibilityText()
        {
            TextArea textArea = Built(new TextArea { ControlID = "T1", State = ControlState.Runtime, AccessibilityText = "Notes" });

            string html = Render(textArea.Controls[0]);
            // The textarea id is the ControlID plus "_TextArea", and AccessibilityText goes to a
            // data attribute.
            Assert.Contains("<textarea id=\"T1_TextArea\"", html);
            Assert.Contains("data-accessibilitytext=\"Notes\"", html);
            Assert.Equal("T1", textArea.Controls.OfType<TextAreaExtender>().Single().ControlID);
        }

        [Fact]
        public void ToolBarButtonRendersItsLinkUnderItsOwnId()
        {
            ToolBarButton button = Built(new ToolBarButton { ControlID = "B1", State = ControlState.Runtime, Text = "Save" });

            string html = Render(button.Controls[0]);
            // StartsWith pins the id as the anchor's first attribute.
            Assert.StartsWith("<a id=\"B1_ToolbarButton\"", html);
            Assert.Contains("<span class=\"button-text\">Save</span>", html);
        }

        [Fact]
        public void FilterRendersItsQuickSearchWithTheIconsItNames()
        {
            // Both the refresh icon's use reference and its symbol definition must appear in the
            // same render.
            string html = Render(Built(new Filter { ControlID = "F1", State = ControlState.Runtime }));

            Assert.Contains("id=\"F1_quickSearchTxt\"", html);
            Assert.Contains("<use xlink:href=\"#svg-icon-refresh\" />", html);
            Assert.Contains("id=\"svg-icon-refresh\"", html);
        }

        [Fact]
        public void RadioButtonListDrawsOneRadioOfItsGroupPerFixedListItemWhenReadOnly()
        {
            // In the ReadOnly state each fixed item becomes a radio in the group
            // RL1_radioButtonGroup, so two items give two occurrences of the name.
            string html = Render(new RadioButtonList { ControlID = "RL1", State = ControlState.ReadOnly, DataSourceType = "static",
                FixedListItems = "<Items><Item>Red</Item><Item>Blue</Item></Items>", Styles = StyleCollection.FromXml("<Styles><Style IsDefault=\"True\" /></Styles>") });

            Assert.Contains("id=\"RL1_MultiSelectPanel\"", html);
            Assert.Contains("Red", html);
            Assert.Contains("Blue", html);
            Assert.Equal(2, html.Split(new[] { "name=\"RL1_radioButtonGroup\"" }, System.StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void PickerPropertyConfigurationWritesItsPagesWithTheirTextsAndHiddenPropertyBoxes()
        {
            // The configuration control is rendered straight from its constructor, with no
            // properties set.
            string html = Render(new Web.Picker.PropertyConfiguration.PickerPropertyConfig());

            Assert.Contains("id=\"pickerPropertyConfig_firstPage\"", html);
            // The panels carry their texts as attributes (this part's resources hold no texts, so they render bare).
            Assert.Contains("id=\"pickerPropertyConfig_TreeCont\" locSelectSmartObjectHeader locSelectSoError locSelectSoErrorNoListMethod", html);
            // The ellipsis button is matched as one exact string, so any change to its classes,
            // href or nested spans fails this check.
            Assert.Contains("<a class=\"input-control-buttons rule-configuration-button ellipsis\" href=\"javascript:void;\"><span><span>...</span></span></a>", html);
            // The hidden property box must be the last element written.
            Assert.EndsWith("id=\"propertyConfig_propertiesXml\" style=\"display:none;\" />", html);
        }

        [Fact]
        public void ServiceInstanceInfoHandlerAnswersFalseWhenThePdfConverterCannotBeRead()
        {
            // AjaxHandler is given the Picker type and the handler's path; the context comes from
            // Post with an empty body.
            System.Web.IHttpHandler handler = ReportingControlPackTests.AjaxHandler(typeof(Picker), "/Runtime/ServiceInstanceInfoHandler.handler");
            System.Web.HttpContext context = ReportingControlPackTests.Post("");

            // No host server runs here: the lookup fails and the handler still answers.
            handler.ProcessRequest(context);
            // The answer is the text False, read from the response output.
            Assert.Equal("False", context.Response.Output.ToString());
        }

        [Fact]
        public void SmartObjectInfoNamesTheServiceInstanceItsMetadataKeyGives()
        {
            var server = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();
            System.Guid instance = System.Guid.NewGuid();

            // The GUID sits in the service key named serviceinstance, and the info must give the
            // same GUID back.
            var info = server.GetSmartObjectInfo("<smartobject name=\"PDFConverter\"><metadata><display><displayname>PDF</displayname></display><service><key name=\"serviceinstance\">" + instance + "</key></service></metadata></smartobject>");

            Assert.Equal(instance, info.ServiceInstanceGuid);
            // A SmartObject with no metadata yields Guid.Empty rather than failing.
            Assert.Equal(System.Guid.Empty, server.GetSmartObjectInfo("<smartobject name=\"Other\" />").ServiceInstanceGuid);
        }
    }
}
