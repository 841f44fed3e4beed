/*
 * Renders the server-side markup for a status picker: a hidden wrapper panel holding a slide
 * panel, whose template contains a div for the picker content. After it comes a hidden textbox for
 * the properties XML. The client script StatusPropertyConfig.js is registered in CodePaths by both
 * constructors. The constructor that is used decides whether the wrapper's ControlID is fixed or
 * suffixed with the caller's ID.
 */
using System.Web.UI;
using SourceCode.Forms.Controls.Web;
using SourceCode.HostClientAPI;
using SourceCode.Workflow.Management;
using SourceCode.Forms.Controls.Web.ControlPack.Common;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    internal class StatusControlProperty : ControlPackBasePropertyConfig
    {
        /// <summary>
        /// Set only by the constructors. True when an explicit id was supplied, which makes
        /// RenderControl append that id to the wrapper's ControlID.
        /// </summary>
        private bool fromHeader;
        public StatusControlProperty()
        {
            CodePaths.Add("StatusControlProperty", "SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates.JS.StatusPropertyConfig.js");
            ID = "StatusPropertyConfig";
            fromHeader = false;
        }

        /// <summary>
        /// The supplied id becomes both ID and the suffix of the wrapper's ControlID. This lets
        /// more than one instance coexist on a page.
        /// </summary>
        public StatusControlProperty(string id)
        {
            CodePaths.Add("StatusControlProperty", "SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates.JS.StatusPropertyConfig.js");
            ID = id;
            fromHeader = true;
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            PanelInternal second = new PanelInternal();
            // For example, an id of "hdr1" gives "StatusPropertyConfig_secondPage_hdr1". The
            // parameterless constructor gives the plain name.
            second.ControlID = fromHeader ? "StatusPropertyConfig_secondPage_" + ID : "StatusPropertyConfig_secondPage";
            second.CssClass = "wrapper";
            // The localized "select status" header text travels as a custom attribute on the
            // wrapper.
            second.Attributes.Add("MainHeaderStatusPropertyConfig",Common.Properties.ReportingCommon.SelectStatus);
            PanelInternal third = new PanelInternal();
            third.ControlID = "StatusPropertyConfig_thirdPage";
            third.CssClass = "wrapper";
              
            PanelInternal secondInternal = new PanelInternal();
            secondInternal.ControlID = "StatusPropertyConfig_secondPageInternal";
            secondInternal.CssClass = "wrapper";

            PanelInternal thirdInternal = new PanelInternal();
            thirdInternal.ControlID = "StatusPropertyConfig_thirdPageInternal";
            thirdInternal.CssClass = "wrapper";

            //Slide control:
            Forms.Web.Controls.Panel slideControl = new Forms.Web.Controls.Panel();
            slideControl.Behavior = Forms.Web.Controls.Panel.Behaviors.Slide;
            second.Controls.Add(slideControl);

            Forms.Web.Controls.Panel slideControlContent = new Forms.Web.Controls.Panel();
            slideControlContent.Behavior = Forms.Web.Controls.Panel.Behaviors.Slide;
            third.Controls.Add(slideControlContent);

            
            Forms.Web.Controls.GenericTemplateImplementation firstPageTemplate = new Forms.Web.Controls.GenericTemplateImplementation();
            firstPageTemplate.InstantiateControls.Add(secondInternal);
            slideControl.Content = firstPageTemplate;

            Forms.Web.Controls.GenericTemplateImplementation thirdPageTemplate = new Forms.Web.Controls.GenericTemplateImplementation();
            thirdPageTemplate.InstantiateControls.Add(thirdInternal);
            slideControlContent.Content = thirdPageTemplate;

            Forms.Web.Controls.FormField controlField = new Forms.Web.Controls.FormField();
            HtmlGenericControlInternal divControlArea = new HtmlGenericControlInternal();
            divControlArea.TagName = "div";
            divControlArea.ID = "StatusPropertyTextBox";
            divControlArea.ControlID = "StatusPropertyTextBox";
            divControlArea.Attributes.Add("class","select-status-picker-content-area");
            controlField.Controls.Add(divControlArea);
            

            secondInternal.Controls.Add(controlField);

            // Both wrappers start hidden, so the markup is invisible until something changes their
            // style.
            second.Attributes.Add("style", "display:none;");
            third.Attributes.Add("style", "display:none;");

            second.RenderControl(writer);

            // A hidden textbox with the fixed ControlID "StatusPropertyConfig_propertiesXml" is
            // written after the panel. It carries the properties XML.
            TextBoxInternal hidden = new TextBoxInternal();
            hidden.ControlID = "StatusPropertyConfig_propertiesXml";
            hidden.Style.Add("display","none");
            
            hidden.RenderControl(writer);
        }
    }
}
