/*
 * Builds the server-side markup for a calendar picker property dialog. The constructor records a
 * script path, a stylesheet path, a display name and the thread's current culture. RenderControl
 * then writes a localized control tree to the writer: a fixed vertical two-pane layout with a
 * preview accordion in the top pane and a settings accordion of checkboxes, drop-down lists and
 * labels in the bottom pane. A hidden text box is written after that tree. Every visible label
 * comes from GetResourceString, so all text follows the culture captured at construction.
 */
namespace SourceCode.Forms.Controls.Web.CalendarPickerConfiguration
{
	using System.Globalization;
	using System.Threading;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using SourceCode.Forms.Controls.Web.Shared;
	using SourceCode.Forms.Controls.Web.Shared.Attributes;
	using SourceCode.Forms.Controls.Web.Utilities;
	using SourceCode.Forms.Web.Controls;
	using SourceCode.Forms.Web.Controls.Input;
	using Panel = SourceCode.Forms.Web.Controls.Panel;

	[ClientResources("SourceCode.Forms.Controls.Web.Properties.CalendarPickerConfigResources")]
	public class CalendarPickerPropertyConfig : PropertyConfigurationBase
	{
		/// <summary>
		/// Culture taken from the constructing thread. Resource lookups use it rather than whatever
		/// culture is current at render time, so a culture change after construction does not
		/// change the rendered text.
		/// </summary>
		private CultureInfo resourceCulture;

		public CalendarPickerPropertyConfig()
        {
			// Each path has a prefix before the colon and a dotted resource path after it; the
			// first array carries the .js path and the second the .css path.
			this.HandleExtraPaths(new string[] { "CalendarPickerConfig:SourceCode.Forms.Controls.Web.CalendarPickerConfiguration.JS.CalendarPickerPropertyConfig.js" }, new string[] { "CalendarPickerConfig:SourceCode.Forms.Controls.Web.CalendarPickerConfiguration.CSS.CalendarPickerPropertyConfig.css" });
			this.Name = "Calendar Picker";
			this.resourceCulture = Thread.CurrentThread.CurrentCulture;
		}

		public override void RenderControl(HtmlTextWriter writer)
		{
			// The wrapper and everything under it are rendered inside the using block, so the
			// whole tree is written out before the panel is disposed.
			using (var mainPanel = new PanelInternal { ControlID = "calendarPickerPropertyConfigWrapper" })
			{
				// The localized header goes onto the wrapper as an attribute, so it appears in the
				// markup without being shown as content.
				mainPanel.Attributes.Add("locPopupHeader_CalendarPicker", this.GetResourceString("HeaderTitle"));

				#region Main Layout

				// Non-resizable vertical split at full parent height; the top pane is added first,
				// so the preview renders above the settings.
				var paneContainer = new PaneContainer { PaneOrientation = PaneContainer.Orientation.Vertical, Resizable = false, Height = Unit.Percentage(100) };

				var cpTopPane = new Pane { Height = "58px" };
				var cpBottomPane = new Pane { Height = "200px" };
				
				paneContainer.Controls.Add(cpTopPane);
				paneContainer.Controls.Add(cpBottomPane);


				var previewPanel = new Panel { Behavior = Panel.Behaviors.AccordionItem };
				var settingsPanel = new Panel { Behavior = Panel.Behaviors.AccordionItem };
				

				// Preview accordion: the header is the localized title and the body is an empty
				// panel with ID dateTimeTextArea, which gets no content in this method.
				var previewPanelHeader = new GenericTemplateImplementation();
				previewPanelHeader.InstantiateControls.Add(new LiteralControl(this.GetResourceString("PreviewTitle")));
				previewPanel.Header = previewPanelHeader;

				var previewPanelContent = new GenericTemplateImplementation();
				var textArea = new PanelInternal { ControlID = "dateTimeTextArea" };
				previewPanelContent.InstantiateControls.Add(textArea);
				previewPanel.Content = previewPanelContent;


				// Despite its name, this template wraps the preview accordion and becomes the top
				// pane's content; the settings accordion reaches the bottom pane through
				// settingsPanelContent2.
				var settingsPanelContent = new GenericTemplateImplementation();
				settingsPanelContent.InstantiateControls.Add(previewPanel);
				cpTopPane.Content = settingsPanelContent;


				var settingsPanelHeader = new GenericTemplateImplementation();
				settingsPanelHeader.InstantiateControls.Add(new LiteralControl(this.GetResourceString("SettingsTitle")));
				settingsPanel.Header = settingsPanelHeader;

				var tabBodyContent = new GenericTemplateImplementation();

				// All settings rows go into this one panel and render in the order they are added:
				// date checkbox, first-day row, time checkbox, format row, minute label row,
				// second label row.
				var calendarPickerForm = new PanelInternal { ControlID = "CalendarPickerForm" };
				tabBodyContent.InstantiateControls.Add(calendarPickerForm);

				var dateCheckBoxArea = new PanelInternal { ControlID = "dateCheckBoxArea" };
				var timeCheckBoxArea = new PanelInternal { ControlID = "timeCheckBoxArea" };
				var formatTimeControlArea = new PanelInternal { ControlID = "formatTimeControlArea" };
				var formatTimeControlLabelArea = new PanelInternal { ControlID = "formatTimeControlLabelArea" };
				var formatTimeControlListArea = new PanelInternal { ControlID = "formatTimeControlListArea" };
				var minIntervalArea = new PanelInternal { ControlID = "minIntervalArea" };
				var minIntervalLabelArea = new PanelInternal { ControlID = "minIntervalLabelArea" };
				var secIntervalArea = new PanelInternal { ControlID = "secIntervalArea" };
				var secIntervalLabelArea = new PanelInternal { ControlID = "secIntervalLabelArea" };
				var firstDayArea = new PanelInternal { ControlID = "firstDayArea" };
				var firstDayAreaLabelArea = new PanelInternal { ControlID = "firstDayAreaLabelArea" };
				var firstDayAreaListArea = new PanelInternal { ControlID = "firstDayAreaListArea" };

				Checkbox showDateCheckBox = new Checkbox() { ID = "dateCheckBox", Label = this.GetResourceString("DateTitle") };
				dateCheckBoxArea.Controls.Add(showDateCheckBox);
				calendarPickerForm.Controls.Add(dateCheckBoxArea);

				// No items are added to this list here, so it renders empty; the format list below
				// is built the same way.
				DropDownListInternal firstDayList = new DropDownListInternal() { ControlID = "firstDayControl" };

				LiteralControl firstDayTitle = new LiteralControl(this.GetResourceString("FirstDayTitle"));
				// Each label literal gets its own ID and sits in a label area next to a separate
				// list area inside the row panel.
				firstDayTitle.ID = "firstDayControlLabel";

				firstDayAreaLabelArea.Controls.Add(firstDayTitle);
				firstDayAreaListArea.Controls.Add(firstDayList);

				firstDayArea.Controls.Add(firstDayAreaLabelArea);
				firstDayArea.Controls.Add(firstDayAreaListArea);

				calendarPickerForm.Controls.Add(firstDayArea);

				Checkbox showTimeCheckBox = new Checkbox() { ID = "timeCheckBox", Label = this.GetResourceString("TimeTitle") };
				timeCheckBoxArea.Controls.Add(showTimeCheckBox);
				calendarPickerForm.Controls.Add(timeCheckBoxArea);

				DropDownListInternal formatTimeControlsList = new DropDownListInternal() { ControlID = "formatTimeControl" };

				LiteralControl formatTimeControlsTitle = new LiteralControl(this.GetResourceString("FormatTitle"));
				formatTimeControlsTitle.ID = "formatTimeControlLabel";

				formatTimeControlLabelArea.Controls.Add(formatTimeControlsTitle);
				formatTimeControlListArea.Controls.Add(formatTimeControlsList);

				formatTimeControlArea.Controls.Add(formatTimeControlLabelArea);
				formatTimeControlArea.Controls.Add(formatTimeControlListArea);
				calendarPickerForm.Controls.Add(formatTimeControlArea);

				LiteralControl minTitle = new LiteralControl(this.GetResourceString("MinuteTitle"));
				minTitle.ID = "minIntervalTextBoxLabel";
				minIntervalLabelArea.Controls.Add(minTitle);
				minIntervalArea.Controls.Add(minIntervalLabelArea);

				calendarPickerForm.Controls.Add(minIntervalArea);

				LiteralControl secTitle = new LiteralControl(this.GetResourceString("SecondTitle"));
				secTitle.ID = "secIntervalTextBoxLabel";
				secIntervalLabelArea.Controls.Add(secTitle);
				secIntervalArea.Controls.Add(secIntervalLabelArea);
				
				calendarPickerForm.Controls.Add(secIntervalArea);
				
				settingsPanel.Content = tabBodyContent;
				
				var settingsPanelContent2 = new GenericTemplateImplementation();
				settingsPanelContent2.InstantiateControls.Add(settingsPanel);
				cpBottomPane.Content = settingsPanelContent2;

				#endregion Main Layout

				mainPanel.Controls.Add(paneContainer);

				mainPanel.RenderControl(writer);
			}

			// Written after and outside the wrapper and hidden with an inline display:none style,
			// so it adds nothing visible but follows the main panel in the output.
			using (var propertiesTextArea = new TextBoxInternal{ ControlID = "calendarPickerPropertyConfig_propertiesXml"})
			{
				propertiesTextArea.Style.Add("display", "none");
				propertiesTextArea.RenderControl(writer);
			}
		}

		/// <summary>
		/// ResourceManager.GetString returns null when no resource with that name exists for the
		/// culture or its fallbacks.
		/// </summary>
		private string GetResourceString(string name)
		{
			return Properties.CalendarPickerConfigResources.ResourceManager.GetString(name, this.resourceCulture);
		}
	}
}
