/*
 * Renders the design-time property dialog for the serialization grid as three fragments written
 * one after another. The first is a page holding a container for picking a SmartObject. The second
 * is a page with SmartObject, list-method and service-object fields above a column-configuration
 * grid. The third is a hidden textbox. The constructor registers the configuration script and the
 * dialog name. No field, grid row or list item is filled in here; localized messages are carried
 * as attributes on the containers rather than shown as text.
 */
using SourceCode.Forms.Controls.Web.Shared;
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web.ManagementControlPack
{
    class SerializationGridConfig : PropertyConfigurationBase
    {
        /// <summary>
        /// The dialog name shares its text with the prefix of most control IDs rendered below.
        /// Exceptions are SerializationGrid_ColumnConfigGrid and propertyConfig_propertiesXml.
        /// </summary>
        public SerializationGridConfig()
        {
            // Registers the configuration script under the key SerializationGridConfigJS.
            CodePaths.Add("SerializationGridConfigJS", "SourceCode.Forms.Controls.Web.ManagementControlPack.SerializationGrid.Resources.JS.SerializationGridConfig.js");
            Name = "SerializationGridPropertyConfig";
        }

        /// <summary>
        /// The first page is written to the writer before the second is built. Anything added to
        /// the first page after that write would not appear.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // Container for 2 First Page Containers                                       <- firstPageContainer
            PanelInternal firstPageContainer = new PanelInternal { ControlID = "SerializationGridPropertyConfig_firstPage", CssClass = "wrapper" };

            // Settings container containing TreeContainer and SortingContainer             <- config_firstPage
            SourceCode.Forms.Web.Controls.Panel first_config = new SourceCode.Forms.Web.Controls.Panel();
            first_config.Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.None;
            firstPageContainer.Controls.Add(first_config);

            //-- TreeContainer ---------------------------------------------
            PanelInternal TreeContainer = new PanelInternal();
            // The element is found by a fixed ID that is not derived from ClientID. Its three
            // messages are loc-prefixed attributes, so the container renders without any visible
            // text of its own.
            TreeContainer.ControlID = "SerializationGridPropertyConfig_TreeCont";
            //Language Attributes
            TreeContainer.Attributes.Add("locSelectSmartObjectHeader", SourceCode.Forms.Controls.Web.ManagementControlPack.Properties.SerializationGrid.SelectSmartObjectHeader); // "Select Smart Object"
            TreeContainer.Attributes.Add("locSelectSoError", SourceCode.Forms.Controls.Web.ManagementControlPack.Properties.Resources.SelectSoError);                  // "Please select a valid Smart Object."
            TreeContainer.Attributes.Add("locSelectSoErrorNoListMethod", SourceCode.Forms.Controls.Web.ManagementControlPack.Properties.SerializationGrid.SelectSoErrorNoListMethod);
            // -----------------------------------------------------------

            // ---- Render
            var TreeTemplate = new SourceCode.Forms.Web.Controls.GenericTemplateImplementation();
            // The tree container reaches the page only through this template, set as the panel's
            // Content, and not through the panel's Controls.
            TreeTemplate.InstantiateControls.Add(TreeContainer);
            first_config.Content = TreeTemplate;                                        // Tree Container 
            // Writes the whole first page now; everything after this builds the separate second
            // page.
            firstPageContainer.RenderControl(writer);                                   // firstPage container
        
            // The second page is 900 pixels wide and inline-block. It holds the data-source fields
            // and, nested inside second_config, the column grid.
            PanelInternal secondPageContainer = new PanelInternal();
            //- Standard Config configuration container 
            secondPageContainer.ControlID = "SerializationGridPropertyConfig_secondPage";
            secondPageContainer.Width = new Unit(900, UnitType.Pixel);
            secondPageContainer.Style.Add("display", "inline-block");
            secondPageContainer.Style.Add("background-color", "#fff");
            secondPageContainer.Style.Add("padding", "4px 3px 3px 0px");
            secondPageContainer.CssClass = "wrapper";

            // The header text is a literal English string, unlike the other captions here, which
            // come from resource classes.
            secondPageContainer.Attributes.Add("locSerializationGridSecondPageConfigHeader", "Configure Data Source");
            
            // Settings container
            PanelInternal second_config = new PanelInternal();
            second_config.ControlID = "SerializationGridPropertyConfig_secondPageInternal";
            second_config.CssClass = "wrapper";
            // The same SelectSoError resource is also on the tree container as locSelectSoError;
            // here it has no loc prefix.
            second_config.Attributes.Add("SelectSoError", SourceCode.Forms.Controls.Web.ManagementControlPack.Properties.Resources.SelectSoError);
            
            LabelInternal smoconfigHeader = new LabelInternal();
            // The section heading comes from the SerializationGrid resources and is bolded with a
            // 4px left indent. The column-grid heading further down uses the same styling.
            smoconfigHeader.Text = SourceCode.Forms.Controls.Web.ManagementControlPack.Properties.SerializationGrid.SMOConfigLabelText;
            smoconfigHeader.Style.Add("font-weight", "bold");
            smoconfigHeader.Style.Add("padding-left", "4px");
            second_config.Controls.Add(smoconfigHeader);

            //Horizontal line
            HtmlGenericControlInternal header1HR = new HtmlGenericControlInternal();
            // Raw markup for a horizontal rule between the heading and the fields.
            header1HR.InnerHtml = "<hr/>";
            second_config.Controls.Add(header1HR);

            // ------- FIELDS ----------------------------
            // smart object display name 
            SourceCode.Forms.Web.Controls.FormField ffSmartObject = new SourceCode.Forms.Web.Controls.FormField();
            // The FormField supplies the caption, and the lookup box is added as its child.
            ffSmartObject.ID = "SerializationGridPropertyConfig_ffSmartObject";
            ffSmartObject.Text = SourceCode.Forms.Controls.Web.ManagementControlPack.Properties.SerializationGrid.ffAssociationSOText; //"Smart Object"
            // lookupbox smartobject
            SourceCode.Forms.Web.Controls.LookupBox SOTextBox = new SourceCode.Forms.Web.Controls.LookupBox();
            SOTextBox.ID = "SerializationGridPropertyConfig_SOTextBox";
            // The readonly attribute stops typing into the box; ButtonID names the lookup button
            // paired with it.
            SOTextBox.Attributes.Add("readonly", "readonly");
            SOTextBox.ButtonID = "SerializationGridPropertyConfig_SOButton";
            SOTextBox.Icon = "none";
            ffSmartObject.Controls.Add(SOTextBox);
            second_config.Controls.Add(ffSmartObject);

            // List method dropdownlist
            SourceCode.Forms.Web.Controls.FormField ffAssociationMethod = new SourceCode.Forms.Web.Controls.FormField();
            ffAssociationMethod.ID = "SerializationGridPropertyConfig_ffAssociationMethod";
            ffAssociationMethod.Text = SourceCode.Forms.Controls.Web.ManagementControlPack.Properties.SerializationGrid.ffAssociationMethodText;
            // Rendered with no items; no list-method options are supplied in this method.
            DropDownListInternal ddListAssociationMethod = new DropDownListInternal();
            ddListAssociationMethod.ControlID = "SerializationGridPropertyConfig_ddListAssociationMethod";
            ddListAssociationMethod.CssClass = "icon-control";
            // The dropdown and the service-object textbox both carry the SelectDisplayError
            // resource under the attribute name SelectMethodError.
            ddListAssociationMethod.Attributes.Add("SelectMethodError", SourceCode.Forms.Controls.Web.ManagementControlPack.Properties.SerializationGrid.SelectDisplayError);

            ffAssociationMethod.Controls.Add(ddListAssociationMethod);
            second_config.Controls.Add(ffAssociationMethod);

            // Service Object name combobox
            SourceCode.Forms.Web.Controls.FormField ffServiceObjectName = new SourceCode.Forms.Web.Controls.FormField();
            ffServiceObjectName.ID = "SerializationGridPropertyConfig_ffServiceObjectName";
            ffServiceObjectName.Text = SourceCode.Forms.Controls.Web.ManagementControlPack.Properties.SerializationGrid.ffServiceObjectNameText; 
            // Read-only display of the service object name, shown with the smartobject icon.
            SourceCode.Forms.Web.Controls.Input.Textbox tboxServiceObjectName = new SourceCode.Forms.Web.Controls.Input.Textbox();
            tboxServiceObjectName.ID = "SerializationGridPropertyConfig_tboxServiceObjectName";
            tboxServiceObjectName.Icon = "smartobject";
            tboxServiceObjectName.CssClass = "icon-control";
            tboxServiceObjectName.Attributes.Add("SelectMethodError", SourceCode.Forms.Controls.Web.ManagementControlPack.Properties.SerializationGrid.SelectDisplayError);
            tboxServiceObjectName.ReadOnly = true;
            ffServiceObjectName.Controls.Add(tboxServiceObjectName);
            second_config.Controls.Add(ffServiceObjectName);

            // Finish this box off
            secondPageContainer.Controls.Add(second_config);

            // --- Second Page CONTAINER----------------------
           
            // Grid container
            PanelInternal grid_container = new PanelInternal();
            grid_container.Style.Add("display", "inline-block");
            // An int converts implicitly to a pixel Unit, giving a 900px by 210px box that matches
            // the 900px second page.
            grid_container.Width = 900;
            grid_container.Height = 210;
            grid_container.Style.Add("background-color", "#fff");
            grid_container.Style.Add("padding", "4px 3px 3px 0px");
            grid_container.CssClass = "wrapper";

            grid_container.ControlID = "SerializationGridPropertyConfig_Grid";
            
            // The grid is given its header columns below but no rows.
            SourceCode.Forms.Web.Controls.Grid columnConfigGrid = new SourceCode.Forms.Web.Controls.Grid();
            columnConfigGrid.ID = "SerializationGrid_ColumnConfigGrid";
            columnConfigGrid.Style.Add("padding", "4px 3px 3px 0px");
            columnConfigGrid.Width = new Unit(900, UnitType.Pixel);
            // Thirteen header columns sized as percentages of the 900px grid: 8% is 72px, and the
            // 7% of the Header-Text Align column is 63px.
            columnConfigGrid.Columns.Add(new SourceCode.Forms.Web.Controls.GridColumn() { DisplayText = "Primary Key", DataType = SourceCode.Forms.Web.Controls.GridColumn.DataTypes.Number, Width = "8%" });
            columnConfigGrid.Columns.Add(new SourceCode.Forms.Web.Controls.GridColumn() { DisplayText = "Column", DataType = SourceCode.Forms.Web.Controls.GridColumn.DataTypes.Number, Width = "8%" });
            columnConfigGrid.Columns.Add(new SourceCode.Forms.Web.Controls.GridColumn() { DisplayText = "Visible", DataType = SourceCode.Forms.Web.Controls.GridColumn.DataTypes.Number, Width = "8%" });
            columnConfigGrid.Columns.Add(new SourceCode.Forms.Web.Controls.GridColumn() { DisplayText = "ReadOnly", DataType = SourceCode.Forms.Web.Controls.GridColumn.DataTypes.Number, Width = "8%" });
            columnConfigGrid.Columns.Add(new SourceCode.Forms.Web.Controls.GridColumn() { DisplayText = "Sortable", DataType = SourceCode.Forms.Web.Controls.GridColumn.DataTypes.Number, Width = "8%" });
            columnConfigGrid.Columns.Add(new SourceCode.Forms.Web.Controls.GridColumn() { DisplayText = "Header", DataType = SourceCode.Forms.Web.Controls.GridColumn.DataTypes.Number, Width = "8%" });
            columnConfigGrid.Columns.Add(new SourceCode.Forms.Web.Controls.GridColumn() { DisplayText = "Width", DataType = SourceCode.Forms.Web.Controls.GridColumn.DataTypes.Number, Width = "8%" });
            columnConfigGrid.Columns.Add(new SourceCode.Forms.Web.Controls.GridColumn() { DisplayText = "Type", DataType = SourceCode.Forms.Web.Controls.GridColumn.DataTypes.Number, Width = "8%" });
            columnConfigGrid.Columns.Add(new SourceCode.Forms.Web.Controls.GridColumn() { DisplayText = "Format", DataType = SourceCode.Forms.Web.Controls.GridColumn.DataTypes.Number, Width = "8%" });
            columnConfigGrid.Columns.Add(new SourceCode.Forms.Web.Controls.GridColumn() { DisplayText = "Icon", DataType = SourceCode.Forms.Web.Controls.GridColumn.DataTypes.Number, Width = "8%" });
            columnConfigGrid.Columns.Add(new SourceCode.Forms.Web.Controls.GridColumn() { DisplayText = "Text-Align", DataType = SourceCode.Forms.Web.Controls.GridColumn.DataTypes.Number, Width = "8%" });
            columnConfigGrid.Columns.Add(new SourceCode.Forms.Web.Controls.GridColumn() { DisplayText = "Header-Text Align", DataType = SourceCode.Forms.Web.Controls.GridColumn.DataTypes.Number, Width = "7%" });
            columnConfigGrid.Columns.Add(new SourceCode.Forms.Web.Controls.GridColumn() { DisplayText = "Source", DataType = SourceCode.Forms.Web.Controls.GridColumn.DataTypes.Number, Width = "8%" });

            LabelInternal columnConfigLabel = new LabelInternal();
            columnConfigLabel.Text = SourceCode.Forms.Controls.Web.ManagementControlPack.Properties.SerializationGrid.ColumnConfigLabelText;
            columnConfigLabel.Style.Add("font-weight", "bold");
            columnConfigLabel.Style.Add("padding-left", "4px");
            grid_container.Controls.Add(columnConfigLabel);

            //Horizontal line
            HtmlGenericControlInternal headerHR = new HtmlGenericControlInternal();
            headerHR.InnerHtml = "<hr/>";
            grid_container.Controls.Add(headerHR);
            // Children render in the order added: the label, then the rule, then the grid.
            grid_container.Controls.Add(columnConfigGrid);

            // Nests the grid box inside second_config, so it renders after the three form fields.
            second_config.Controls.Add(grid_container);
            // Page wrapper
            PanelInternal pg_wrapper = new PanelInternal
           {
               Controls = { secondPageContainer },
               CssClass = "wrapper",
               ControlID = "SerializationGridPropertyConfig_Main"
           };

           // pg_wrapper is the only parent of secondPageContainer, so this call is where the
           // second page is written.
           pg_wrapper.RenderControl(writer);

            // The hidden textbox is written last and empty. display:none keeps it off screen while
            // leaving it in the markup under its fixed ID.
            var propertiesXML = new TextBoxInternal { ControlID = "propertyConfig_propertiesXml" };
            propertiesXML.Style.Add("display", "none");
            propertiesXML.RenderControl(writer);
        }
    }
}
