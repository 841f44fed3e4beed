/*
 * Builds the designer markup for a dynamic chart's data-source settings: the constructor registers
 * a client script under a key, and RenderControl writes two separate wrappers to the same writer,
 * one after the other. The first wrapper holds a vertical panel whose template lists, in order, an
 * inner field panel, a chart preview panel, its toolbar and a data grid panel. The inner panel
 * carries a SmartObject lookup, drop-downs for method, category axis, value axis and series, and a
 * limit-results checkbox. The second wrapper holds only an empty tree container.
 */
using SourceCode.Forms.Controls.Web.ControlPack.Properties;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;
using RadioButton = System.Web.UI.WebControls.RadioButton;

namespace SourceCode.Forms.Controls.Web.ControlPack.Datasource
{
    /// <summary>
    /// The UI logic for Dynamic Chart's DataSource configuration area.
    /// </summary>
    public class DynamicChartDataSourceConfig : PropertyConfigurationBase
    {

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicChartDataSourceConfig"/> class.
        /// </summary>
        public DynamicChartDataSourceConfig()
        {
            // The key registered here is paired with an embedded script resource name, so renaming
            // or moving that script means changing this string too.
            this.CodePaths.Add("DynamicChartDataSourceConfig", "SourceCode.Forms.Controls.Web.ControlPack.Datasource.DynamicChartDataSourceConfig.js");
        }

        #endregion

        #region Control overrides

        /// <summary>
        /// This override enables us to generate the proper html for our control's designer.
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderControl(System.Web.UI.HtmlTextWriter writer)
        {
            // Every control below uses a literal ControlID or ID rather than one derived from this
            // control's ID.
            var popupWrapper = new PanelInternal { ControlID = "dataSourceConfig_mainPopup", CssClass = "wrapper dynamic-chart-datasource" };
            var outerPanel = new SourceCode.Forms.Web.Controls.Panel
            {
                Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.Vertical
            };
            popupWrapper.Controls.Add(outerPanel);
            // This panel is placed in the template before any fields are attached; the fields are
            // added to the same object further down, still before the wrapper is rendered.
            var innerPanel = new PanelInternal { ControlID = "dataSourceConfig_innerPanel", CssClass = "wrapper dynamic-chart-association-property-config" };
            var propertyConfigTemplate = new GenericTemplateImplementation();
            propertyConfigTemplate.InstantiateControls.Add(innerPanel);

            // The preview and toolbar are added after the inner panel, so the template lists
            // fields, then preview, then toolbar, then data grid.
            var chartPreview = new PanelInternal { ControlID = "dataSourceConfig_chartPreviewPanel", CssClass = "wrapper chartPreviewPanel" };
            var chartPreviewToolbar = new PanelInternal { ControlID = "dataSourceConfig_chartPreviewPanelToolbar", CssClass = "wrapper chartPreviewPanelToolbar" };
            propertyConfigTemplate.InstantiateControls.Add(chartPreview);
            propertyConfigTemplate.InstantiateControls.Add(chartPreviewToolbar);
            var datagridWrapper = new PanelInternal { ControlID = "dataSourceConfig_datagridPanel", CssClass = "wrapper chartPreviewDatagrid" };

            propertyConfigTemplate.InstantiateControls.Add(datagridWrapper);
            // The template is assigned before the fields are added to innerPanel, and those later
            // additions still reach the output because popupWrapper is only rendered after them.
            outerPanel.Content = propertyConfigTemplate;

            var smartObjectInputField = new FormField { ID = "dataSourceConfig_associationSOFormField", Text = Properties.DynamicChart.SmartobjectLabel };
            var smartObjectInput = new LookupBox{ID = "dataSourceConfig_associationSOInput", ButtonID = "dataSourceConfig_associationSOInputButton", Icon = "none"}; // Use the button

            // Set explicitly after construction, alongside the icon setting of "none" in the
            // initializer.
            smartObjectInput.Display = true;
            smartObjectInputField.Controls.Add(smartObjectInput);
            innerPanel.Controls.Add(smartObjectInputField);
            
            var smartObjectMethod = new FormField { ID = "dataSourceConfig_associationMethodFormField", Text = Properties.DynamicChart.MethodLabel };
            var smartObjectMethodInput = new DropDownListInternal{ControlID = "dataSourceConfig_associationMethodInput", CssClass = "icon-control"} ;
            smartObjectMethod.Controls.Add(smartObjectMethodInput);
            innerPanel.Controls.Add(smartObjectMethod);

            var datasourceCategoryAxisFormField = new FormField { ID = "dataSourceConfig_categoryAxisPropertyFormField", Text = Properties.DynamicChart.CategoryAxisLabel };
            var datasourceCategoryAxisPropertyInput = new DropDownListInternal { ControlID = "dataSourceConfig_categoryAxisPropertyInput", CssClass = "icon-control" };
            datasourceCategoryAxisFormField.Controls.Add(datasourceCategoryAxisPropertyInput);
            innerPanel.Controls.Add(datasourceCategoryAxisFormField);

            var datasourceValueAxisFormField = new FormField { ID = "dataSourceConfig_valueAxisPropertyFormField", Text = Properties.DynamicChart.ValueAxisLabel };
            var datasourceValueAxisPropertyInput = new DropDownListInternal { ControlID = "dataSourceConfig_valueAxisPropertyInput", CssClass = "icon-control" };
            datasourceValueAxisFormField.Controls.Add(datasourceValueAxisPropertyInput);
            innerPanel.Controls.Add(datasourceValueAxisFormField);

            var datasourceSeriesFormField = new FormField { ID = "dataSourceConfig_seriesPropertyFormField", Text = Properties.DynamicChart.SeriesLabel };
            var datasourceSeriesPropertyInput = new DropDownListInternal { ControlID = "dataSourceConfig_seriesPropertyInput", CssClass = "icon-control" };
            datasourceSeriesFormField.Controls.Add(datasourceSeriesPropertyInput);
            innerPanel.Controls.Add(datasourceSeriesFormField);

            var limitResultsFormField = new FormField { ID = "dataSourceConfig_limitPropertyFormField" };
            // The checkbox starts checked and posts "true" as its value.
            var limitResults = new Checkbox { ID = "dataSourceConfig_limitPropertyInput", Value = "true", Checked = true, Label=Properties.DynamicChart.LimitPreviewResultsLabel };
            limitResultsFormField.Controls.Add(limitResults);
            innerPanel.Controls.Add(limitResultsFormField);


            var saveButtonTop = new Button(this.ID + "-save-button-top");

            // Only the first wrapper and its children are written here; the tree wrapper is built
            // and written afterwards.
            popupWrapper.RenderControl(writer);

            #region tree

            var treeWrapper = new PanelInternal { ControlID = "dataSourceConfig_tree", CssClass = "wrapper dynamic-chart-datasource-smartobject" };
            var treeOuterPanel = new SourceCode.Forms.Web.Controls.Panel
            {
                Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.Vertical
            };
            treeWrapper.Controls.Add(treeOuterPanel);
            var treeInnerPanel = new PanelInternal { ControlID = "dataSourceConfig_TreeCont" };
            // A fresh template is created so the tree container is not added to the one already
            // used by the first wrapper.
            propertyConfigTemplate = new GenericTemplateImplementation();
            propertyConfigTemplate.InstantiateControls.Add(treeInnerPanel);
            treeOuterPanel.Content = propertyConfigTemplate;

            // Writes the tree wrapper straight after the first wrapper, so the two appear as
            // sibling blocks in the markup.
            treeWrapper.RenderControl(writer);

            #endregion
        }
        #endregion

    }
}
