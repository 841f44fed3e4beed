/*
 * On each load, picks the posted form fields or the query string by HTTP method, and fills two
 * hidden fields with culture and time zone data unless the caller says styles are already loaded.
 * The protected fields are the page's control references, and only the two hidden fields are
 * written here.
 */
#region Using Directives
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI.HtmlControls;

using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;
#endregion

namespace SourceCode.Forms.StyleBuilder
{
    [ValidateAntiXSRFToken]
    public class ConditionalFormattingDialog : System.Web.UI.Page
    {
        protected HiddenField ConditionalFormattingCulturesXml;
        protected HiddenField ConditionalFormattingCurrentCulture;
        protected Grid conditionalFormattingGrid;
        protected ToolbarGroup conditionalFormattingToolbarGroup;
        protected Toolbar conditionalFormattingToolbar;
        protected ToolbarButton conditionalFormattingAdd;
        protected ToolbarDivider ToolbarDivider2;
        protected ToolbarButton conditionalFormattingEditCondition;
        protected ToolbarDivider ToolbarDivider3;
        protected ToolbarButton conditionalFormattingEditStyle;
        protected ToolbarDivider ToolbarDivider1;
        protected ToolbarButton conditionalFormattingDelete;
        protected ToolbarDivider ToolbarDivider4;
        protected ToolbarButton conditionalFormattingMoveUp;
        protected ToolbarDivider ToolbarDivider5;
        protected ToolbarButton conditionalFormattingMoveDown;
        protected ToolbarDivider ToolbarDivider6;
        protected PaneContainer StyleBuilderConditionsPaneContainer;
        protected Pane StyleBuilderConditionsPaneTop;
        protected Web.Controls.Panel StyleBuilderConditionsPanelTop;
        protected FormField conditionalStyleNameFormField;
        protected Textbox conditionalStyleName;
        protected Pane StyleBuilderConditionsPaneBottom;

        /// <summary>
        /// Reads the "StylesAlreadyLoaded" flag from whichever collection the request method
        /// supplies, so the flag can arrive either posted or in the URL.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Define the Request
            NameValueCollection Request = null;
            // POST reads form fields and GET reads the query string.
            switch (this.Request.HttpMethod)
            {
                case "POST":
                    Request = this.Request.Form;
                    break;
                case "GET":
                    Request = this.Request.QueryString;
                    break;
            }

            // The comparison is exact and case-sensitive, so a missing value, "True" or "1" all
            // count as not loaded, and the culture data is fetched and written again.
            if (Request["StylesAlreadyLoaded"] != "true")
            {
                StyleHelper styleHelper = new StyleHelper();
                // StyleHelper builds the cultures and time zone string, and the hidden field
                // carries it to the page unchanged.
                ConditionalFormattingCulturesXml.Value = styleHelper.GetCulturesAndTimeZoneInfo();
                // The current request culture's name, such as "en-US", lets the page know which
                // culture to start from.
                ConditionalFormattingCurrentCulture.Value = CultureInfo.CurrentCulture.Name;
            }
        }       
    }
}
