/*
 * Checks several forms web controls and the image store request, one case each: a bucket-width
 * grid with row numbering, the internal drop-down list, option elements, and reading image sizes
 * from query parameters. Controls are built in code and rendered through the same Render helper as
 * the other test classes.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.ControlPack;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;
using Xunit;

namespace SourceCode.Forms.Controls.Tests
{
    /// <summary>
    /// The forms web controls (292) and the control pack's image store request (286), as pages and
    /// handlers use them.
    /// </summary>
    public class WebControlsMendTests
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
        public void BucketWidthGridWithRowNumberingRenders()
        {
            Grid grid = new Grid { ID = "G1", UseBucketWidth = true, RowNumbering = true };
            grid.Columns.Add(new GridColumn("Name", "name", "50%"));
            // The second column has an empty width, which the bucket-width layout must accept
            // while still rendering row numbering.
            grid.Columns.Add(new GridColumn("Age", "age", ""));

            Assert.Contains("with-rownumbering", Render(grid));
        }

        [Fact]
        public void DropDownListInternalRendersItsOptions()
        {
            var list = new SourceCode.Forms.Web.Controls.DropDownListInternal { ControlID = "D1" };
            list.Items.Add(new ListItem("United States", "us"));

            string html = Render(list);

            Assert.Contains("<select", html);
            Assert.Contains("value=\"us\"", html);
        }

        [Fact]
        public void OptionWithoutLabelShowsItsValue()
        {
            // A null label leaves out the label attribute and shows the value as the option's
            // text.
            string html = Render(new Option("o1", null, "us"));

            Assert.Contains(">us</option>", html);
            Assert.DoesNotContain("label=", html);
        }

        [Fact]
        public void DisabledOptionSelectRendersDisabledInput()
        {
            string html = Render(new OptionSelect("o1", "One", "", "1", "g", false, true));

            Assert.Contains("disabled=\"disabled\"", html);
        }

        [Fact]
        public void ImageStoreRequestTakesSizesFromTheQueryString()
        {
            SmartObjectImageStoreRequest request = new SmartObjectImageStoreRequest();
            // desiredWidth and desiredHeight are parsed into decimals, and Region is kept in
            // smartObjectParams under its own name.
            request.SetParameters(new NameValueCollection { { "desiredWidth", "16" }, { "desiredHeight", "24" }, { "Region", "EU" } });

            Assert.Equal(16m, request.desiredWidth);
            Assert.Equal(24m, request.desiredHeight);
            Assert.Equal("EU", request.smartObjectParams["Region"]);
        }
    }
}
