/*
 * Writes the server-side markup for a pattern property dialog as three consecutive parts: a browse
 * panel with a read-only grid and toolbar, an edit panel with a warning and an accordion form, and
 * a hidden text box. The constructor records a script path, a stylesheet path, a display name and
 * the thread's current culture. GetResourceString uses that culture for every localized string.
 * The browse wrapper also carries localized validation, confirmation and popup-header texts as
 * attributes in the rendered markup.
 */
namespace SourceCode.Forms.Controls.Web.PatternConfiguration
{
	using System.Globalization;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Threading;
	using SourceCode.Forms.Controls.Web.Shared;
	using SourceCode.Forms.Controls.Web.Shared.Attributes;
	using SourceCode.Forms.Controls.Web.Utilities;
	using SourceCode.Forms.Web.Controls;
	using SourceCode.Forms.Web.Controls.Input;
	using Panel = SourceCode.Forms.Web.Controls.Panel;

    public class PatternPropertyConfig : PropertyConfigurationBase
	{
		/// <summary>
		/// Captured once in the constructor, so later culture changes on the thread do not affect
		/// the strings this instance renders.
		/// </summary>
		private CultureInfo resourceCulture;

		public PatternPropertyConfig()
        {
			this.HandleExtraPaths(new string[] {"PatternConfig:SourceCode.Forms.Controls.Web.PatternConfiguration.JS.PatternPropertyConfig.js" }, new string[] {"PatternConfig:SourceCode.Forms.Controls.Web.PatternConfiguration.CSS.PatternPropertyConfig.css" });
			this.Name = "Pattern";
			this.resourceCulture = Thread.CurrentThread.CurrentCulture;
		}

		public override void RenderControl(HtmlTextWriter writer)
		{
            #region Browse panel

			var mainPanel = new PanelInternal { ControlID = "patternPropertyConfigWrapper" };
			// Eight localized strings are attached to the wrapper as attributes, so they are part
			// of the markup without being displayed.
			mainPanel.Attributes.Add("locDeleteConfimation", this.GetResourceString("PatternDeleteConfirmation"));
			mainPanel.Attributes.Add("locNameValidation", this.GetResourceString("NameValidation"));
			mainPanel.Attributes.Add("locPatternValidation", this.GetResourceString("PatternValidation"));
			mainPanel.Attributes.Add("locMessageValidation", this.GetResourceString("MessageValidation"));
			mainPanel.Attributes.Add("locPatternExistsValidation", this.GetResourceString("PatternExistsValidation"));
			mainPanel.Attributes.Add("locPopupHeader_Patterns", this.GetResourceString("PopupHeader_Patterns"));
			mainPanel.Attributes.Add("locPopupHeader_AddPattern", this.GetResourceString("PopupHeader_AddPattern"));
			mainPanel.Attributes.Add("locPopupHeader_EditPattern", this.GetResourceString("PopupHeader_EditPattern"));


			// Five columns are added in the order name, example, pattern, message, flags. Pattern
			// and flags are hidden. Sortable is set false on name, example and message, while
			// pattern and flags leave it at its default.
			var grid = new Grid {Behavior = Grid.Behaviors.ReadOnly, ID = "patternGrid"};

			GridColumn nameColumn = new GridColumn();
			nameColumn.Name = "nameHead";
			nameColumn.DisplayText = this.GetResourceString("NameHead");
			nameColumn.Width = "200px";
			nameColumn.Sortable = false;
			GridColumn exampleColumn = new GridColumn();
			exampleColumn.Name = "exampleHead";
			exampleColumn.DisplayText = this.GetResourceString("ExampleHead");
			exampleColumn.Width = "220px";
			exampleColumn.Sortable = false;
			GridColumn patternColumn = new GridColumn();
			patternColumn.Name = "patternHead";
			patternColumn.DisplayText = this.GetResourceString("PatternHead");
			patternColumn.Width = "300px";
			patternColumn.Hidden = true;
			GridColumn messageColumn = new GridColumn();
			messageColumn.Name = "messageHead";
			messageColumn.DisplayText = this.GetResourceString("MessageHead");
			// The message column gets a zero width with Modulus set, yet still has a localized
			// header.
			messageColumn.Width = "0px";
			messageColumn.Modulus = true;
			messageColumn.Sortable = false;
            GridColumn flagsColumn = new GridColumn();
            flagsColumn.Name = "flagsHead";
            flagsColumn.DisplayText = "";
            flagsColumn.Hidden = true;

			grid.Columns.Add(nameColumn);
			grid.Columns.Add(exampleColumn);
			grid.Columns.Add(patternColumn);
			grid.Columns.Add(messageColumn);
            grid.Columns.Add(flagsColumn);

			// The toolbar template is assigned to the grid before its group and buttons are added;
			// they reach the grid through this same template object.
			var toolbar = new GenericTemplateImplementation();
			grid.Toolbars = toolbar;
			

			var toolbarGroup = new ToolbarGroup();
			toolbar.InstantiateControls.Add(toolbarGroup);
			var toolbar_1 = new Toolbar();
			toolbarGroup.Controls.Add(toolbar_1);

			// The last constructor argument is false only for add and true for edit and remove;
			// dividers separate the three buttons.
			var addButton = new ToolbarButton("addPattern", this.GetResourceString("AddPattern"), "add", this.GetResourceString("AddPatternDesc"), false);
			toolbar_1.Controls.Add(addButton);
			toolbar_1.Controls.Add(new ToolbarDivider());

			var editButton = new ToolbarButton("editPattern", this.GetResourceString("EditPattern"), "edit", this.GetResourceString("EditPatternDesc"), true);
			toolbar_1.Controls.Add(editButton);
			toolbar_1.Controls.Add(new ToolbarDivider());

			var removeButton = new ToolbarButton("removePattern", this.GetResourceString("RemovePattern"), "delete", this.GetResourceString("RemovePatternDesc"), true);
            toolbar_1.Controls.Add(removeButton);

			mainPanel.Controls.Add(grid);
			// The browse panel is written before the edit panel is built, so it comes first in the
			// output.
			mainPanel.RenderControl(writer);
            #endregion

            #region edit pane

			// Edit pane: a warning panel with the custom-pattern CSS class sits above an accordion
			// whose content template holds four labelled fields.
			var editPanel = new PanelInternal { ControlID = "editpatternPropertyConfigWrapper" };

			var warningPanel = new Panel();
			warningPanel.CssClass = "custom-pattern";
            var warningLit = new LiteralControl(this.GetResourceString("PatternValidationEditWarning"));
            warningPanel.Controls.Add(warningLit);
            editPanel.Controls.Add(warningPanel);

			var editPatternPanel = new Panel { Behavior = Panel.Behaviors.AccordionItem };
			editPanel.Controls.Add(editPatternPanel);

			var editPatternPanelContent = new GenericTemplateImplementation();
			editPatternPanel.Content = editPatternPanelContent;


			// Name, pattern and message are marked Required on both the form field and its input,
			// example on neither; every input is capped by MaxLength at 200.
			var ffName = new FormField { Text = this.GetResourceString("NameLabel"), ID = "ffName", Required = true };
			var txtName = new Textbox {Required = true, ID = "txtName", MaxLength = 200};
			ffName.Controls.Add(txtName);
			editPatternPanelContent.InstantiateControls.Add(ffName);

			var ffExample = new FormField { Text = this.GetResourceString("ExampleLabel"), ID = "ffExample", Required = false };
			var txtExample = new Textbox{ Required = false, ID = "txtExample", MaxLength = 200};
			ffExample.Controls.Add(txtExample);
			editPatternPanelContent.InstantiateControls.Add(ffExample);

			var ffPattern = new FormField {Text = this.GetResourceString("PatternLabel"), ID = "ffPattern", Required = true};
			var txtPattern = new Textbox {Required = true, ID = "txtPattern", MaxLength = 200};
			ffPattern.Controls.Add(txtPattern);
			editPatternPanelContent.InstantiateControls.Add(ffPattern);

			var ffMessage = new FormField {Text = this.GetResourceString("MessageLabel"), ID = "ffMessage", Required = true};
			// Message uses a TextArea rather than a Textbox but keeps the same Required flag and
			// 200 limit.
			var txtMessage = new TextArea {Required = true, ID = "txtMessage", MaxLength = 200};
			ffMessage.Controls.Add(txtMessage);
			editPatternPanelContent.InstantiateControls.Add(ffMessage);

			editPanel.RenderControl(writer);
	        #endregion


			// Rendered last, after both panels, hidden by an inline display:none style.
			using (var propertiesTextArea = new TextBoxInternal { ControlID = "patternPropertyConfig_propertiesXml" })
			{
				propertiesTextArea.Style.Add("display", "none");
				propertiesTextArea.RenderControl(writer);
			}
		}

		/// <summary>
		/// Returns null when the resource set has no entry with that name for the captured culture
		/// or its fallbacks.
		/// </summary>
		private string GetResourceString(string name)
		{
			return Properties.PatternConfigResources.ResourceManager.GetString(name, this.resourceCulture);
		}
	}
}
