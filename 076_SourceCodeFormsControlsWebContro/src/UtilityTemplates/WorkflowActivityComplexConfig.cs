/*
 * Property configuration panel for the workflow activity reporting control. The constructor
 * registers an embedded script resource under the WorkflowActivityInstances code path and fixes
 * the control ID. RenderControl writes a hidden wrapper holding a scrolling panel with a filter
 * textbox and an empty holder for the activity tree. It then writes two hidden textboxes after the
 * wrapper: one for the properties XML and one carrying the URL of the tree selector XSLT.
 */
using System.Xml.Serialization;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Controls.Web.ControlPack.Common;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    /// <summary>
    /// Micro configuration for the reporting control
    /// </summary>
    class WorkflowActivityComplexConfig : ControlPackBasePropertyConfig
    {
        /// <summary>
        /// Instantiate a new instance of the decoration of <see cref="WorkflowActivityComplexConfig"/>
        /// </summary>
        public WorkflowActivityComplexConfig()
        {
            ((IPropertyConfiguration)this).CodePaths.Add(
                "WorkflowActivityInstances",
                "SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates.JS.WorkflowActivityComplexConfig.js");
            ID = "WorkflowActivityInstancesConfig";
        }

        public override void RenderControl(HtmlTextWriter writer)
        {

            // The header text and the two validation messages travel as HTML attributes on the
            // wrappers rather than as visible content.
            PanelInternal wrapperDiv = new PanelInternal
            {
                ControlID = "WorkflowActivityChartConfig_secondPage",
                CssClass = "wrapper"
            };
            wrapperDiv.Attributes.Add("MainHeaderProcessChartConfig", ReportingCommon.SelectActivity);
            
            var propertyConfig_step2Div = new PanelInternal();
            propertyConfig_step2Div.ControlID = "WorkflowActivityChartConfig_secondPageInternal";
            propertyConfig_step2Div.CssClass = "wrapper";
            propertyConfig_step2Div.Attributes.Add("SelectFilterPropertiesError", "Select Filter Properties.");
            propertyConfig_step2Div.Attributes.Add("SelectSoError", "Select a SmartObject.");
            // The scrolling panel renders its content through a template, so the inner div reaches
            // the page only via panelContent2, not by being added to wrapperDiv directly.
            var panel2 = new global::SourceCode.Forms.Web.Controls.Panel();
            panel2.Behavior = global::SourceCode.Forms.Web.Controls.Panel.Behaviors.Scroll;
            wrapperDiv.Controls.Add(panel2);
            propertyConfig_step2Div.CssClass = "wrapper";
            var panelContent2 = new GenericTemplateImplementation();
            panelContent2.InstantiateControls.Add(propertyConfig_step2Div);
            panel2.Content = panelContent2;
            var searchField = new FormField();
            searchField.Text = ReportingCommon.Filter + ":";
            var workflowSearchBox = new global::SourceCode.Forms.Web.Controls.Input.Textbox();
            workflowSearchBox.ID = "workflowSearchBox";

            searchField.Controls.Add(workflowSearchBox);
            propertyConfig_step2Div.Controls.Add(searchField);

            var processField = new FormField();
            processField.Text = ReportingCommon.Activities + ":";
            // The holder gets a server ID plus an explicit id attribute and ControlID ending in 1,
            // and it is rendered with no child content.
            HtmlGenericControlInternal workflowSelectionTreeHolder = new HtmlGenericControlInternal();
            workflowSelectionTreeHolder.TagName = "div";
            workflowSelectionTreeHolder.ID = "ProcessChartConfigTreeHolder";
            workflowSelectionTreeHolder.Attributes.Add("class", "textbox-style-wrapper complex-picker-style-wrapper");
            workflowSelectionTreeHolder.Attributes.Add("id", "ProcessChartConfigTreeHolder1");
            workflowSelectionTreeHolder.ControlID = "ProcessChartConfigTreeHolder1";
            processField.Controls.Add(workflowSelectionTreeHolder);
            propertyConfig_step2Div.Controls.Add(processField);
            wrapperDiv.Attributes.Add("style", "display:none;");
            wrapperDiv.RenderControl(writer);


            // Rendered after the wrapper, so this and the next textbox are its siblings rather
            // than children, and both are hidden with inline styles.
            TextBoxInternal hidden = new TextBoxInternal
            {
                ControlID = "propertyConfig_propertiesXml"
            };
            hidden.Style.Add("display", "none");
            hidden.RenderControl(writer);

            // The XSLT URL is resolved against the assembly of UsersComplexConfig, so the resource
            // must be embedded in that same assembly under this exact name.
            TextBoxInternal textboxer = new TextBoxInternal
            {
                ControlID = "TreeXSLT1",
                Text = this.Page.ClientScript.GetWebResourceUrl(typeof(UsersComplexConfig), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.TreeSelectorWidget.xslt")
            };
            textboxer.Style.Add("display", "none");
            textboxer.RenderControl(writer);
        }
    }
}
