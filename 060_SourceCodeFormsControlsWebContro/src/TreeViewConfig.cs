/*
 * Builds and writes the tree view's property-configuration UI during rendering. The root panel
 * holds a preview pane with a toolbar and an empty list. It also holds a BodyTemplate div
 * containing an accordion tab box with a Configuration tab and an Icon tab. The private builders
 * fill the tab bodies with data-source and icon-source inputs. Localized texts are attached to the
 * root as loc-prefixed attributes. Most child ids pass through Id, so they share the
 * SFTreeViewConfig_ prefix; the few literal ids do not.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.ControlPack.Properties;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
	/// <summary>
	/// All of this control's UI is built inside RenderControl, and the private builders are called
	/// only from there.
	/// </summary>
	public class TreeViewConfig : PropertyConfigurationBase
	{
		/// <summary>
		/// Prefix is the root panel's own id, and through Id it is also the leading part of most
		/// child ids.
		/// </summary>
		private const string Prefix = "SFTreeViewConfig";

		public TreeViewConfig()
		{
			Name = "TreeViewPropertyConfig";
		}

		#region Private Methods

		/// <summary>
		/// Builds the Configuration tab body. A bold General section holds the SmartObject lookup,
		/// the method drop-down with a rule button, the display lookup, the ID and Value
		/// drop-downs, and the Selectable and Recursive check boxes. A bold Parent section follows
		/// with two drop-downs. Each field gets an AlternateCssClass that names its row.
		/// </summary>
		private PanelInternal CreateDataSourcePanel()
		{
			PanelInternal parentRow = Helper.CreatePanel(null, "wrapper");

			#region Data Source

			PanelInternal dataSourceRow = Helper.CreatePanel(null, "wrapper");
			dataSourceRow.Style.Add("margin-top", "5px");
			parentRow.Controls.Add(dataSourceRow);

			// ff is reused for each field in turn; every field is added to the indented section
			// before the next assignment replaces it.
			FormField ff = null;
			FormField dataSourceSection = new FormField("", Tree.TextGeneral);
			dataSourceSection.BoldLabel = true;

			dataSourceRow.Controls.Add(dataSourceSection);
			// The fields go into this panel, not into dataSourceRow, so they render 18px indented
			// below the section label.
			PanelInternal sourceTabIndentSection = new PanelInternal();
			sourceTabIndentSection.Style.Add("margin-left", "18px");
			dataSourceRow.Controls.Add(sourceTabIndentSection);

			ff = Helper.CreateLookupField(Tree.TextSmartObject + ":", Id("SmartObject"), Id("SmartObjectButton"), "none", "Select SmartObject", "tree-smo-lookup");
			ff.AlternateCssClass = "sfc-tree-config-smartobject-row";
			sourceTabIndentSection.Controls.Add(ff);

			ff = Helper.CreateDropDownField(Tree.TextMethod + ":", Id("SmartObjectMethod"), "icon-control tree-smo-method");
			ff.AlternateCssClass = "sfc-tree-config-method-row";

			// The "..." anchor is added inside the method field after its drop-down, so it renders
			// next to the method selector; the javascript:; href keeps a click from navigating.
			HtmlGenericControlInternal ruleTrackRedirectButton = Helper.CreateTag("a", Id("RuleButton"), "input-control-buttons twisty-button rule-configuration-button tree-rule-configuration-button");
			ruleTrackRedirectButton.Attributes.Add("href", "javascript:;");
			ruleTrackRedirectButton.InnerText = "...";
			ff.Controls.Add(ruleTrackRedirectButton);

			sourceTabIndentSection.Controls.Add(ff);

			ff = Helper.CreateLookupField(Tree.TextDisplay + ":", Id("Display"), Id("DisplayButton"), "none", null, "");
			// The display lookup gets no watermark. The cast that follows relies on the lookup box
			// being the field's first child so it can mark the box readonly.
			ff.AlternateCssClass = "sfc-tree-config-display-template-row";
			((LookupBox)ff.Controls[0]).Attributes.Add("readonly", "readonly");
			sourceTabIndentSection.Controls.Add(ff);

			ff = Helper.CreateDropDownField(string.Format("{0}:", Tree.TextId), Id("ID"), "icon-control");
			ff.AlternateCssClass = "sfc-tree-config-id-property-row";
			sourceTabIndentSection.Controls.Add(ff);

			ff = Helper.CreateDropDownField(string.Format("{0}:", Tree.TextValue), Id("Value"), "icon-control");
			ff.AlternateCssClass = "sfc-tree-config-value-property-row";
			sourceTabIndentSection.Controls.Add(ff);

			CheckBoxInternal selectableCheckBox = new CheckBoxInternal();
			selectableCheckBox.ControlID = Id("Selectable");
			// Selectable starts checked, while Recursive starts unchecked.
			selectableCheckBox.Checked = true;

			ff = Helper.CreateField(Tree.DataSourceSelectableOption, selectableCheckBox, Tree.DataSourceSelectableTooltip);
			ff.AlternateCssClass = "sfc-tree-config-selectable-option-row";

			sourceTabIndentSection.Controls.Add(ff);

			CheckBoxInternal recursiveCheckBox = new CheckBoxInternal();
			recursiveCheckBox.ControlID = Id("Recursive");
			ff = Helper.CreateField(Tree.DataSourceRecursiveOption, recursiveCheckBox);
			ff.AlternateCssClass = "sfc-tree-config-recursive-option-row";
			sourceTabIndentSection.Controls.Add(ff);

			// This section's id is a literal that does not go through Id, so it has no
			// SFTreeViewConfig_ prefix.
			dataSourceSection = new FormField("SFTreeViewParentField", "Parent");
			dataSourceSection.BoldLabel = true;

			dataSourceRow.Controls.Add(dataSourceSection);
			sourceTabIndentSection = new PanelInternal();
			sourceTabIndentSection.Style.Add("margin-left", "18px");
			sourceTabIndentSection.Style.Add("margin-top", "10px");
			dataSourceRow.Controls.Add(sourceTabIndentSection);

			ff = Helper.CreateDropDownField(string.Format("{0} {1}:", Tree.TextParent, Tree.TextSmartObject), Id("ParentSmartObject"), "");
			ff.AlternateCssClass = "sfc-tree-config-parent-smartobject-row";
			sourceTabIndentSection.Controls.Add(ff);

			ff = Helper.CreateDropDownField(string.Format("{0} {1}:", Tree.TextParent, Tree.TextProperty), Id("ParentProperty"), "icon-control");
			ff.AlternateCssClass = "sfc-tree-config-parent-property-row";
			sourceTabIndentSection.Controls.Add(ff);

			#endregion Data Source

			return parentRow;
		}

		/// <summary>
		/// Builds the Icon tab body as one radio group that picks the icon source. The options are
		/// NONE; STATIC with an icon lookup; DYNAMIC with a property drop-down; and CONDITIONAL
		/// with a condition text box.
		/// </summary>
		private PanelInternal CreateIconPanel()
		{
			PanelInternal parentRow = Helper.CreatePanel(null, "wrapper");

			PanelInternal row = Helper.CreatePanel(null, "wrapper");
			row.Style.Add("margin-top", "5px");
			parentRow.Controls.Add(row);

			HtmlGenericControlInternal radioButtonNone = Helper.CreateRadioButtonDiv(Id("RadIconNone"), Tree.TextNone, "NONE");
			row.Controls.Add(radioButtonNone);

			HtmlGenericControlInternal iconSingle = Helper.CreateRadioButtonDiv(Id("RadIconSingle"), Tree.TextStatic, "STATIC");
			iconSingle.Style.Add("margin-top", "5px");
			row.Controls.Add(iconSingle);
			// Each option's extra inputs sit in their own indented panel placed right after its
			// radio div; the panel variable is reassigned for each option.
			PanelInternal panel = new PanelInternal();
			panel.CssClass = "tree-config-static-icon-tab-indent";
			row.Controls.Add(panel);

			FormField textBoxField;
			textBoxField = Helper.CreateLookupField(Tree.TextIcon + ":", Id("StaticIcon"), Id("StaticIconButton"));
			panel.Controls.Add(textBoxField);

			HtmlGenericControlInternal iconFromCard = Helper.CreateRadioButtonDiv(Id("RadIconSmartObject"), Tree.TextDynamic, "DYNAMIC");
			iconFromCard.Style.Add("margin-top", "5px");
			row.Controls.Add(iconFromCard);

			panel = new PanelInternal();
			panel.CssClass = "tree-config-dynamic-icon-tab-indent";
			row.Controls.Add(panel);

			FormField dropDownField;
			dropDownField = Helper.CreateDropDownField(Tree.TextProperty + ":", Id("IconProperty"), "icon-control");
			panel.Controls.Add(dropDownField);

			// The conditional option is created disabled and hidden with display:none. The panel
			// holding its disabled text box is also hidden and shares the conditional-field class.
			HtmlGenericControlInternal radioButtonConditional = Helper.CreateRadioButtonDiv(Id("RadIconConditional"), Tree.TextConditional, "CONDITIONAL", false);
			radioButtonConditional.Style.Add("margin-top", "5px");
			radioButtonConditional.Attributes.Add("class", "conditional-field");
			radioButtonConditional.Style.Add("display", "none");
			row.Controls.Add(radioButtonConditional);

			FormField condition = Helper.CreateTextBoxField(Id("ConditionTextBox"), Tree.TextConditional, false);

			panel = new PanelInternal();
			panel.CssClass = "tree-config-dynamic-icon-tab-indent conditional-field";
			panel.Style.Add("display", "none");
			panel.Controls.Add(condition);
			row.Controls.Add(panel);

			return parentRow;
		}

		/// <summary>
		/// Builds the preview pane as a table. Its first row holds a toolbar with Add, Remove, Move
		/// Up and Move Down buttons, and its second row holds an empty list.
		/// </summary>
		private HtmlGenericControlInternal CreateTreePreview()
		{
			HtmlGenericControlInternal previewWrapper = Helper.CreateTag("div", Id("TreePreview"), "sfc-treeconfig");
			HtmlGenericControlInternal previewDataTable = Helper.CreateTag("div", null, "sfc-treepreview tree");
			previewWrapper.Controls.Add(previewDataTable);

			HtmlGenericControlInternal table = Helper.CreateTag("table", null, "sfc-treepreview");
			previewDataTable.Controls.Add(table);

			HtmlGenericControlInternal tr = Helper.CreateTag("tr", null, null);

			PanelInternal tableToolbar = new PanelInternal();
			tableToolbar.CssClass = "wrapper filter-body-top-border";

			Toolbar toolBar = new Toolbar();

			ToolbarButton addButton = new ToolbarButton(Id("AddButton"));
			addButton.Text = Tree.ToolbarAdd;
			addButton.ButtonClass = "toolbar-button toolbar-button-inline add";
			toolBar.Controls.Add(addButton);

			ToolbarButton removeButton = new ToolbarButton(Id("RemoveButton"));
			removeButton.Text = Tree.ToolbarRemove;
			removeButton.ButtonClass = "toolbar-button toolbar-button-inline delete";
			toolBar.Controls.Add(removeButton);

			// The move buttons have no text and start with the disabled class.
			ToolbarButton btnUp = new ToolbarButton(Id("MoveUpButton"));
			btnUp.ButtonClass = "toolbar-button toolbar-button-inline arrowup disabled";
			toolBar.Controls.Add(btnUp);

			ToolbarButton btnDown = new ToolbarButton(Id("MoveDownButton"));
			btnDown.ButtonClass = "toolbar-button toolbar-button-inline arrowdown disabled";
			toolBar.Controls.Add(btnDown);

			tableToolbar.Controls.Add(toolBar);

			HtmlGenericControlInternal td = Helper.CreateTag("td", null, null);
			td.Controls.Add(tableToolbar);
			tr.Controls.Add(td);

			table.Controls.Add(tr);
			HtmlGenericControlInternal tr2 = Helper.CreateTag("tr", null, null);

			HtmlGenericControlInternal td2 = Helper.CreateTag("td", null, null);
			HtmlGenericControlInternal tableBody = Helper.CreateTag("div", null, "sfc-treepreview body-content");
			// This list's id is the literal treeView and does not go through Id.
			HtmlGenericControlInternal ul = Helper.CreateTag("ul", "treeView", null);

			tableBody.Controls.Add(ul);
			td2.Controls.Add(tableBody);
			tr2.Controls.Add(td2);
			table.Controls.Add(tr2);
			return previewWrapper;
		}

		#endregion Private Methods

		#region Overrides

		/// <summary>
		/// Builds the whole control tree into a new root panel on every call and renders it
		/// straight to writer. The built controls are not stored on this instance, and the base
		/// RenderControl is not called.
		/// </summary>
		public override void RenderControl(HtmlTextWriter writer)
		{
			var mainRow = Helper.CreatePanel(Prefix, "wrapper sfc-treeview-config");

			#region This is the start of the html needed for the tree preview

			HtmlGenericControlInternal mainContent = Helper.CreateTag("div", null, "mainContent");
			HtmlGenericControlInternal outerTable = Helper.CreateTag("table", null, null);
			HtmlGenericControlInternal outerRow = Helper.CreateTag("tr", null, null);
			HtmlGenericControlInternal outerCell = Helper.CreateTag("td", null, "treeview-configTree");
			// The preview goes in the left cell and an empty mainContent div in the right cell.
			HtmlGenericControlInternal mainContentCell = Helper.CreateTag("td", null, "treeview-Main");

			outerCell.Controls.Add(CreateTreePreview());
			mainContentCell.Controls.Add(mainContent);

			outerRow.Controls.Add(outerCell);
			outerRow.Controls.Add(mainContentCell);

			outerTable.Controls.Add(outerRow);
			mainRow.Controls.Add(outerTable);

			#endregion This is the end of the html needed for the tree preview

			#region Setting up the main HTML - Originaly Tab setup for Editing Tree System.

			// The tab control's header table and body are left empty here; the tab box with the
			// actual tabs goes into the separate BodyTemplate div.
			HtmlGenericControlInternal tabControl = Helper.CreateTag("div", Id("TabControl"), "");
			mainRow.Controls.Add(tabControl);
			// An empty id passed to CreateTag leaves ControlID unset.
			HtmlGenericControlInternal tabs = Helper.CreateTag("div", "", "sfc-vertical-tab tabs");
			tabControl.Controls.Add(tabs);
			HtmlGenericControlInternal tblControl = Helper.CreateTag("table", "", "sfc-vertical-tab");

			tabs.Controls.Add(tblControl);
			HtmlGenericControlInternal tabBody = Helper.CreateTag("div", "", "sfc-vertical-tab body-content");
			tabControl.Controls.Add(tabBody);

			HtmlGenericControlInternal bodyTemplate = Helper.CreateTag("div", Id("BodyTemplate"), "");
			// The template is written with a visibility:collapsed style.
			bodyTemplate.Attributes.Add("style", "visibility:collapsed");
			mainRow.Controls.Add(bodyTemplate);

			Tabs sourceTabs = new Tabs(Id("SourceTabs"));
			TabBody tabBodyConfig = new TabBody(Id("ConfigTabBody"));
			TabBody tabBodyIcon = new TabBody(Id("IconTabBody"));
			TabBox tabBoxConfig = new TabBox(Id("TabBox"));
			// Accordion behaviour is set on the tab box that holds the tab strip and both tab
			// bodies.
			tabBoxConfig.Behavior = Behaviors.Accordion;
			tabBoxConfig.Controls.Add(sourceTabs);
			tabBoxConfig.Controls.Add(tabBodyConfig);
			tabBoxConfig.Controls.Add(tabBodyIcon);

			bodyTemplate.Controls.Add(tabBoxConfig);

			#region Main tab

			// The Configuration tab is the one selected at first, and its body receives the data
			// source panel.
			Tab tabSettings = new Tab(Id("ConfigTab"), Tree.TabConfiguration);
			tabSettings.Selected = true;
			tabSettings.Disabled = false;
			tabSettings.Visible = true;
			tabSettings.Icon = "treeconfig-settings";
			tabBodyConfig.Controls.Add(CreateDataSourcePanel());

			sourceTabs.Controls.Add(tabSettings);

			// Icon tab

			tabSettings = new Tab(Id("IconTab"), Tree.TextIcon);
			// tabSettings now refers to the Icon tab, which starts unselected; its body receives
			// the icon panel.
			tabSettings.Selected = false;
			tabSettings.Disabled = false;
			tabSettings.Visible = true;
			tabSettings.Icon = "treeconfig-iconsource";
			tabBodyIcon.Controls.Add(CreateIconPanel());

			sourceTabs.Controls.Add(tabSettings);
			PanelInternal displayTemplatePanel = new PanelInternal();
			// This id is fixed and does not go through Id.
			displayTemplatePanel.ControlID = "propertyConfig_DisplayTemplatePanel";

			mainRow.Controls.Add(displayTemplatePanel);
			#endregion Main tab

			#endregion Setting up the main HTML - Originaly Tab setup for Editing Tree System.

			// Each localized text is written into the markup as a loc-prefixed attribute on the
			// root panel.
			mainRow.Attributes.Add("locPopupHeader", Tree.ConfigureDataSourceHeader);
			mainRow.Attributes.Add("locErrorSelectSmartObject", Tree.ErrorSelectSmartObject);
			mainRow.Attributes.Add("locWarningRemoveSource", Tree.WarningRemoveSource);
			mainRow.Attributes.Add("locErrorCouldNotLoadRuleFilter", Tree.ErrorCouldNotLoadRuleFilter);
			mainRow.Attributes.Add("locSelectSmartObjectHeader", Tree.SelectSmartObjectHeader);
			mainRow.Attributes.Add("locIconTab_DynamicIcon", Tree.IconTab_DynamicIcon);
			mainRow.Attributes.Add("locTextSmartObject", Tree.TextSmartObject);
			mainRow.Attributes.Add("locTextCustom", Tree.TextCustom);
			mainRow.Attributes.Add("locInfoCouldNotLoadImages", Tree.InfoCouldNotLoadImages);
			mainRow.Attributes.Add("locConfigureSmartObjectNode", Tree.ConfigureSmartObject);
			mainRow.Attributes.Add("locErrorNoListMethod", Tree.ErrorNoListMethod);
			mainRow.Attributes.Add("locErrorAtLeastOneSelectableSource", Tree.ErrorAtLeastOneSelectableSource);

			mainRow.RenderControl(writer);
		}

		#endregion Overrides

		/// <summary>
		/// Joins Prefix and name with an underscore; for example, Id("SmartObject") returns
		/// "SFTreeViewConfig_SmartObject".
		/// </summary>
		private string Id(string name)
		{
			return string.Format("{0}_{1}", Prefix, name);
		}
	}
}
