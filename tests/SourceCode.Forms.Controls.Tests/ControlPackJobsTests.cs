/*
 * Renders each control of the control pack through one helper and checks fragments of the
 * resulting HTML for each control state. Render builds the control while a throwaway request is
 * current, then assigns its state, one default style and its property values. It then gives the
 * control's page a request rooted in a temporary site folder and renders the control to a string.
 * The static constructor fills that folder with the style templates some controls merge, so it
 * must have run before any render. The last two tests reach the pack's handlers through the Ajax
 * helpers of ReportingControlPackTests instead of rendering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.ControlPack;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.Shared;
using Xunit;
using StyleCollection = SourceCode.Forms.Client.Styling.StyleCollection;

namespace SourceCode.Forms.Controls.Tests
{
    /// <summary>
    /// The control packs of the control pack assembly (067), made and rendered as the forms runtime does: an instance of
    /// the control type made within the request, its state and property values, then rendered within the request of its
    /// page, whose application folder holds the site's templates (Styles/Platinum).
    /// </summary>
    [Collection("BundleOrdering")]
    public class ControlPackJobsTests
    {
        /// <summary>
        /// A folder unique to each run, ending in "/" so that the static constructor and the page's
        /// request can append relative paths by plain concatenation.
        /// </summary>
        private static readonly string Site = Path.Combine(Path.GetTempPath(), "controlpack-site-" + Guid.NewGuid().ToString("N")) + "/";

        /// <summary>
        /// Runs once, before the first test of the class, so the templates and the application path
        /// exist before any control renders.
        /// </summary>
        static ControlPackJobsTests()
        {
            Directory.CreateDirectory(Site + "Styles/Themes/PLATINUM");
            Directory.CreateDirectory(Site + "Styles/Platinum");
            // Template files are named by the control's full type name, an underscore and the
            // template name. Here {position} takes "first", "" or "last" and {title} the item's
            // display text, which gives the three list items the progress test expects.
            File.WriteAllText(Site + "Styles/Platinum/SourceCode.Forms.Controls.Web.ControlPack.ProgressControl_MetroStep.xml", "<li class=\"{position}\">{title}</li>");
            // {HeaderTitle} receives HeaderText and {WrapperBody} the chart container, so a
            // visible header yields "<h2>Sales</h2>" before the container.
            File.WriteAllText(Site + "Styles/Platinum/SourceCode.Forms.Controls.Web.ControlPack.GenericChart_ControlWrapper.xml", "<h2>{HeaderTitle}</h2>{WrapperBody}");
            // {LoadingText} is filled with the encoded text, so "<Wait>" appears as "&lt;Wait&gt;"
            // inside the style wrapper.
            File.WriteAllText(Site + "Styles/Platinum/SourceCode.Forms.Controls.Web.ControlPack.UserCard_UserCard.xml", "<p>{LoadingText}</p>");
            // The overlay markup the navigation control injects as one of its option templates in
            // the designer.
            File.WriteAllText(Site + "Styles/Platinum/SourceCode.Forms.Controls.Web.ControlPack.Navigation_Overlay.xml", "<div class=\"nav-overlay\"></div>");
            // Sets the domain's application path to the temporary site before any request exists,
            // so that paths the web runtime resolves from the application root point at these
            // templates.
            AppDomain.CurrentDomain.SetData(".appPath", Site);
            // Mono reads the serializer's settings from the web configuration once a request is current: read them first.
            new JavaScriptSerializer();
        }

        /// <summary>
        /// Returns the control's markup for the given state. A null properties argument becomes an
        /// empty dictionary, and preRender adds the child-building and pre-render steps that the
        /// page runs before rendering.
        /// </summary>
        private static string Render(Type type, ControlState state, Dictionary<string, string> properties = null, bool preRender = false)
        {
            // Reads the shared resource handler first, so a missing one fails the test before any
            // control is made.
            Assert.NotNull(ControlResourceHandler.Instance);
            // The control is created while a request is current and the request is cleared in the
            // finally block, so a constructor that throws still leaves no request behind for later
            // tests.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            IControl control;
            try
            {
                control = (IControl)Activator.CreateInstance(type);
            }
            finally
            {
                HttpContext.Current = null;
            }
            // The state picks what the control writes. The tests show designer placeholders and
            // sample rows in Designtime, an iframe in Preview, and ids kept only in Saved or
            // designer states.
            control.State = state;
            // A single default style with no settings, so the output comes from the control's own
            // defaults and its properties.
            control.Styles = StyleCollection.FromXml("<Styles><Style IsDefault=\"True\" /></Styles>");
            control.PropertiesValues = properties ?? new Dictionary<string, string>();
            // The page is taken from the control itself. Its private context field is replaced
            // with a request whose physical root is Site, with virtual root "/", page Form.aspx
            // and an empty query, so the render sees the site's templates.
            Page page = ((Control)control).Page;
            typeof(Page).GetField("_context", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(page, new HttpContext(new SimpleWorkerRequest("/", Site, "Form.aspx", "", new StringWriter())));
            // Only the HTML editor's designer test asks for this path.
            if (preRender)
            {
                // The page builds a control's children, then raises its pre-render, before it renders it.
                ((Control)control).FindControl("_");
                // OnPreRender is protected, so it is invoked by reflection with empty event
                // arguments, after FindControl has made the control build its children.
                typeof(Control).GetMethod("OnPreRender", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
            }
            using (StringWriter text = new StringWriter())
            using (HtmlTextWriter writer = new HtmlTextWriter(text))
            {
                ((Control)control).RenderControl(writer);
                // Flushes the HTML writer before reading, so output still buffered in it reaches
                // the string.
                writer.Flush();
                return text.ToString();
            }
        }

        /// <summary>
        /// Takes alternating names and values. For example Values("Height", "120px",
        /// "WaterMarkText", "No items") gives two entries. An odd count reads past the end of the
        /// array, and a repeated name makes Add throw.
        /// </summary>
        private static Dictionary<string, string> Values(params string[] pairs)
        {
            var values = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                values.Add(pairs[i], pairs[i + 1]);
            }
            return values;
        }

        [Fact]
        public void StackedContentShowsItsWatermarkUntilAnAddressIsSet()
        {
            // With only a watermark and no address, the control writes the watermark span and no
            // frame.
            string html = Render(typeof(StackedContent), ControlState.Runtime, Values("Watermark", "Drop a page here"));

            Assert.Contains("content-control-watermark'>Drop a page here</span>", html);
            Assert.DoesNotContain("<iframe", html);
        }

        [Fact]
        public void StackedContentWritesItsAddressEncodedAsTextAndAsTheFrameSource()
        {
            // At runtime the address is written as encoded text, with the angle brackets and
            // quotes escaped.
            string html = Render(typeof(StackedContent), ControlState.Runtime, Values("Text", "example.com/?q=<b>'x'"));
            Assert.Contains("framemark-watermark' >example.com/?q=&lt;b&gt;&#39;x&#39;</span>", html);

            html = Render(typeof(StackedContent), ControlState.Preview, Values("Text", "example.com/?q=<b>'x'"));
            Assert.Contains("src='http://example.com/?q=&lt;b>&#39;x&#39;'", html);
        }

        [Fact]
        public void CurrencyShowsItsDropDownArrowOnAWritableForm()
        {
            // No properties are passed, so the arrow comes from the control's defaults on a
            // runtime form.
            string html = Render(typeof(Currency), ControlState.Runtime);

            Assert.Contains("class=\"currency-dropdown-arrow\"", html);
        }

        [Fact]
        public void UserCardFillsItsTemplateWithTheEncodedLoadingText()
        {
            string html = Render(typeof(UserCard), ControlState.Runtime, Values("LoadingText", "<Wait>"));

            Assert.Contains("<div class=\"stylewrapper\"><p>&lt;Wait&gt;</p></div>", html);
        }

        [Fact]
        public void TreeViewTakesItsHeightAndWatermark()
        {
            // The width is fixed at 100% whatever is passed, while the given height is placed into
            // the same style attribute.
            string html = Render(typeof(TreeView), ControlState.Runtime, Values("Height", "120px", "WaterMarkText", "No items"));

            Assert.Contains("style=\"width:100%;height:120px;position:relative;\"", html);
            Assert.Contains("<span class=\"watermark\">No items</span>", html);
        }

        [Fact]
        public void DynamicChartIsWidthStyledAndDisabledInTheDesigner()
        {
            // In the designer the chart adds the "disabled designtime" classes and a watermark
            // wrapper, and takes the given width.
            string html = Render(typeof(DynamicChart), ControlState.Designtime, Values("Width", "300px"));

            Assert.Contains("ControlPack-DynamicChart disabled designtime", html);
            Assert.Contains("style=\"width:300px;\"", html);
            Assert.Contains("<div class=\"DynamicChartWatermarkWrapper\">", html);
        }

        [Fact]
        public void GenericChartMergesItsHeaderTemplateAroundTheChartOnlyWhenTheHeaderIsVisible()
        {
            // The same header text is rendered twice, so the only difference between the two
            // outputs is HeaderVisible.
            string shown = Render(typeof(GenericChart), ControlState.Runtime, Values("HeaderVisible", "true", "HeaderText", "Sales"));
            string hidden = Render(typeof(GenericChart), ControlState.Runtime, Values("HeaderVisible", "false", "HeaderText", "Sales"));

            Assert.Contains("<span><h2>Sales</h2><div class=\"GenericChartContainer", shown);
            Assert.DoesNotContain("<h2>", hidden);
            Assert.Contains("GenericChartContainer", hidden);
        }

        [Fact]
        public void CurrencyRendersItsPickerWithItsOwnStrings()
        {
            string html = Render(typeof(Currency), ControlState.Runtime);

            // With no properties the picker shows USD as its code, plus its own Clear and OK
            // labels.
            Assert.Contains("<span class=\"currency-code\">USD</span>", html);
            Assert.Contains("title=\"Clear\"", html);
            Assert.Contains("currency-popup-ok\">OK</a>", html);
        }

        [Fact]
        public void MultiChoiceShowsItsTitlesAndSampleRowsInTheDesigner()
        {
            // The designer fills the lists with sample rows; the test checks the fifth, "Dummy
            // Data Value Text 5", together with the two given titles.
            string html = Render(typeof(MultiChoice), ControlState.Designtime, Values("SourceTitle", "Left", "DestinationTitle", "Right"));

            Assert.Contains("<div class=\"sourcetitle\">Left</div>", html);
            Assert.Contains("<div class=\"destinationtitle\">Right</div>", html);
            Assert.Contains(">Dummy Data Value Text 5</div>", html);
            Assert.Contains("title=\"Add All\"", html);
        }

        [Fact]
        public void NavigationInjectsItsOptionTemplatesInTheDesigner()
        {
            string html = Render(typeof(Navigation), ControlState.Designtime);

            Assert.Contains("data-name=\"OVERLAY\"", html);
            Assert.Contains("<div class=\"nav-overlay\"></div>", html);
        }

        [Fact]
        public void TimerKeepsItsIdOnlyOnceSaved()
        {
            // In the Saved state the given ID is kept on the outer element, written as an
            // upper-case DIV; at runtime the control writes no such id.
            Assert.StartsWith("<DIV id=\"t1\"", Render(typeof(Web.ControlPack.Timer), ControlState.Saved, Values("ID", "t1")));
            Assert.DoesNotContain("id=\"t1\"", Render(typeof(Web.ControlPack.Timer), ControlState.Runtime, Values("ID", "t1")));
        }

        [Fact]
        public void AssetDeliveryShowsItsPlaceholderOnlyInTheDesigner()
        {
            // The placeholder is the last thing written in the designer and is absent at runtime.
            Assert.EndsWith("designtime\"><div>Designer Placeholder</div></div>", Render(typeof(AssetDelivery), ControlState.Designtime));
            Assert.DoesNotContain("Placeholder", Render(typeof(AssetDelivery), ControlState.Runtime));
        }

        [Fact]
        public void FrameCommunicatorShowsItsLabelOnlyInTheDesigner()
        {
            Assert.Contains("Frame Communicator", Render(typeof(FrameCommunicator), ControlState.Designtime));
            Assert.DoesNotContain("Frame Communicator", Render(typeof(FrameCommunicator), ControlState.Runtime));
        }

        [Fact]
        public void ChoiceTakesItsHeightOnlyForCheckBoxesAndRadios()
        {
            // The given height is applied for a checkbox display; for a dropdown the same height
            // gives way to "auto".
            Assert.Contains("style=\"width:100%; height:50px\"", Render(typeof(Choice), ControlState.Runtime, Values("DisplayType", "checkbox", "Height", "50px")));
            Assert.Contains("style=\"width:100%; height:auto\"", Render(typeof(Choice), ControlState.Runtime, Values("DisplayType", "dropdown", "Height", "50px")));
        }

        [Fact]
        public void ProgressDrawsOneSharedStepTemplatePerStaticItemInTheDesigner()
        {
            // Three static items share the one step template. The first gets class "first", the
            // last "last" and the middle one an empty class, all inside one metro container.
            string html = Render(typeof(ProgressControl), ControlState.Designtime, Values("DataSourceType", "Static",
                "FixedListItems", "[{\"Display\":\"Draft\",\"Value\":\"1\"},{\"Display\":\"Review\",\"Value\":\"2\"},{\"Display\":\"Done\",\"Value\":\"3\"}]"));

            Assert.Contains("<span class=\"container metro\"><li class=\"first\">Draft</li><li class=\"\">Review</li><li class=\"last\">Done</li></span>", html);
        }

        [Fact]
        public void LocationServicesKeepsTheDesignersIdButTakesAFreshOneAtRuntime()
        {
            Assert.StartsWith("<DIV id=\"loc1\"", Render(typeof(LocationServices), ControlState.Designtime, Values("ID", "loc1")));
            Assert.DoesNotContain("id=\"loc1\"", Render(typeof(LocationServices), ControlState.Runtime, Values("ID", "loc1")));
        }

        [Fact]
        public void SharePointHyperlinkDropsAnAddressWithADisallowedScheme()
        {
            // The https address is written out, while the javascript: address does not appear
            // anywhere in the output.
            string allowed = Render(typeof(SharePointHyperLink), ControlState.Runtime, Values("URL", "https://example.test/site", "Text", "Go"));
            string refused = Render(typeof(SharePointHyperLink), ControlState.Runtime, Values("URL", "javascript:alert(1)", "Text", "Go"));

            Assert.Contains("https://example.test/site", allowed);
            Assert.DoesNotContain("javascript:", refused);
        }

        [Fact]
        public void HtmlEditorBuildsTheSuitesEditorWithItsDefaultToolbarAtRuntime()
        {
            // The value is written HTML-encoded inside the textarea, and the built-in tools are
            // written as grouped list items.
            string html = Render(typeof(HTMLEditor), ControlState.Runtime, Values("Value", "<p>Hi</p>"));

            // The built-in tools are grouped by number; the custom ones (image uploader, hyperlink) are left to the client.
            Assert.Contains("<ul class=\"editor-tool-group\"><li title=\"Bold\">Bold</li><li title=\"Italic\">Italic</li><li title=\"Underline\">Underline</li></ul>", html);
            Assert.Contains("<li title=\"Print\">Print</li>", html);
            Assert.DoesNotContain("ImageUploader", html);
            Assert.Contains("&lt;p&gt;Hi&lt;/p&gt;</textarea>", html);
        }

        [Fact]
        public void HtmlEditorGetsThroughPreRenderInTheDesigner()
        {
            // No properties are passed; the test only needs the designer render to finish after
            // pre-render and carry the editor's widget attribute.
            string html = Render(typeof(HTMLEditor), ControlState.Designer, preRender: true);

            Assert.Contains("data-widget=\"SFCHtmlEditor\"", html);
        }

        [Fact]
        public void WorklistDrawsItsToolbarAndDefaultColumnsInTheDesigner()
        {
            // The forms runtime makes controls by type name; the worklist class is the assembly's own.
            Type worklist = typeof(StackedContent).Assembly.GetType("SourceCode.Forms.Controls.Web.ControlPack.Worklist", true);

            // The ID "wl" prefixes the inner element ids, which gives "wl_OOFInput" for the
            // out-of-office button.
            string html = Render(worklist, ControlState.Designtime, Values("ID", "wl", "Text", "My tasks"));

            Assert.Contains("<span class='headerTxt'>My tasks</span>", html);
            Assert.Contains("<input id='wl_OOFInput' type='button' value='' class='OOFInput worklist-btn'>", html);
            // The default column list appears as JSON inside an attribute, so its quotes are both
            // backslash-escaped and HTML-encoded.
            Assert.Contains("\\&quot;key\\&quot;:\\&quot;ActivityName\\&quot;,\\&quot;value\\&quot;:\\&quot;Activity Name\\&quot;", html);
        }

        [Fact]
        public void DateRangePickerWritesItsSpecificAndRelativeDateChoicesUnderThePostedId()
        {
            // Registering StackedContent's type names the control pack assembly, so the module can
            // map the picker's .sdk path to that assembly's handler.
            IHttpHandler handler = ReportingControlPackTests.AjaxHandler(typeof(StackedContent), "/Runtime/PickerCollectionDateRangePicker.sdk");
            // The posted controlId becomes the prefix of the picker's element ids, as in
            // "dp1_TextBox".
            HttpContext context = ReportingControlPackTests.Post("controlId=dp1");

            handler.ProcessRequest(context);

            // The handler writes into the response's StringWriter, so the output is read back as
            // text.
            string html = context.Response.Output.ToString();
            Assert.Contains("id=\"dp1_TextBox\"", html);
            Assert.Contains("<option value='last_7_days'>", html);
        }

        [Fact]
        public void WorklistHandlerReadsThePickersFilterAndStopsWhereItOpensTheWorkflowConnection()
        {
            IHttpHandler handler = ReportingControlPackTests.AjaxHandler(typeof(StackedContent), "/Runtime/Worklist.sdk");
            // The OOF call is posted first; the filter is added afterwards because Post accepts
            // only simple name=value pairs split on "&" and "=".
            HttpContext context = ReportingControlPackTests.Post("call=OOF");
            // This assignment works only because Post has already made the form collection
            // writable.
            context.Request.Form["filter"] = "<Criteria xmlns=\"http://schemas.k2.com/worklist/d1\"><Filters><CriteriaFilter Field=\"Folio\" Comparison=\"Like\" Logical=\"And\" ValueType=\"String\">X</CriteriaFilter>"
                + "<CriteriaFilter Field=\"ActivityStartDate\" Comparison=\"Equal\" Logical=\"And\" ValueType=\"Date\">2024-03-01</CriteriaFilter></Filters></Criteria>";

            handler.ProcessRequest(context);

            // The filter is read, its date range widened and handed to the workflow client; no workflow server runs here,
            // so the handler reports the failure where it opens its connection.
            string response = context.Response.Output.ToString();
            // The failure is written into the response as text rather than thrown, so the test
            // checks its type name and message there.
            Assert.Contains("FaultException`1[SourceCode.Forms.Controls.Web.ControlPack.Service.FrameWork.Failure]", response);
            Assert.Contains("Unable to connect to localhost:5252.", response);
        }
    }
}
