/*
 * A property configuration dialog that registers a client script path under the key
 * "SmartObjectConfig" and writes the server-side HTML for a two-page SmartObject setup.
 * RenderControl builds each panel and writes it to the writer as soon as it is complete, so the
 * output order follows the code order. First come a tree container inside an accordion, then a
 * filter-property list inside an accordion, then an empty display-template panel. Next is a second
 * page holding a read-only SmartObject lookup box and drop-downs for primary key and method, and
 * last a hidden properties XML textbox. Several panels carry user-facing message strings as HTML
 * attributes, and all control IDs are fixed strings.
 */
using SourceCode.Forms.Controls.Web.ControlPack.Reporting;
using SourceCode.Forms.Controls.Web.Shared;
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{

    class SmartObjectComplexConfig : ControlPackBasePropertyConfig
    {

        #region Constructor
        public SmartObjectComplexConfig() {
            // Adds the script's resource path to the inherited CodePaths collection under the key
            // "SmartObjectConfig".
            CodePaths.Add("SmartObjectConfig", "SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates.JS.SmartObjectComplexConfig.js"); 
        }
        #endregion
        #region Overrides
        public override void RenderControl(HtmlTextWriter writer)
        {
            #region First Page
            PanelInternal firstPage = new PanelInternal()
            {
                ControlID = "SmartObjectPropertyConfig_firstPage",
                CssClass = "wrapper"
            };
            PanelInternal secondPageInternal = new PanelInternal() { ControlID = "SmartObjectPropertyConfig_secondPageInternal", CssClass = "wrapper" };
            secondPageInternal.Attributes.Add("SelectSoError", "Select a SmartObject.");
            PanelInternal filterPropPanel = new PanelInternal() 
            { 
                ControlID = "SmartObjectPropertyConfig_FilterPropertyPanel", CssClass = "wrapper" 
            };
            PanelInternal filterPropertyList = new PanelInternal()
            {
                ControlID = "SmartObjectPropertyConfig_checkListFilerProperties",
                
            };
            filterPropertyList.Attributes.Add("locSelectFilterPropHeader", "Select a Filter Prop.");
            filterPropertyList.Attributes.Add("locSelectFilterPropError", "Select a Filter Prop.");

            // Each accordion panel is added to its page first. Its content is then set to a
            // GenericTemplateImplementation whose InstantiateControls holds the inner panel.
            SourceCode.Forms.Web.Controls.Panel pnl1 = new SourceCode.Forms.Web.Controls.Panel()
            {
                Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.Accordion
            };
            ((Control)firstPage).Controls.Add(pnl1);
            SourceCode.Forms.Web.Controls.Panel filterPropSection = new SourceCode.Forms.Web.Controls.Panel()
            {
                Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.Accordion
            };
            ((Control)filterPropPanel).Controls.Add(filterPropSection);

            PanelInternal treeCont = new PanelInternal()
            {
                ControlID = "SmartObjectPropertyConfig_TreeCont"
            };
            treeCont.Attributes.Add("locSelectSmartObjectHeader", "Select a SmartObject.");
            treeCont.Attributes.Add("locSelectSoError", "Select a SmartObject.");
            treeCont.Attributes.Add("locSelectSoErrorNoListMethod", "The selected SmartObject requires a Get method, select another.");
            
            SourceCode.Forms.Web.Controls.GenericTemplateImplementation template = new SourceCode.Forms.Web.Controls.GenericTemplateImplementation();
            template.InstantiateControls.Add(treeCont);
            // The template has to be assigned before firstPage.RenderControl, or the tree
            // container is missing from the accordion's output.
            pnl1.Content = template;
            firstPage.RenderControl(writer);

            SourceCode.Forms.Web.Controls.GenericTemplateImplementation template1 = new SourceCode.Forms.Web.Controls.GenericTemplateImplementation();
            template1.InstantiateControls.Add(filterPropertyList);
            // The same pattern as the first page: the filter property list is wrapped in a
            // template and placed in its accordion before the panel is rendered.
            filterPropSection.Content = template1;
            filterPropPanel.RenderControl(writer);

            //Display Items Configiration
            PanelInternal displayTemplatePanel = new PanelInternal() 
            { 
                ControlID = "SmartObjectPropertyConfig_DisplayTemplatePanel", 
            };
            displayTemplatePanel.Attributes.Add("locDisplayTemplateHeader", "Configure Item Display");
            // Written with only its header attribute. No child controls are added to it here.
            displayTemplatePanel.RenderControl(writer);
            #endregion
            #region Second Page
            PanelInternal secondPage = new PanelInternal()
            {
                ControlID = "SmartObjectPropertyConfig_secondPage",
                CssClass = "wrapper"
            };
            // The header text travels as an attribute on the page panel itself.
            secondPage.Attributes.Add("locAutoCompleteSecondPageConfigHeader", "Configure Data Source");
            
            PanelInternal secondPageInternal1 = new PanelInternal()
            {
                ControlID = "SmartObjectPropertyConfig_secondPageInternal",
                CssClass = "wrapper"
            };
            secondPageInternal1.Attributes.Add("SelectFilterPropertiesError", "Select Filter Properties.");
            secondPageInternal1.Attributes.Add("SelectSoError", "Select a SmartObject.");
            SourceCode.Forms.Web.Controls.Panel pnl2 = new SourceCode.Forms.Web.Controls.Panel()
            {
                Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.Accordion
            };
            ((Control)secondPage).Controls.Add(pnl2);

            SourceCode.Forms.Web.Controls.GenericTemplateImplementation template3 = new SourceCode.Forms.Web.Controls.GenericTemplateImplementation();
            template3.InstantiateControls.Add(secondPageInternal1);
            // secondPageInternal1 goes into the template before its form fields are added. The
            // template holds that same panel object, so the fields added below still appear when
            // secondPage is rendered.
            pnl2.Content = template3;

            SourceCode.Forms.Web.Controls.FormField ffSoFormField = new SourceCode.Forms.Web.Controls.FormField()
            {
                ID = "SmartObjectPropertyConfig_ffSmartObject",
                Text = "SmartObject:"
            };
            // The lookup box is read-only, and its button gets its own fixed ID.
            SourceCode.Forms.Web.Controls.LookupBox soLookupBox = new SourceCode.Forms.Web.Controls.LookupBox()
            {
                ID = "SmartObjectPropertyConfig_SOTextBox",
                ButtonID = "SmartObjectPropertyConfig_SOButton",
                Icon = "none",
                ReadOnly = true
            };
            ffSoFormField.Controls.Add(soLookupBox);
            secondPageInternal1.Controls.Add(ffSoFormField);

            SourceCode.Forms.Web.Controls.FormField ffValueProperty = new SourceCode.Forms.Web.Controls.FormField()
            {
                ID = "SmartObjectPropertyConfig_ffValueProperty",
                Text = "Primary Key:"
            };
            // The drop-down is left empty here. Only its ID and CSS class are set.
            Controls.Web.DropDownListInternal ddListValueProperty = new Controls.Web.DropDownListInternal()
            {
                ControlID = "SmartObjectPropertyConfig_ddListIDProperty",
                CssClass = "icon-control"
            };
            ffValueProperty.Controls.Add(ddListValueProperty);
            secondPageInternal1.Controls.Add(ffValueProperty);

            SourceCode.Forms.Web.Controls.FormField ffMethodProperty = new SourceCode.Forms.Web.Controls.FormField()
            {
                ID = "SmartObjectMethodConfig_ffValueProperty",
                Text = "Method:"
            };
            Controls.Web.DropDownListInternal ddListMethod = new Controls.Web.DropDownListInternal()
            {
                ControlID = "SmartObjectPropertyConfig_ddListSOMethod",
                CssClass = "icon-control"
            };
            ffMethodProperty.Controls.Add(ddListMethod);
            secondPageInternal1.Controls.Add(ffMethodProperty);

            secondPage.RenderControl(writer);
            #endregion
            #region Hide Elements
            Controls.Web.TextBoxInternal propertiesXml = new Controls.Web.TextBoxInternal()
            {
                ControlID = "propertyConfig_propertiesXml"
            };
            // Hidden with an inline display:none style. It is written last, after the second page.
            propertiesXml.Style.Add("display", "none");
            propertiesXml.RenderControl(writer);
            #endregion
        }
        #endregion
    }
}
