using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SourceCode.Forms.Management;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;
using System.Web.Script.Serialization;
using System.Text;
using System.Web.Hosting;
using System.Web.Optimization;

namespace SourceCode.Forms.StyleBuilder
{
    [Controls.Web.SDK.Attributes.ValidateAntiXSRFToken]
    public partial class StyleBuilderDialog : System.Web.UI.Page
    {
        StringBuilder dynamicCss = new StringBuilder();

        protected void Page_Load(object sender, EventArgs e)
        {
            NameValueCollection requestParameters = null;

            //detect http request method
            string httpMethod = Request.HttpMethod;
            // A POST reads its parameters from the form body, and a GET reads them from the query
            // string.
            switch (httpMethod)
            {
                case "POST":
                    requestParameters = Request.Form;
                    break;
                case "GET":
                    requestParameters = Request.QueryString;
                    break;
            }

            // Only set culture once when page loads for the first time, otherwise it sets itself to the value of the last click of button (which would be something from a ddl menu)
            if (requestParameters["StylesAlreadyLoaded"] != "true")
            {
                // Backlog Item 22904 - Getting the Culture & Time Zone dictionary on client side instead from server side
                StyleHelper styleHelper = new StyleHelper();
                // The culture and time zone data is filled in only on first load.
                culturesXml.Value = styleHelper.GetCulturesAndTimeZoneInfo();
                currentCulture.Value = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            }

            // Font Family Options
            FontExplorer fontExplorer = ConnectionClass.GetFormsManager().GetFonts();
            StringBuilder fontFamilyOptions = new StringBuilder();
            // Initialize Javascript Serializer
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            // The placeholders are the style class, the font family sent as the value, and the
            // display name. Each is HTML-encoded before it is inserted.
            string fontOptionTemplate = "<option class=\"has-style-metadata {0}\" value=\"{1}\">{2}</option>";

            // Bug 101920 : Font Family support in style builder after implementation of Custom fonts
            // Unchanged go on top of list
            fontFamilyOptions.AppendFormat(@"<option class="""" value=""{0}"">{1}</option>", "unchanged", string.Empty);

            System.Text.StringBuilder cssForTimesFont = new StringBuilder();
            cssForTimesFont.Append(@"<style type=""text/css"" id=""font-styles"">");
            // Supporting custom fonts
            foreach (Font currentFont in fontExplorer.Fonts)
            {
                // The class is "font-name-" plus the CSS-encoded font name, and it must match the
                // option class below so that each option shows in its own font.
                var classNameWithFontFamily = "font-name-" + StringUtilities.CssEncode(currentFont.Name);
                // The doubled braces produce literal CSS braces around the font-family rule for
                // each font.
                cssForTimesFont.AppendFormat(".{0} {{font-family:{1};}} \n", classNameWithFontFamily, currentFont.FontFamily);

                // Encoding value passed in to FontFamily Option html
                fontFamilyOptions.AppendFormat(fontOptionTemplate, Context.Server.HtmlEncode(classNameWithFontFamily), Context.Server.HtmlEncode(currentFont.FontFamily), Context.Server.HtmlEncode(currentFont.Name));
            }
            cssForTimesFont.Append("</style>");

            // The style block is added after the existing page controls, so it renders after the
            // markup the page already holds.
            this.Controls.Add(new LiteralControl(cssForTimesFont.ToString()));
            // The options travel as one HTML string in a hidden field rather than as server-side
            // list items.
            styleBuilderFontFamilyOptions.Value = fontFamilyOptions.ToString();
        }
    }
}
