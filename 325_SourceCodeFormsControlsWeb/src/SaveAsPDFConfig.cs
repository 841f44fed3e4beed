/*
 * Writes the server-side markup for a save-as-PDF property configuration dialog and registers the
 * script and stylesheet that go with it. The constructor adds one script path and one stylesheet
 * path, each under a key, and sets the configuration name. RenderControl then writes four pieces
 * in a fixed order: a first page with an empty tree container, an empty display-template panel, a
 * second page of four labelled fields, and a hidden text box. The elements carry fixed control IDs
 * and no data, so renaming an ID changes what any code looking them up by ID will find.
 */
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Controls.Web.Properties;
using SourceCode.HostClientAPI;

namespace
SourceCode.Forms.Controls.Web.PropertyConfiguration
{
    class SaveAsPDFConfig : PropertyConfigurationBase
    {
        public SaveAsPDFConfig()
            : base()
        {
            this.CodePaths.Add("SaveAsPDFPropertyConfigJS", "SourceCode.Forms.Controls.Web.SaveAsPDF.JS.SaveAsPDFPropertyConfig.js");
            this.FormattingPaths.Add("PDFStyles", "SourceCode.Forms.Controls.Web.SaveAsPDF.Resources.SaveAsPDFStyle.css");

            this.Name = "SaveAsPDFPropertyConfig";
        }

        /// <summary>
        /// Each section is rendered straight to the writer rather than added to a shared parent, so
        /// the order of the RenderControl calls below is the order of the output.
        /// </summary>
        public override void RenderControl(System.Web.UI.HtmlTextWriter writer)
        {
            // page1
            var page1 = new PanelInternal()
            {
                ControlID = "SaveAsPDFPropertyConfig_firstPage",
                CssClass = "wrapper"
            };

            var page1Content = new Panel()
            {
                Behavior = Panel.Behaviors.None
            };

            page1.Controls.Add(page1Content);

            var treeControl = new PanelInternal()
            {
                ControlID = "SaveAsPDFPropertyConfig_TreeCont"
            };

            // The tree container goes in through a template, so it ends up nested inside
            // page1Content rather than directly under page1.
            page1Content.Content = new GenericTemplateImplementation()
            {
                InstantiateControls = { treeControl }
            };
            page1.RenderControl(writer);

            // field display panel 
            var displayPanel = new PanelInternal
            {
                ControlID = "SaveAsPDFPropertyConfig_DisplayTemplatePanel"
            };
            // This panel is rendered between the two pages, outside both "wrapper" panels.
            displayPanel.RenderControl(writer);

            // page2
            var page2 = new PanelInternal()
            {
                ControlID = "SaveAsPDFPropertyConfig_secondPage",
                CssClass = "wrapper"
            };

            var page2Internal = new PanelInternal()
            {
                ControlID = "SaveAsPDFPropertyConfig_secondPageInternal"
            };

            var page2Content = new Panel()
            {
                Behavior = Panel.Behaviors.None
            };

            page2.Controls.Add(page2Content);

            // As on page one, the inner panel is nested through a template; the fields added to
            // page2Internal below therefore render inside page2Content.
            page2Content.Content = new GenericTemplateImplementation()
            {
                InstantiateControls = { page2Internal }
            };

            var soControl = new FormField() { Text = SaveAsPDFResources.ffAssociationSOText, ID = "SaveAsPDFPropertyConfig_ffSmartObject" };
            var soLookup = new LookupBox()
            {
                ID = "SaveAsPDFPropertyConfig_SOTextBox",
                ButtonID = "SaveAsPDFPropertyConfig_SOButton",
                Icon = "none",

            };
            // The readonly attribute blocks typing in the lookup's text box, so its value can't be
            // edited there directly; ButtonID names the button rendered with it.
            soLookup.Attributes.Add("readonly", "readonly");
            soControl.Controls.Add(soLookup);

            var associationMethodControl = new FormField() { Text = SaveAsPDFResources.ffAssociationMethodText, ID = "SaveAsPDFPropertyConfig_ffAssociationMethod" };
            associationMethodControl.Controls.Add(new DropDownListInternal()
            {
                ControlID = "SaveAsPDFPropertyConfig_ddListAssociationMethod",
                CssClass = "icon-control"
            });

            var filePropertyControl = new FormField() { Text = SaveAsPDFResources.ffFilePropertyText, ID = "SaveAsPDFPropertyConfig_ffFileProperty" };
            filePropertyControl.Controls.Add(new DropDownListInternal()
            {
                ControlID = "SaveAsPDFPropertyConfig_ddListFileProperty",
                CssClass = "icon-control"
            });

            var keyPropertyControl = new FormField() { Text = SaveAsPDFResources.ffValuePropertyPropertyText, ID = "SaveAsPDFPropertyConfig_ffKeyPropertyName" };
            keyPropertyControl.Controls.Add(new DropDownListInternal()
            {
                ControlID = "SaveAsPDFPropertyConfig_ddListKeyPropertyName",
                CssClass = "icon-control"
            });

            // The array order sets the on-page order of the fields: SmartObject, association
            // method, file property, then key property.
            var page2Controls = new FormField[]
            {
                soControl,associationMethodControl,filePropertyControl,keyPropertyControl
            };

            foreach (var editableTextControl in page2Controls)
            {
                page2Internal.Controls.Add(editableTextControl);
            }

            page2.RenderControl(writer);

            var propertiesXml = new TextBoxInternal()
            {

                ControlID = "propertyConfig_propertiesXml"
            };
            // The box is hidden with inline display:none but still rendered, so it exists in the
            // page. Unlike the other IDs, its ID has no SaveAsPDFPropertyConfig_ prefix.
            propertiesXml.Style.Add("display", "none");
            propertiesXml.RenderControl(writer);
        }
    }
}
