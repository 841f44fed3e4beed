/*
 * Renders the markup for a users picker. It writes two hidden wrapper panels, each holding a slide
 * panel that instantiates an inner panel through a template. Inside are a pair of radio buttons, a
 * users list, an Add link and a span for typed users. Two hidden textboxes follow: one for the
 * properties XML and one whose text is the URL of an embedded delete icon. Client behaviour comes
 * from UsersComplexConfig.js, which the constructor registers in CodePaths.
 */
using System.Web.UI;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.ControlPack.Common;
using SourceCode.Forms.Web.Controls.Input;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    internal class UsersComplexConfig : ControlPackBasePropertyConfig
    {
        

        /// <summary>
        /// The script is registered under the key "WorkflowInstances", and the control ID is fixed
        /// as "UsersComplexConfig".
        /// </summary>
        public UsersComplexConfig()
        {
            CodePaths.Add("WorkflowInstances", "SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates.JS.UsersComplexConfig.js");
            ID = "UsersComplexConfig";
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            // first and third are the outer wrappers that get rendered. second and fourth are the
            // inner panels placed in them through the slide panels' templates.
            PanelInternal first = new PanelInternal();
            first.ControlID = "UsersConfig_secondPage";
            first.CssClass = "wrapper";
            first.Attributes.Add("MainHeaderUsersConfig", Common.Properties.ReportingCommon.SelectUsers);
         
            PanelInternal second = new PanelInternal();
            second.ControlID = "UsersConfig_secondPageInternal";
            second.CssClass = "wrapper";
          
            PanelInternal third = new PanelInternal();
            third.ControlID = "UsersConfig_thirdPage";
            third.CssClass = "wrapper";
            
            PanelInternal fourth = new PanelInternal();
            fourth.ControlID = "UsersConfig_thirdPageInternal";
            fourth.CssClass = "wrapper";

            Forms.Web.Controls.Panel slideControl = new Forms.Web.Controls.Panel();
            slideControl.Behavior = Forms.Web.Controls.Panel.Behaviors.Slide;
            first.Controls.Add(slideControl);

            Forms.Web.Controls.Panel slideControlContent = new Forms.Web.Controls.Panel();
            slideControlContent.Behavior = Forms.Web.Controls.Panel.Behaviors.Slide;
            third.Controls.Add(slideControlContent);

            // The slide panel receives its content as a template, so second is instantiated inside
            // slideControl rather than added to it directly.
            Forms.Web.Controls.GenericTemplateImplementation secondPageTemplate = new Forms.Web.Controls.GenericTemplateImplementation();
            secondPageTemplate.InstantiateControls.Add(second);
            slideControl.Content = secondPageTemplate;

            Forms.Web.Controls.GenericTemplateImplementation thirdPageTemplate = new Forms.Web.Controls.GenericTemplateImplementation();
            thirdPageTemplate.InstantiateControls.Add(fourth);
            slideControlContent.Content = thirdPageTemplate;
         
            HtmlGenericControlInternal radioContainer = new HtmlGenericControlInternal();
            radioContainer.TagName="div";
            radioContainer.Attributes.Add("class", "sfc-report-header-users-config-select-user-radio-container");

            Forms.Web.Controls.FormField controlField = new Forms.Web.Controls.FormField();
            // Both radio buttons share the Name "workflowchoice", so they form one group. Value
            // "0" means all users and value "1" means selected users.
            RadioButton rd = new RadioButton();
            rd.Value = "0";
            rd.Name = "workflowchoice";
            rd.ID = "checkboxAllUsers";
            rd.Label = Common.Properties.ReportingCommon.AllUsers;

            radioContainer.Controls.Add(rd);
            
            second.Controls.Add(radioContainer);

            HtmlGenericControlInternal radioContainer1 = new HtmlGenericControlInternal();
            radioContainer1.TagName = "div";
            radioContainer1.Attributes.Add("class", "sfc-report-header-users-config-select-user-radio-container");
            RadioButton rd1 = new RadioButton();
            rd1.Value = "1";
            rd1.Name = "workflowchoice";
            rd1.ID = "checkboxAllUsers1";
            rd1.Label = Common.Properties.ReportingCommon.SelectedUsers;
            radioContainer1.Controls.Add(rd1);

            // The list div gets "UsersList" as its ID, as an explicit id attribute and as its
            // ControlID, so the same name can be used to find it in every case.
            HtmlGenericControlInternal selectuserslisthtml = new HtmlGenericControlInternal();
            selectuserslisthtml.TagName = "div";
            selectuserslisthtml.Attributes.Add("class", "textbox-style-wrapper complex-picker-style-wrapper user-search-result-box");
            selectuserslisthtml.ID = "UsersList";
            selectuserslisthtml.Attributes.Add("id", "UsersList");
            selectuserslisthtml.ControlID = "UsersList";
            DropDownListInternal nonUserSelect = new DropDownListInternal();
            DropDownListInternal select = new DropDownListInternal();
            nonUserSelect.Attributes.Add("onchange", "SourceCode.Forms.Controls.Reporting.UsersComplexConfig.changeLabel(this)");
            nonUserSelect.ControlID = "labelsdropdown";
            HtmlGenericControlInternal nonSelectHtml = new HtmlGenericControlInternal();
            nonSelectHtml.TagName="span";
            nonSelectHtml.ID="UsersTextBox";
            nonSelectHtml.ControlID="UsersTextBox";
            nonSelectHtml.Attributes.Add("class", "textbox-style-wrapper complex-picker-style-wrapper");

            // The Add link and the UsersTextBox span sit together in one indented container.
            HtmlGenericControlInternal buttonContainer = new HtmlGenericControlInternal();
            buttonContainer.TagName = "div";
            buttonContainer.Attributes.Add("class", "indented added-user-box");
            buttonContainer.Controls.Add(getButton(Common.Properties.ReportingCommon.Add, "addButton2"));
            buttonContainer.Controls.Add(nonSelectHtml);

            second.Controls.Add(radioContainer1);

            // selectedPanel groups the users list, the Add container and the disabler panel. The
            // raw id attribute is set so they can be found as one unit.
            PanelInternal selectedPanel = new PanelInternal();
            selectedPanel.Attributes.Add("id",  "selectedUsersPanel");

            // CssClass is appended with a leading space, so "indented" is added as an extra class
            // rather than replacing any existing class.
            PanelInternal selectedPanelDisabler = new PanelInternal();
            selectedPanelDisabler.Attributes.Add("id","selectedPanelDisabler");
            selectedPanelDisabler.CssClass += " indented";
            selectedPanel.Controls.Add(selectuserslisthtml);
            selectedPanel.Controls.Add(buttonContainer);
            selectedPanel.Controls.Add(selectedPanelDisabler);
            second.Controls.Add(selectedPanel);

            // Both wrappers start hidden. They are written in the order first, then third, then
            // the two hidden textboxes.
            first.Attributes.Add("style", "display:none;");
            third.Attributes.Add("style", "display:none;");
            first.RenderControl(writer);
            third.RenderControl(writer);

            TextBoxInternal hidden = new TextBoxInternal();
            hidden.ControlID = "UsersConfig_propertiesXml";
            hidden.Style.Add("display","none");
            hidden.RenderControl(writer);

            // A hidden textbox carries the URL of the embedded Delete16.png resource, so the image
            // address is available in the rendered markup.
            TextBoxInternal deleteImage = new TextBoxInternal();
            deleteImage.ControlID = "DeleteIcon2";
            // Page.ClientScript is used here, so the control must be part of a page when it
            // renders.
            deleteImage.Text = Page.ClientScript.GetWebResourceUrl(typeof (UsersComplexConfig),"SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Delete16.png");
            deleteImage.Style.Add("display", "none");
            deleteImage.RenderControl(writer);

        }
       

        /// <summary>
        /// Builds an anchor styled as a button, with the given text used both as its tooltip and as
        /// its visible label.
        /// </summary>
        private Control getButton(string text, string id)
        {
            HtmlGenericControlInternal P4 = new HtmlGenericControlInternal();
            HtmlGenericControlInternal P5 = new HtmlGenericControlInternal();
            P4.TagName = "a";
            P4.ControlID="addButton2";
            P4.Attributes.Add("class", "button processchart-add SourceCode-Forms-Controls-Web-Button");
            // The href "javascript:void(0);" keeps a click from navigating, so the link only
            // triggers attached script.
            P4.Attributes.Add("href", "javascript:void(0);");
            P4.Attributes.Add("title", text);
            P4.InnerHtml = text;
            return P4;
        }
    }
}
