/*
 * Renders shared web controls and applies the style builder without any request or page, then
 * checks the markup and the date formats. Render writes a control to a string, and each test
 * builds its control directly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Client.Styling;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using Xunit;
using StyleCollection = SourceCode.Forms.Client.Styling.StyleCollection;
using Label = System.Web.UI.WebControls.Label;

namespace SourceCode.Forms.Controls.Tests
{
    public class ControlRenderingTests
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

        [Fact]
        public void DropDownRendersItsOptionsUnderTheAssignedId()
        {
            // ControlID sets both the name and the id of the select.
            DropDownListInternal dropDown = new DropDownListInternal { ControlID = "Country" };
            dropDown.Items.Add(new ListItem("South Africa", "ZA"));

            string html = Render(dropDown);

            Assert.Contains("name=\"Country\"", html);
            Assert.Contains("id=\"Country\"", html);
            Assert.Contains("<option value=\"ZA\">South Africa</option>", html);
        }

        [Fact]
        public void StyledDropDownRendersEncodedWatermarkWrapperInsteadOfOptions()
        {
            // With true, the two-argument form draws a styled wrapper instead of a select. The
            // watermark "<Pick>" is encoded, and the disabled class and the encoded CssClass
            // follow the watermark class.
            DropDownListInternal dropDown = new DropDownListInternal(true, "<Pick>") { ControlID = "Country", CssClass = "a&b", Enabled = false };
            dropDown.Items.Add(new ListItem("South Africa", "ZA"));

            string html = Render(dropDown);

            Assert.StartsWith("<div class=\"input-control select-box dropdown-box watermark disabled a&amp;b\"", html);
            Assert.Contains("<span class=\"styling-font\">&lt;Pick&gt;</span>", html);
            Assert.DoesNotContain("<option", html);
            // Without a watermark text the wrapper carries no watermark class.
            Assert.DoesNotContain("watermark", Render(new DropDownListInternal(true, "")));
        }

        [Fact]
        public void StyleDefinitionIsWrittenOnTheRenderedControl()
        {
            // The first style is named Header and the second is unnamed; only the unnamed one is
            // applied.
            StyleCollection styles = StyleCollection.FromXml("<Styles><Style><Name>Header</Name><BackgroundColor>red</BackgroundColor></Style>"
                + "<Style><Font><Weight>bold</Weight></Font><TextAlign>center</TextAlign><BackgroundColor>#fff\"x</BackgroundColor></Style></Styles>");
            Label label = new Label { Text = "Name" };

            // Each Do flag turns on one group of styles: fonts, text alignment and background.
            new WebStyleBuilder { DoFonts = true, DoTextAlign = true, DoBackground = true }.SetStyles(styles, label);
            string html = Render(label);

            Assert.Contains("font-weight:Bold", html);
            Assert.Contains("text-align:center", html);
            // The named style is skipped, and the value of the unnamed one is attribute-encoded.
            Assert.DoesNotContain("red", html);
            // The quote in the value becomes &quot;, and its ampersand is encoded again when
            // written, giving &amp;quot;.
            Assert.Contains("background-color:#fff&amp;quot;x", html);
        }

        [Fact]
        public void DateFormatComesFromTheDefaultStyleAndRejectsNonDateFormats()
        {
            WebStyleBuilder builder = new WebStyleBuilder();
            DateTime date = new DateTime(2024, 3, 9, 14, 5, 0);

            // DDDD gives the full day name and YYYY the year; 9 March 2024 is a Saturday, hence
            // "Saturday 2024".
            Assert.Equal("Saturday 2024", builder.ApplyDateFormat(CultureInfo.InvariantCulture, "DDDD YYYY", "Date", date));
            // "s" gives 2024-03-09T14:05:00, and its first ten characters match the style's
            // yyyy-MM-dd format.
            Assert.Equal(date.ToString("s", CultureInfo.InvariantCulture).Substring(0, 10),
                builder.ApplyDateFormat(StyleCollection.FromXml("<Styles><Style><Format Type=\"Date\" Culture=\"en-US\">yyyy-MM-dd</Format></Style></Styles>"), "Date", date));
            // A Number format applied to a Date value raises FormatException.
            Assert.Throws<FormatException>(() => builder.ApplyDateFormat(StyleCollection.FromXml("<Styles><Style><Format Type=\"Number\">0.00</Format></Style></Styles>"), "Date", date));
        }
    }
}
