// ReSharper disable CheckNamespace
namespace SourceCode.Forms.Controls.Web.PropertyConfiguration
{
    using System.Web.UI;
    using SourceCode.Forms.Controls.Web.Properties;
    using SourceCode.Forms.Controls.Web.Shared;
    using SourceCode.Forms.Controls.Web.Utilities;
    using SourceCode.Forms.Web.Controls;

    // ReSharper restore CheckNamespace

    /// <summary>
    /// Represents a PropertyConfiguration component for the Tree control.
    /// </summary>
    public class TreePropertyConfig : PropertyConfigurationBase
    {
        /// <summary>
        /// Initializes the <see cref="TreePropertyConfig"/> class.
        /// </summary>
        public TreePropertyConfig()
        {
            // Registers the client script under the key "TreeConfig"; the stylesheet on the next
            // line uses the same key.
            CodePaths.Add("TreeConfig", "SourceCode.Forms.Controls.Web.Tree.PropertyConfiguration.JS.TreePropertyConfig.js");
            FormattingPaths.Add("TreeConfig", "SourceCode.Forms.Controls.Web.Tree.PropertyConfiguration.CSS.TreePropertyConfig.css");

            // Sets the Name this configuration component is known by.
            Name = "Tree";
        }

        /// <summary>
        /// Acts as a quasi-constructor for the class.
        /// </summary>
        /// <param name="writer">Writer which the output is rendered to.</param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // Builds the whole markup afresh on each call and writes it straight to the writer,
            // without adding anything to this control's own Controls collection. The container
            // carries nine localized messages as HTML attributes, so the text goes out with the
            // markup instead of being rendered as visible content.
            var mainContainer = new PanelInternal { ControlID = "TreePropertyConfiguration_mainPanel" };
            mainContainer.Attributes.Add("mainPopupHead", TreeConfigResources.MainPopupHead);
            mainContainer.Attributes.Add("catPopupHead", TreeConfigResources.CatPopupHead);
            mainContainer.Attributes.Add("editItemPopupHead", TreeConfigResources.EditItemPopupHead);
            mainContainer.Attributes.Add("noTopSoChosen", TreeConfigResources.NoTopSoChosen);
            mainContainer.Attributes.Add("noCatSoChosen", TreeConfigResources.NoCatSoChosen);
            mainContainer.Attributes.Add("deleteSOItem", TreeConfigResources.DeleteSOItem);
            mainContainer.Attributes.Add("tooManySoChildren", TreeConfigResources.TooManySoChildren);
            mainContainer.Attributes.Add("onlyRootNode", TreeConfigResources.OnlyRootNode);
            mainContainer.Attributes.Add("unspecifiedDisplayProperty", TreeConfigResources.UnspecifiedDisplayProperty);

            // The top section is a wrapper Panel whose template content is a labelled lookup box
            // for the top item.
            var topPanel = new PanelInternal { ControlID = "topTreePropertyConfig_Panel" };
            mainContainer.Controls.Add(topPanel);

            // Scrolling is turned off only for this top wrapper; the other wrapper panels below
            // keep their default scrolling.
            var innerTopPanel = new Panel { Behavior = Panel.Behaviors.WrapperPanel, Scrolling = false };
            topPanel.Controls.Add(innerTopPanel);

            var topSoLabel = new FormField { Text = TreeConfigResources.TopSOLabel };

            // The lookup box is read-only and has no icon. Its ID and ButtonID give the text box
            // and its button fixed identifiers in the output.
            var lookupBox = new LookupBox
            {
                ID = "TreePropertyConfiguration_topSO",
                ButtonID = "TreePropertyConfiguration_soLink",
                ReadOnly = true,
                Icon = "none"
            };

            // Nesting the lookup box inside the FormField renders it together with the top label.
            topSoLabel.Controls.Add(lookupBox);

            var topTemplate = new GenericTemplateImplementation();
            innerTopPanel.Content = topTemplate;
            topTemplate.InstantiateControls.Add(topSoLabel);

            // The bottom section pairs a toolbar with an empty content area.
            var bottomPanel = new PanelInternal { ControlID = "TreePropertyConfiguration_bottomPanel" };
            mainContainer.Controls.Add(bottomPanel);

            var mainSoPanel = new Panel { Behavior = Panel.Behaviors.WrapperPanel };
            bottomPanel.Controls.Add(mainSoPanel);

            // The template assigned to Toolbars nests ToolbarGroup, then Toolbar, then four
            // ToolbarButtons: edit, remove, get children and get all children.
            var menuTemplate = new GenericTemplateImplementation();

            mainSoPanel.Toolbars = menuTemplate;

            var buttonGroup = new ToolbarGroup();
            menuTemplate.InstantiateControls.Add(buttonGroup);

            var buttonGroupSoTree = new Toolbar();
            buttonGroup.Controls.Add(buttonGroupSoTree);
            buttonGroupSoTree.Controls.Add(new ToolbarButton("editSoTree", TreeConfigResources.EditItemName, "edit", TreeConfigResources.EditItemDesc, true));
            buttonGroupSoTree.Controls.Add(new ToolbarButton("removeSoTree", TreeConfigResources.RemoveItemName, "delete", TreeConfigResources.RemoveItemDesc, true));
            // The get children and get all children buttons pass the same "edit" argument as the
            // edit button.
            buttonGroupSoTree.Controls.Add(new ToolbarButton("getChildrenSoTree", TreeConfigResources.GetChildrenItemName, "edit", TreeConfigResources.GetChildrenItemDesc, true));
            buttonGroupSoTree.Controls.Add(new ToolbarButton("getAllChildrenSoTree", TreeConfigResources.GetAllChildrenItemName, "edit", TreeConfigResources.GetAllChildrenItemDesc, true));

            // This panel has no children of its own and only gives the selected-tree area an
            // identifiable element.
            var innerSoPanel = new PanelInternal { ControlID = "TreePropertyConfiguration_SelectedSoTreeInside" };
            var innerSoTemplate = new GenericTemplateImplementation();
            mainSoPanel.Content = innerSoTemplate;
            innerSoTemplate.InstantiateControls.Add(innerSoPanel);

            // Rendering here writes the main container before the panels below are built. Each
            // later block is rendered straight into the writer, so the output holds five sibling
            // blocks in this order: main container, category panel, edit-item panel and two hidden
            // text boxes.
            mainContainer.RenderControl(writer);

            // The category panel is a wrapper Panel around an empty PanelInternal with its own
            // ControlID.
            var catPanel = new PanelInternal { ControlID = "TreePropertyConfiguration_catPanel" };
            var catWrapper = new Panel { Behavior = Panel.Behaviors.WrapperPanel };
            catPanel.Controls.Add(catWrapper);

            var catWrapperCont = new PanelInternal { ControlID = "TreePropertyConfiguration_TreeCont" };

            var catTemplate = new GenericTemplateImplementation();
            catWrapper.Content = catTemplate;
            catTemplate.InstantiateControls.Add(catWrapperCont);
            catPanel.RenderControl(writer);

            // The edit-item panel gets a fixed height of 53px, set inline.
            var editSoItemPanel = new PanelInternal { ControlID = "TreePropertyConfiguration_editSoItemPanel" };
            editSoItemPanel.Style.Add("height", "53px");

            var editSoItemPanelContainer = new Panel { Behavior = Panel.Behaviors.WrapperPanel };
            var editSoItemTemplate = new GenericTemplateImplementation();

            // The value and display fields each hold one drop-down list. Both lists share the CSS
            // class valuePartTreeDropDown and have separate ControlIDs.
            var valueField = new FormField { Text = TreeConfigResources.ValueProp, ID = "TreePropertyConfiguration_leafSOIDPanel" };
            valueField.Controls.Add(new DropDownListInternal { ControlID = "TreePropertyConfiguration_leafSOID", CssClass = "valuePartTreeDropDown" });
            editSoItemTemplate.InstantiateControls.Add(valueField);

            var displayField = new FormField { Text = TreeConfigResources.DisplayProp, ID = "TreePropertyConfiguration_leafSODisplayPanel" };
            displayField.Controls.Add(new DropDownListInternal { ControlID = "TreePropertyConfiguration_leafSODisplay", CssClass = "valuePartTreeDropDown" });
            editSoItemTemplate.InstantiateControls.Add(displayField);

            editSoItemPanelContainer.Content = editSoItemTemplate;

            editSoItemPanel.Controls.Add(editSoItemPanelContainer);
            editSoItemPanel.RenderControl(writer);

            // Two text boxes hidden with display:none end the output, one for properties XML and
            // one for property associations.
            var propXmlTb = new TextBoxInternal { ControlID = "TreePropertyConfiguration_propertiesXml" };
            propXmlTb.Style.Add("display", "none");
            propXmlTb.RenderControl(writer);

            // The variable is reused for the second box; the first box was already rendered, so
            // both appear in the output.
            propXmlTb = new TextBoxInternal { ControlID = "TreePropertyConfiguration_soPropAssoc" };
            propXmlTb.Style.Add("display", "none");
            propXmlTb.RenderControl(writer);
        }
    }
}
