/*
 * Renders the issue tracking configuration popup as one panel of labelled form fields. A
 * SmartObject lookup comes first, followed by four method sections: get test cases, pass a test
 * case, fail a test case, and log an issue. Each method section holds a method dropdown, a "..."
 * anchor button and one or more nested fields with property dropdowns. All controls are built
 * fresh on each RenderControl call and written straight to the writer. Nothing here fills the
 * dropdowns, reads posted values or keeps state between calls.
 */
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls;
using DropDownListInternal = SourceCode.Forms.Web.Controls.DropDownListInternal;
using SourceCode.QA.SmartFormsTester.Helpers;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.QA.SmartFormsTester.Popups.Configs.IssueTracking
{
    /// <summary>
    /// This class only overrides rendering and has no fields of its own.
    /// </summary>
    internal class IssueTracking : PropertyConfigurationBase
    {
        public IssueTracking() { }

        #region Public Methods
        /// <summary>
        /// Each section's top field is added to the panel as soon as it is created, which fixes the
        /// panel order: SmartObject, get test cases, pass, fail, log. Most of the remaining
        /// children are attached in the block near the end. base.RenderControl is never called, so
        /// only the panel's markup is produced.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            PanelInternal panel = new PanelInternal() { ControlID = $"SmartFormsTesterIssueTrackingPopup", CssClass = "smartforms-tester-issue-tracking-config" };
            panel.Attributes.Add("style", $"overflow:hidden");

            // Every field here and below uses the thin label width. The SmartObject lookup is
            // placed inside this field near the end.
            FormField smoField = new FormField() { ID = "SFTester_SmOLookupField", Disabled = false, Text = "SmartObject:", LabelWidth = FormField.LabelWidths.Thin };
            panel.Controls.Add(smoField);

            LookupBox smoLookup = new LookupBox() { ID = "SFTester_SmOLookup", ButtonID = "SFTester_SmOLookupButton", Display = true};
            smoLookup.CssClass = "smartforms-tester-issue-tracking-config-smo-lookup";

            #region Get Test Cases Method

            // Only the four top-level method fields get AlternateCssClass issue-tracking-field;
            // the nested property fields do not.
            FormField methodField = new FormField() { ID = "SFTester_GetTestCasesMethodLookupField", Disabled = false, Text = "Get Test Cases Method:", LabelWidth = FormField.LabelWidths.Thin, AlternateCssClass = "issue-tracking-field" };
            panel.Controls.Add(methodField);

            // Every dropdown starts disabled and without items. Each carries the shared
            // smartforms-tester-issue-tracking-config-dropdown class plus a role class: list-drop
            // for this method, execute-drop for the pass, fail and log methods, and property-drop
            // for the property pickers.
            DropDownListInternal methodDropDown = new DropDownListInternal() { ID = "SFTester_GetTestCasesMethodDropdown", Enabled = false,
                                                            CssClass = "smartforms-tester-issue-tracking-config-method-dropdown smartforms-tester-issue-tracking-config-dropdown list-drop" }; 
            
            // The "..." anchor uses href javascript:void(0), so a click does not navigate, and its
            // id is set as a raw attribute. The pass, fail and log buttons repeat this pattern,
            // each with its own id.
            HtmlGenericControlInternal methodConfigButton = new HtmlGenericControlInternal() { TagName = "a", InnerText = "..." };
            methodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            methodConfigButton.Attributes.Add("href", "javascript:void(0);");
            methodConfigButton.Attributes.Add("id", $"SFTester_MethodConfigButton");
            methodConfigButton.Attributes.Add("style", $"display:absolute;right:0px;width:18px;height:18px;text-align:center");

            // The get test cases section has two property pickers, Identifier and Description.
            // Unlike the other sections, these dropdowns are attached to their fields immediately.
            FormField methodIDField = new FormField() { ID = "SFTester_GetTestCasesMethodIDLookupField", Disabled = false, Text = "Identifier:", LabelWidth = FormField.LabelWidths.Thin };
            DropDownListInternal methodIDDropDown = new DropDownListInternal() { ID = "SFTester_GetTestCasesIDDropdown", Enabled = false,
                                                                CssClass = "smartforms-tester-issue-tracking-config-method-id-dropdown smartforms-tester-issue-tracking-config-dropdown property-drop" };
            methodIDField.Controls.Add(methodIDDropDown);

            FormField methodNameField = new FormField() { ID = "SFTester_GetTestCasesMethodDescLookupField", Disabled = false, Text = "Description:", LabelWidth = FormField.LabelWidths.Thin };
            DropDownListInternal methodNameDropDown = new DropDownListInternal()
            {
                ID = "SFTester_GetTestCasesDescDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-issue-tracking-config-method-description-dropdown smartforms-tester-issue-tracking-config-dropdown property-drop"
            };
            methodNameField.Controls.Add(methodNameDropDown);
            #endregion

            #region Pass Test Case Method

            // The pass and fail sections each have only an Identifier picker, attached in the
            // block near the end.
            FormField passMethodField = new FormField() { ID = "SFTester_PassTestCaseMethodLookupField", Disabled = false, Text = "Pass Test Case Method:", LabelWidth = FormField.LabelWidths.Thin, AlternateCssClass = "issue-tracking-field" };
            panel.Controls.Add(passMethodField);

            DropDownListInternal passMethodDropDown = new DropDownListInternal()
            { ID = "SFTester_PassTestCaseMethodDropdown", Enabled = false,
                CssClass = "smartforms-tester-issue-tracking-config-pass-method-dropdown smartforms-tester-issue-tracking-config-dropdown execute-drop" };

            HtmlGenericControlInternal passMethodConfigButton = new HtmlGenericControlInternal() { TagName = "a", InnerText = "..." };
            passMethodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            passMethodConfigButton.Attributes.Add("href", "javascript:void(0);");
            passMethodConfigButton.Attributes.Add("id", $"SFTester_PassMethodConfigButton");
            passMethodConfigButton.Attributes.Add("style", $"display:absolute;right:0px;width:18px;height:18px;text-align:center");

            FormField passMethodIDField = new FormField() { ID = "SFTester_PassTestCaseIdentifierLookupField", Disabled = false, Text = "Identifier:", LabelWidth = FormField.LabelWidths.Thin };
            DropDownListInternal passMethodIDDropDown = new DropDownListInternal()
            { ID = "SFTester_PassTestCaseIDDropdown", Enabled = false,
                CssClass = "smartforms-tester-issue-tracking-config-pass-id-dropdown smartforms-tester-issue-tracking-config-dropdown property-drop" };
            #endregion

            #region Fail Test Case Method

            FormField failMethodField = new FormField() { ID = "SFTester_FailTestCaseMethodLookupField", Disabled = false, Text = "Fail Test Case Method:", LabelWidth = FormField.LabelWidths.Thin, AlternateCssClass = "issue-tracking-field" };
            panel.Controls.Add(failMethodField);

            DropDownListInternal failMethodDropDown = new DropDownListInternal()
            {
                ID = "SFTester_FailTestCaseMethodDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-issue-tracking-config-fail-method-dropdown smartforms-tester-issue-tracking-config-dropdown execute-drop"
            };

            HtmlGenericControlInternal failMethodConfigButton = new HtmlGenericControlInternal() { TagName = "a", InnerText = "..." };
            failMethodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            failMethodConfigButton.Attributes.Add("href", "javascript:void(0);");
            failMethodConfigButton.Attributes.Add("id", $"SFTester_FailMethodConfigButton");
            failMethodConfigButton.Attributes.Add("style", $"display:absolute;right:0px;width:18px;height:18px;text-align:center");

            FormField failMethodIDField = new FormField() { ID = "SFTester_FailTestCaseIdentifierLookupField", Disabled = false, Text = "Identifier:", LabelWidth = FormField.LabelWidths.Thin };
            DropDownListInternal failMethodIDDropDown = new DropDownListInternal()
            {
                ID = "SFTester_FailTestCaseIDDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-issue-tracking-config-fail-id-dropdown smartforms-tester-issue-tracking-config-dropdown property-drop"
            };
            #endregion

            #region Log Method

            // The log section has four property pickers: Title, Description, Link and Attachment.
            FormField logMethodField = new FormField() { ID = "SFTester_LogMethodLookupField", Disabled = false, Text = "Log Issue Method:", LabelWidth = FormField.LabelWidths.Thin, AlternateCssClass = "issue-tracking-field" };
            panel.Controls.Add(logMethodField);

            DropDownListInternal logMethodDropDown = new DropDownListInternal()
            {
                ID = "SFTester_LogMethodDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-issue-tracking-config-log-method-dropdown smartforms-tester-issue-tracking-config-dropdown execute-drop"
            };

            HtmlGenericControlInternal logMethodConfigButton = new HtmlGenericControlInternal() { TagName = "a", InnerText = "..." };
            logMethodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            logMethodConfigButton.Attributes.Add("href", "javascript:void(0);");
            logMethodConfigButton.Attributes.Add("id", $"SFTester_LogMethodConfigButton");
            logMethodConfigButton.Attributes.Add("style", $"display:absolute;right:0px;width:18px;height:18px;text-align:center");

            FormField logTitleField = new FormField() { ID = "SFTester_LogTitleLookupField", Disabled = false, Text = "Title:", LabelWidth = FormField.LabelWidths.Thin };
            DropDownListInternal logTitleDropDown = new DropDownListInternal()
            {
                ID = "SFTester_LogTitleDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-issue-tracking-config-log-title-dropdown smartforms-tester-issue-tracking-config-dropdown property-drop",
            };

            FormField logDescriptionField = new FormField() { ID = "SFTester_LogDescriptionLookupField", Disabled = false, Text = "Description:", LabelWidth = FormField.LabelWidths.Thin };
            DropDownListInternal logDescriptionDropDown = new DropDownListInternal()
            {
                ID = "SFTester_LogDescriptionDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-issue-tracking-config-log-description-dropdown smartforms-tester-issue-tracking-config-dropdown property-drop"
            };

            FormField logLinkField = new FormField() { ID = "SFTester_LogLinkLookupField", Disabled = false, Text = "Link:", LabelWidth = FormField.LabelWidths.Thin };
            DropDownListInternal logLinkDropDown = new DropDownListInternal()
            {
                ID = "SFTester_LogLinkDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-issue-tracking-config-log-link-dropdown smartforms-tester-issue-tracking-config-dropdown property-drop"
            };

            FormField logAttachField = new FormField() { ID = "SFTester_LogAttachmentLookupField", Disabled = false, Text = "Attachment:", LabelWidth = FormField.LabelWidths.Thin };
            DropDownListInternal logAttachDropDown = new DropDownListInternal()
            {
                ID = "SFTester_LogAttachmentDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-issue-tracking-config-log-attachment-dropdown smartforms-tester-issue-tracking-config-dropdown property-drop"
            };

            #endregion

            //add smartobject lookup to SmO field
            smoField.Controls.Add(smoLookup);

            //add GetTestCases method lookup to method field
            methodField.Controls.Add(methodDropDown);
            // Order of addition sets render order inside the field: the method dropdown, then the
            // button, then the nested Identifier and Description fields.
            methodField.Controls.Add(methodConfigButton);
            methodField.Controls.Add(methodIDField);
            methodField.Controls.Add(methodNameField);

            //add pass test case method input to field
            passMethodField.Controls.Add(passMethodDropDown);
            passMethodField.Controls.Add(passMethodConfigButton);
            passMethodField.Controls.Add(passMethodIDField);
            // The identifier dropdown sits in its own field, and that field sits inside the pass
            // method field, giving two levels of nesting. The fail section below is built the same
            // way.
            passMethodIDField.Controls.Add(passMethodIDDropDown);

            //add fail test case input to field
            failMethodField.Controls.Add(failMethodDropDown);
            failMethodField.Controls.Add(failMethodConfigButton);
            failMethodField.Controls.Add(failMethodIDField);
            failMethodIDField.Controls.Add(failMethodIDDropDown);

            //add log defect method
            logMethodField.Controls.Add(logMethodDropDown);
            // The log method field ends up holding its dropdown, its button, and then the Title,
            // Description, Link and Attachment fields, each wrapping one dropdown.
            logMethodField.Controls.Add(logMethodConfigButton);
            logMethodField.Controls.Add(logTitleField);
            logTitleField.Controls.Add(logTitleDropDown);
            logMethodField.Controls.Add(logDescriptionField);
            logDescriptionField.Controls.Add(logDescriptionDropDown);
            logMethodField.Controls.Add(logLinkField);
            logLinkField.Controls.Add(logLinkDropDown);
            logMethodField.Controls.Add(logAttachField);
            logAttachField.Controls.Add(logAttachDropDown);

            // Writes the finished tree to the supplied writer. Every control is local to this
            // call, so nothing carries over to the next one.
            panel.RenderControl(writer);
        }
        #endregion
    }
}
