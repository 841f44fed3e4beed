/*
 * Fills a name dialog used for either a smart object property or a method parameter, chosen by the
 * request's query string. Page_Load finds the label, textbox and hidden type field through the
 * panel, then sets the label, the prefilled name, the stored type and the watermark.
 */
using System;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.SmartObjects
{
    [ValidateAntiXSRFToken]
    public class PropParamDialog : System.Web.UI.Page
    {
        protected Web.Controls.Panel PropertyParameterDialogPanel;
        protected Web.Controls.FormField PropParamNameFF;
        protected Web.Controls.Input.Textbox PropParamName;
        protected Web.Controls.Input.HiddenField PropParamType;

        protected void Page_Load(object sender, EventArgs e)
        {
            // These locals shadow the same-named fields. If FindControl does not find an ID, it
            // returns null and the assignments below throw.
            var PropParamNameFF = (Web.Controls.FormField)PropertyParameterDialogPanel.FindControl("PropParamNameFF");

            if (Request.QueryString["type"] != null && Request.QueryString["type"] == "parameter")
            {
                PropParamNameFF.Text = (string)GetLocalResourceObject("SmartObjectParameterNameLabel");
            }
            else
            {
                PropParamNameFF.Text = (string)GetLocalResourceObject("SmartObjectPropertyNameLabel");
            }

            var PropParamName = (Web.Controls.Input.Textbox)PropParamNameFF.FindControl("PropParamName");
            var PropParamType = (Web.Controls.Input.HiddenField)PropParamNameFF.FindControl("PropParamType");

            PropParamName.Value = Request.QueryString["name"] != null && Request.QueryString["name"] != "" ? Request.QueryString["name"] : "";
            // Only an exact "parameter" switches the label and watermark. A missing or empty type
            // is stored as "prop", while any other value, such as "Parameter", is stored unchanged
            // but shown as a property.
            PropParamType.Value = Request.QueryString["type"] != null && Request.QueryString["type"] != "" ? Request.QueryString["type"] : "prop";

            if (Request.QueryString["type"] != null && Request.QueryString["type"] == "parameter")
            {
                PropParamName.Watermark = Resources.Wizard.ObjectNameWatermarkTextSmartObjectMethodParameterText;
            }
            else
            {
                PropParamName.Watermark = Resources.Wizard.ObjectNameWatermarkTextSmartObjectPropertyText;
            }
        }
    }
}
