/*
 * Renders the design-time configuration markup for a chart's data source and registers the two
 * client scripts that go with it. The constructor maps script keys to the same embedded resource
 * names that the ClientScript attributes list. RenderControl builds two separate control trees in
 * turn: a popup with a SmartObject lookup and four drop-down fields, then an empty tree container.
 * It writes each tree to the same writer as soon as it is built, so the popup markup always comes
 * before the tree markup.
 */
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls;
using Panel = SourceCode.Forms.Controls.Web.PanelInternal;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.DataSourceConfig.DataSourceConfig.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.DataSourceConfig.GenericChartRuleHelper.js")]
    public class DataSourceConfig : PropertyConfigurationBase
    {
        /// <summary>
        /// Each CodePaths key pairs with one of the resource names in the class attributes, so
        /// renaming a script means changing it in both places.
        /// </summary>
        public DataSourceConfig()
            : base()
        {
            CodePaths.Add("GenericChartDataSourceConfig", "SourceCode.Forms.Controls.Web.ControlPack.Scripts.DataSourceConfig.DataSourceConfig.js");
            CodePaths.Add("GenericChartRuleHelper", "SourceCode.Forms.Controls.Web.ControlPack.Scripts.DataSourceConfig.GenericChartRuleHelper.js");
        }

        public override void RenderControl(System.Web.UI.HtmlTextWriter writer)
        {
            // The Panel alias means PanelInternal here. The fully qualified Panel on the next
            // lines is a different type that supplies the toggle behaviour, and it is wrapped in
            // PanelInternal containers that carry the fixed ControlIDs.
            Panel mainPopup = new Panel { ControlID = "dataSourceConfig_mainPopup", CssClass = "wrapper" };
            {
                global::SourceCode.Forms.Web.Controls.Panel panel = new global::SourceCode.Forms.Web.Controls.Panel { Behavior = global::SourceCode.Forms.Web.Controls.Panel.Behaviors.TogglePanel };
                mainPopup.Controls.Add(panel);

                Panel innerPanel = new Panel { ControlID = "dataSourceConfig_innerPanel", CssClass = "wrapper association-property-config" };
                // The inner fields reach the output only through the template set as the toggle
                // panel's Content, not through its Controls collection.
                panel.Content = new GenericTemplateImplementation { InstantiateControls = { innerPanel } };

                // Create simple object reference box using lookup box
                FormField associationSOField = new FormField { ID = "dataSourceConfig_associationSOFormField", Text = Properties.GenericChart.DataSourceLabelSmartObject };
                LookupBox lookupBox = new LookupBox { ID = "dataSourceConfig_associationSOInput", ButtonID = "dataSourceConfig_associationSOInputButton", Icon = "none", Display = true };
                associationSOField.Controls.Add(lookupBox);
                innerPanel.Controls.Add(associationSOField);

                FormField associationMethodField = new FormField { ID = "dataSourceConfig_associationMethodFormField", Text = Properties.GenericChart.DataSourceLabelMethod };
                // This and the next three drop-downs are rendered with no items here; they differ
                // only in ControlID and label text.
                DropDownListInternal select = new DropDownListInternal { ControlID = "dataSourceConfig_associationMethodInput", CssClass = "icon-control" };
                associationMethodField.Controls.Add(select);
                innerPanel.Controls.Add(associationMethodField);

                FormField categoryAxisPropertyField = new FormField { ID = "dataSourceConfig_categoryAxisPropertyFormField", Text = Properties.GenericChart.DataSourceLabelCategory };
                DropDownListInternal categoryAxisProperty = new DropDownListInternal { ControlID = "dataSourceConfig_categoryAxisPropertyInput", CssClass = "icon-control" };
                categoryAxisPropertyField.Controls.Add(categoryAxisProperty);
                innerPanel.Controls.Add(categoryAxisPropertyField);

                FormField valueAxisPropertyField = new FormField { ID = "dataSourceConfig_valueAxisPropertyFormField", Text = Properties.GenericChart.DataSourceLabelValue };
                DropDownListInternal valueAxisProperty = new DropDownListInternal { ControlID = "dataSourceConfig_valueAxisPropertyInput", CssClass = "icon-control" };
                valueAxisPropertyField.Controls.Add(valueAxisProperty);
                innerPanel.Controls.Add(valueAxisPropertyField);

                FormField seriesPropertyField = new FormField { ID = "dataSourceConfig_seriesPropertyFormField", Text = Properties.GenericChart.DataSourceLabelSeries };
                DropDownListInternal seriesProperty = new DropDownListInternal { ControlID = "dataSourceConfig_seriesPropertyInput", CssClass = "icon-control" };
                seriesPropertyField.Controls.Add(seriesProperty);
                innerPanel.Controls.Add(seriesPropertyField);
            }
            // Rendering here, before the tree panel is built, fixes the popup fragment ahead of
            // the tree fragment in the written output.
            mainPopup.RenderControl(writer);

            Panel treeCtrl = new Panel { ControlID = "dataSourceConfig_tree", CssClass = "wrapper" };
            {
                // The braces give this block its own scope, which is what lets it reuse the name
                // panel from the first block.
                global::SourceCode.Forms.Web.Controls.Panel panel = new global::SourceCode.Forms.Web.Controls.Panel { Behavior = global::SourceCode.Forms.Web.Controls.Panel.Behaviors.TogglePanel };
                treeCtrl.Controls.Add(panel);

                // The tree container is rendered empty, with only its ControlID and the toggle
                // wrapper around it.
                Panel treeCont = new Panel { ControlID = "dataSourceConfig_TreeCont" };
                panel.Content = new GenericTemplateImplementation { InstantiateControls = { treeCont } };
            }
            treeCtrl.RenderControl(writer);
        }
    }
}
