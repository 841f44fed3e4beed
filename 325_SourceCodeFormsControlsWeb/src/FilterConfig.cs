/*
 * Sets up the filter configuration control. Its constructor registers the FilterConfig client
 * script, CreateChildControls adds a hidden popup panel, and OnPreRender emits a startup script
 * block. That block assigns localized strings from FilterConfigResources to page-level JavaScript
 * variables with a loc prefix. The class keeps no filter data of its own; the panel and those
 * variables are what it hands to the page. RenderControl adds nothing beyond the base rendering in
 * any state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Properties;

namespace SourceCode.Forms.Controls.Web
{
    public class FilterConfig : BaseControl
    {
        public FilterConfig()
        {
            // Registers the script under the name FilterConfig. The display name is Filter, while
            // the internal name and stylesheet use FilterConfig.
            ControlHelper.HandleExtraPaths(this, new List<string>() { "FilterConfig:SourceCode.Forms.Controls.Web.FilterConfig.JS.FilterConfig.js" }, null, null, null);

            Name = "FilterConfig";
            FriendlyName = "Filter";
            StyleSheetName = "FilterConfig";
        }

        protected override void CreateChildControls()
        {
            // The popup panel is added before base child creation runs.
            CreateFilterNameListPopup();
            base.CreateChildControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Builds a single script block. The opening tag is appended without a newline, so the
            // first assignment shares its line.
            StringBuilder sb = new StringBuilder();
            sb.Append("<script>");
            // Each value goes through EscJSResVal and is wrapped in single quotes, so a resource
            // containing a quote or backslash stays inside its literal; for example, the text
            // Don't is written as 'Don\'t'. The assignments carry no var, so in non-strict script
            // they become page globals.
            sb.AppendLine("locOk ='" + EscJSResVal(FilterConfigResources.Ok) + "';");
            sb.AppendLine("locCancel ='" + EscJSResVal(FilterConfigResources.Cancel) + "';");
            sb.AppendLine("locConfigureFilter ='" + EscJSResVal(FilterConfigResources.ConfigureFilter) + "';");
            sb.AppendLine("locAddNewFilter ='" + EscJSResVal(FilterConfigResources.AddNewFilter) + "';");
            sb.AppendLine("locEditNewFilter ='" + EscJSResVal(FilterConfigResources.EditNewFilter) + "';");
            sb.AppendLine("locAddFilterDetail ='" + EscJSResVal(FilterConfigResources.AddFilterDetail) + "';");
            sb.AppendLine("locEditFilterDetail ='" + EscJSResVal(FilterConfigResources.EditFilterDetail) + "';");
            sb.AppendLine("locConfirmation ='" + EscJSResVal(FilterConfigResources.Confirmation) + "';");
            sb.AppendLine("locWarning ='" + EscJSResVal(FilterConfigResources.Warning) + "';");
            sb.AppendLine("locNewFilterDelete ='" + EscJSResVal(FilterConfigResources.NewFilterDelete) + "';");
            sb.AppendLine("locFilterNameValidation ='" + EscJSResVal(FilterConfigResources.FilterNameValidation) + "';");
            sb.AppendLine("locFilterDetailDelete ='" + EscJSResVal(FilterConfigResources.FilterDetailDelete) + "';");
            sb.AppendLine("locFilterValueValidation ='" + EscJSResVal(FilterConfigResources.FilterValueValidation) + "';");
            sb.AppendLine("locAdd ='" + EscJSResVal(FilterConfigResources.Add) + "';");
            sb.AppendLine("locAddFilterName ='" + EscJSResVal(FilterConfigResources.AddFilterName) + "';");
            sb.AppendLine("locEdit ='" + EscJSResVal(FilterConfigResources.Edit) + "';");
            sb.AppendLine("locEditFilterName ='" + EscJSResVal(FilterConfigResources.EditFilterName) + "';");
            sb.AppendLine("locRemove ='" + EscJSResVal(FilterConfigResources.Remove) + "';");
            sb.AppendLine("locRemoveFilterName ='" + EscJSResVal(FilterConfigResources.RemoveFilterName) + "';");
            sb.AppendLine("locDefault ='" + EscJSResVal(FilterConfigResources.Default) + "';");
            sb.AppendLine("locDefaultFilterName ='" + EscJSResVal(FilterConfigResources.DefaultFilterName) + "';");
            sb.AppendLine("locFilterNameHead ='" + EscJSResVal(FilterConfigResources.FilterNameHead) + "';");
            sb.AppendLine("locDefaultHead ='" + EscJSResVal(FilterConfigResources.DefaultHead) + "';");
            sb.AppendLine("locLogicalHead ='" + EscJSResVal(FilterConfigResources.LogicalHead) + "';");
            sb.AppendLine("locFieldHead ='" + EscJSResVal(FilterConfigResources.FieldHead) + "';");
            sb.AppendLine("locOperatorHead ='" + EscJSResVal(FilterConfigResources.OperatorHead) + "';");
            sb.AppendLine("locValueHead ='" + EscJSResVal(FilterConfigResources.ValueHead) + "';");
            sb.AppendLine("locSwitchToAdvancedFilter ='" + EscJSResVal(FilterConfigResources.SwitchToAdvancedFilter) + "';");
            sb.AppendLine("locSwitchToAdvancedFilterDesc ='" + EscJSResVal(FilterConfigResources.SwitchToAdvancedFilterDesc) + "';");
            sb.AppendLine("locAddFilter ='" + EscJSResVal(FilterConfigResources.AddFilter) + "';");
            sb.AppendLine("locEditFilter ='" + EscJSResVal(FilterConfigResources.EditFilter) + "';");
            sb.AppendLine("locRemoveFilter ='" + EscJSResVal(FilterConfigResources.RemoveFilter) + "';");
            sb.AppendLine("locSwitchToSimpleFilter ='" + EscJSResVal(FilterConfigResources.SwitchToSimpleFilter) + "';");
            sb.AppendLine("locSwitchToSimpleFilterDesc ='" + EscJSResVal(FilterConfigResources.SwitchToSimpleFilterDesc) + "';");
            sb.AppendLine("locConfigure ='" + EscJSResVal(FilterConfigResources.Configure) + "';");
            sb.AppendLine("locConfigureDesc ='" + EscJSResVal(FilterConfigResources.ConfigureDesc) + "';");

            sb.Append("</script>");
            // RegisterStartupScript keys the block by page type and "LocaleResources", and a later
            // registration with the same key is ignored. Only the first FilterConfig on a page
            // emits the strings, and the block is written near the end of the form.
            Page.ClientScript.RegisterStartupScript(Page.GetType(), "LocaleResources", sb.ToString());
            // The base pre-render runs after the script has been registered.
            base.OnPreRender(e);
        }
        
        public override void RenderControl(HtmlTextWriter writer)
        {
            base.RenderControl(writer);
            if ((State == ControlState.Design) || (State == ControlState.DesignReadOnly))
            {
            }
        }

        private void CreateFilterNameListPopup()
        {
            // The panel id is the fixed literal listFilterNamePopup rather than one built from
            // ControlID, and the panel starts hidden.
            var listFilterNamePopup = new PanelInternal();
            listFilterNamePopup.ControlID = "listFilterNamePopup";
            listFilterNamePopup.Style.Add("display", "none");
            Controls.Add(listFilterNamePopup);
        }

        /// <summary>
        /// Each resource text is JavaScript-string-encoded before it is placed between the single quotes.
        /// </summary>
        private string EscJSResVal(string val)
        {
            // JavaScriptStringEncode returns an empty string for null, so a missing resource text
            // ends up as ''.
            return HttpUtility.JavaScriptStringEncode(val);
        }

    }
}
