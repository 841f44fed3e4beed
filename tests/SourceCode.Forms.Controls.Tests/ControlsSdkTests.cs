/*
 * Exercises SDK controls made inside a throwaway request, and the bundle ordering that decides the
 * order in which scripts load. Create forces the resource handler's instance to exist, then runs
 * the factory while a request is current and always clears that request afterwards. Render writes
 * the control out with no request current. The bundle tests work on BundleOrdering's static
 * ordered list, so the class sits in the shared "BundleOrdering" collection and xUnit never runs
 * it at the same time as the other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.UI;
using SourceCode.Forms.Client.Styling;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.ControlPack;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
using Xunit;
using StyleCollection = SourceCode.Forms.Client.Styling.StyleCollection;

namespace SourceCode.Forms.Controls.Tests
{
    [Collection("BundleOrdering")]
    public class ControlsSdkTests
    {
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

        /// <summary>
        /// The SDK controls keep their per-request resource lists in the request's items, so they are made within a
        /// request; the configuration (the resource handler's settings, the page a control renders in) is read outside it.
        /// </summary>
        private static T Create<T>(Func<T> create)
        {
            // Reading Instance here creates the handler before any request is current.
            Assert.NotNull(ControlResourceHandler.Instance);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            try
            {
                return create();
            }
            finally
            {
                // Reset in finally, so the request is cleared even when the factory throws.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void SliderRendersItsRangeAsJsonOptionsAndStartsAtTheMinimum()
        {
            // No state is set, so the class carries designtime; the textbox and aria-valuenow both
            // start at the minimum, 5.
            Slider slider = Create(() => new Slider { ID = "s1", MinValue = 5, MaxValue = 50 });
            ((IControl)slider).Styles = StyleCollection.FromXml("<Styles><Style IsDefault=\"True\" /></Styles>");

            string html = Render(slider);

            Assert.StartsWith("<div id=\"s1\" name=\"Slider\" class=\"SFC SourceCode-Forms-Controls-Web-Slider designtime\"", html);
            Assert.Contains("data-options=\"{&quot;minValue&quot;:5,&quot;maxValue&quot;:50,&quot;style&quot;:", html);
            Assert.Contains("<input class=\"ajax__slider_textbox \" id=\"s1_Slider\" type=\"text\" size=\"0\" tabindex=\"-1\" value=\"5\"", html);
            Assert.Contains("<div id=\"s1_AccessibilityLabel\" style=\"display:none\">Slider</div>", html);
            Assert.Contains("role=\"slider\" aria-valuemin=\"5\" aria-valuemax=\"50\" aria-valuenow=\"5\" aria-labelledby=\"s1_AccessibilityLabel\"", html);
        }

        [Fact]
        public void RadioButtonRendersItsInputRadioInTheGroupOfItsControl()
        {
            // With Group "g", the wrapper's name is the ID plus _g_control, the input's name is
            // the ID plus _g, and its id is the ID plus _radio.
            RadioButton radio = Create(() => new RadioButton { ID = "0f8fad5b-d9cb-469f-a165-70867728950e", Text = "Yes", Group = "g", Value = "y" });
            ((IControl)radio).Styles = StyleCollection.FromXml("<Styles><Style IsDefault=\"True\" /></Styles>");

            string html = Render(radio);

            Assert.Contains("name=\"0f8fad5b-d9cb-469f-a165-70867728950e_g_control\"", html);
            Assert.Contains("<input type=\"radio\" id=\"0f8fad5b-d9cb-469f-a165-70867728950e_radio\" class=\"input-control sc rbs\" name=\"0f8fad5b-d9cb-469f-a165-70867728950e_g\" value=\"y\" />", html);
            Assert.Contains("<span class=\"input-control-text\">Yes</span>", html);
        }

        [Fact]
        public void MobileSimulatorShowsItsEncodedNameOnlyOutsideRuntime()
        {
            MobileSimulator designed = Create(() => new MobileSimulator { ID = "sim1", Name = "<Sim>" });
            MobileSimulator running = Create(() => new MobileSimulator { ID = "sim2", Name = "<Sim>", State = ControlState.Runtime });

            // The name attribute encodes only <, while the body text encodes both < and >.
            Assert.Equal("<iframe id=\"sim1\" name=\"&lt;Sim>\" class=\"SFC SourceCode-Forms-Controls-Web-MobileSimulator designtime\">&lt;Sim&gt;</iframe>", Render(designed));
            Assert.EndsWith("></iframe>", Render(running));
            // Runtime writes no name text inside the frame.
            Assert.DoesNotContain("Sim&gt;", Render(running));
        }

        [Fact]
        public void UnitPropertyIsReadTheSameWhateverTheRequestCulture()
        {
            Button button = Create(() => new Button());
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma as the decimal separator, so culture-bound parsing of
            // "1.5em" would give a different result.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                ((IControl)button).PropertiesValues = new Dictionary<string, string> { { "Width", "1.5em" } };
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // The width must equal the invariant parse, which shows that assigning
            // PropertiesValues ignores the thread's culture.
            Assert.Equal(System.Web.UI.WebControls.Unit.Parse("1.5em", CultureInfo.InvariantCulture), button.Width);
        }

        [Fact]
        public void ControlPackBundlesLoadAfterTheBundlesTheyName()
        {
            // LoadOrdering fills the static _orderedList from the bundle attributes found for
            // ListBox.
            BundleOrdering.LoadOrdering(BundleOrdering.GetControlAttributes(typeof(ListBox)));
            List<string> order = BundleOrdering._orderedList;

            // The base bundle comes first, and each pack bundle comes after the bundles it names.
            Assert.Equal("SourceCode.Forms.Controls.Web", order[0]);
            Assert.True(order.IndexOf("SourceCode.Forms.Controls.Web.ControlPack.Common") < order.IndexOf("SourceCode.Forms.Controls.Web.ControlPack.KendoUI"));
            Assert.True(order.IndexOf("SourceCode.Forms.Controls.Web.ControlPack.KendoUI") < order.IndexOf("SourceCode.Forms.Controls.Web.ControlPack.TreeView"));
            Assert.True(order.IndexOf("SourceCode.Forms.Controls.Web.ControlPack.Common") < order.IndexOf("SourceCode.Forms.Controls.Web.ControlPack.ListControls"));
        }

        [Fact]
        public void CyclicBundleOrderIsRejectedWithItsMessage()
        {
            // A loads after B and B loads after A, which forms a cycle.
            var attributes = new List<object>
            {
                new BundleOrderAttribute { BundleName = "A", LoadsAfter = "B" },
                new BundleOrderAttribute { BundleName = "B", LoadsAfter = "A" }
            };

            // The exact message is checked, so any change to its wording fails this test.
            var error = Assert.Throws<InvalidOperationException>(() => BundleOrdering.LoadOrdering(attributes));
            Assert.Equal("Error, cyclic dependency found in the bundle ordering specification.", error.Message);
        }
    }
}
