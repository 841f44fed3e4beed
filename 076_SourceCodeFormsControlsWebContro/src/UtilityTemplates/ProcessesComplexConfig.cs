/*
 * Renders the property-configuration UI used to pick workflows. A choice between all and selected
 * workflows sits above a tree holder, an add button, a text span and a disabler div. The whole
 * panel is written hidden, followed by hidden text boxes that carry a properties XML slot, a
 * workflow list slot, a delete-icon URL and a tree XSLT URL. The client script registered in the
 * constructor works with these elements. The selectAll field chooses which radio starts checked,
 * and the subclass flips that default.
 */
using System.Web;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    internal class ProcessesComplexConfig : ControlPackBasePropertyConfig
    {
        /// <summary>
        /// True checks the "all workflows" radio, and false checks the "selected workflows" radio.
        /// It must be set before RenderControl runs.
        /// </summary>
        public bool selectAll;

        /// <summary>
        /// Registers the client script under the key "WorkflowInstances" so it is delivered with
        /// this configuration.
        /// </summary>
        public ProcessesComplexConfig()
        {
            ((IPropertyConfiguration)this).CodePaths.Add("WorkflowInstances","SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates.JS.ProcessesComplexConfig.js");
            ID = "WorkflowInstancesConfig";
            selectAll = true;
        }

        /// <summary>
        /// Builds the control tree here and writes it straight to the writer. This needs the
        /// control to be on a page, because Page.ClientScript is read for the resource URLs.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            Controls.Web.PanelInternal masterPanel = new Controls.Web.PanelInternal()
            {
                ControlID = "ProcessChartConfig_secondPage",
                CssClass = "wrapper" 
            };
            // The header text and the two validation messages travel as attributes so client
            // script can read them from the markup.
            masterPanel.Attributes.Add("MainHeaderProcessChartConfig", ReportingCommon.SelectWorkflows);
            SourceCode.Forms.Controls.Web.PanelInternal local_panel = new Controls.Web.PanelInternal();
            local_panel.ControlID = "ProcessChartPropertyConfig_secondPageInternal";
            local_panel.CssClass = "wrapper";
            local_panel.Attributes.Add("SelectFilterPropertiesError", "Select Filter Properties.");
            local_panel.Attributes.Add("SelectSoError", "Select a SmartObject.");
            Panel panel1 = new Panel();
            panel1.Behavior = Panel.Behaviors.PropertyPanel;
            masterPanel.Controls.Add(panel1);
            local_panel.CssClass = "wrapper";
            // panel1 gets its content through a template that instantiates local_panel. All inputs
            // added to local_panel later end up inside the property panel.
            GenericTemplateImplementation template = new GenericTemplateImplementation();
            template.InstantiateControls.Add(local_panel);
            panel1.Content = template;
            HtmlGenericControlInternal workflow_div = new HtmlGenericControlInternal();
            workflow_div.TagName = "div";
            workflow_div.Attributes.Add("class", "workflow-selection-radio-wrapper");
            FormField allworkflows = new FormField();
            RadioButton radio = new RadioButton();
            radio.Value = "0";
            // Both radios use the name "workflowchoice", so they form one group with values "0"
            // for all and "1" for selected, and only one can be checked.
            radio.Name = "workflowchoice";
            radio.Label = ReportingCommon.AllWorkflows;
            if (selectAll)
            {
                radio.Checked = true;
            }
            radio.ID = "checkboxAll";
            workflow_div.Controls.Add(radio);
            local_panel.Controls.Add(workflow_div);
            HtmlGenericControlInternal selectedworkflow_div = new HtmlGenericControlInternal();
            selectedworkflow_div.TagName = "div";
            selectedworkflow_div.Attributes.Add("class", "workflow-selection-radio-wrapper");
            FormField selectedworkflow = new FormField();
            HtmlGenericControlInternal spanholder = new HtmlGenericControlInternal();
            RadioButton selectedradio = new RadioButton();
            selectedradio.Value = "1";
            selectedradio.Label = ReportingCommon.SelectedWorkflows;
            selectedradio.Name = "workflowchoice";
            selectedradio.ID = "checkboxAll1";
            if (!selectAll)
            {
                selectedradio.Checked = true;
            }
            spanholder.TagName = "span";
            spanholder.ID = "ProcessChartConfigTreeHolder";
            // The id is set as an explicit attribute in addition to ID and ControlID, so the
            // rendered element carries exactly "ProcessChartConfigTreeHolder".
            spanholder.Attributes.Add("id", "ProcessChartConfigTreeHolder");
            spanholder.Attributes.Add("class", "textbox-style-wrapper complex-picker-style-wrapper");
            spanholder.ControlID = "ProcessChartConfigTreeHolder";
            selectedworkflow_div.Controls.Add(selectedradio);
            local_panel.Controls.Add(selectedworkflow_div);
            FormField textbox = new FormField();
            HtmlGenericControlInternal div2 = new HtmlGenericControlInternal();
            div2.ID = "ProcessChartTextBox";
            div2.Attributes.Add("class", "textbox-style-wrapper complex-picker-style-wrapper");
            div2.ControlID = "ProcessChartTextBox";
            div2.TagName = "span";
            textbox.Controls.Add(div2);
            HtmlGenericControlInternal div = new HtmlGenericControlInternal();
            div.TagName = "div";
            div.Attributes.Add("class", "add-workflow-container");
            div.Controls.Add(getAddButton());
            div.Controls.Add(div2);
            HtmlGenericControlInternal div3 = new HtmlGenericControlInternal();
            div3.TagName = "div";
            div3.Controls.Add(spanholder);
            div3.Controls.Add(div);
            // The disabler div sits in the same container as the tree holder and add controls,
            // marked with the "disabled" class and id "selectedPanelDisabler".
            HtmlGenericControlInternal disableddiv = new HtmlGenericControlInternal();
            disableddiv.TagName = "div";
            disableddiv.Attributes.Add("id", "selectedPanelDisabler");
            disableddiv.Attributes.Add("class", "disabled");
            div3.Controls.Add(disableddiv);
            local_panel.Controls.Add(div3);
            // The panel is rendered with display:none, and the hidden text boxes after it are
            // written outside the panel.
            masterPanel.Attributes.Add("style", "display:none;");
            masterPanel.RenderControl(writer);
            TextBoxInternal propertyConfig_propertiesXml = new TextBoxInternal { ControlID = "propertyConfig_propertiesXml" };
            propertyConfig_propertiesXml.Style.Add("display", "none");
            propertyConfig_propertiesXml.RenderControl(writer);
            TextBoxInternal workflowsAll = new TextBoxInternal { ControlID = "workflowsAll"};
            workflowsAll.Style.Add("display", "none");
            workflowsAll.RenderControl(writer);
            // The icon URL is resolved at render time and stored in a hidden box, so script can
            // read it without a server call.
            TextBoxInternal delete16url = new TextBoxInternal { Text = this.Page.ClientScript.GetWebResourceUrl(typeof(ProcessesComplexConfig), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Delete16.png"), ControlID = "delete16url"};
            delete16url.Style.Add("display", "none");
            delete16url.RenderControl(writer);
            // This resource is looked up through typeof(UsersComplexConfig), so the URL is
            // resolved against that type's assembly.
            TextBoxInternal TreeXSLT = new TextBoxInternal { ControlID = "TreeXSLT",  Text = this.Page.ClientScript.GetWebResourceUrl(typeof(UsersComplexConfig), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.TreeSelectorWidget.xslt")};
            TreeXSLT.Style.Add("display", "none");
            TreeXSLT.RenderControl(writer);
        }

        /// <summary>
        /// Builds an anchor styled as a button whose href is javascript:void(0), so clicking it
        /// never navigates. It uses the localized Add text as both its label and its title.
        /// </summary>
        private Control getAddButton()
        {
            HtmlGenericControlInternal addButton = new HtmlGenericControlInternal();
            var final = new HtmlGenericControlInternal();
            addButton.TagName = "a";
            addButton.Attributes.Add("class", "button processchart-add SourceCode-Forms-Controls-Web-Button");
            addButton.Attributes.Add("href", "javascript:void(0);");
            addButton.Attributes.Add("title", ReportingCommon.Add);
            addButton.ControlID = "addButton1";
            addButton.InnerHtml = ReportingCommon.Add;
            return addButton;
        }
    }

    /// <summary>
    /// Same configuration UI, but with "selected workflows" checked by default.
    /// </summary>
    internal class ProcessesComplexConfigOff : ProcessesComplexConfig
    {
        public ProcessesComplexConfigOff()
        {
            selectAll = false;
        }
    }
}
