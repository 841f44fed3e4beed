/*
 * Static factories that build the input and layout controls used in the configuration markup. Each
 * method creates a new control, sets its id, CSS class, text or enabled state from its arguments,
 * and returns it without adding it to any page. The field builders wrap an inner control in a
 * FormField labelled with the given text. Several of them call the simpler factories here, so
 * changes to CreateLookupBox or CreateDropDown also change the field versions.
 */
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;
using System.Web.UI.WebControls;
using RadioButton = SourceCode.Forms.Web.Controls.Input.RadioButton;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
	/// <summary>
	/// Provides helper methods for building the authoring controls.
	/// </summary>
	internal class Helper
	{

		public static HtmlGenericControlInternal CreateTag(string tagName, string id, string className)
		{
			var tag = new HtmlGenericControlInternal();
			// A null or empty id leaves ControlID unset, so layout-only tags can be made without
			// an identifier; the class attribute is added either way.
			if (!string.IsNullOrEmpty(id))
			{
				tag.ControlID = id;
			}

			tag.TagName = tagName;
			tag.Attributes.Add("class", className);
			return tag;
		}

		public static LookupBox CreateLookupBox(string id, string buttonId, string icon = "none", string watermark = null, string className = "")
		{
			LookupBox lookupBox = new LookupBox();
			lookupBox.ID = id;
			lookupBox.ButtonID = buttonId;
			lookupBox.Icon = "none";
			lookupBox.CssClass = className;
			// A null watermark keeps the LookupBox default; any non-null value is assigned,
			// including an empty string.
			if (watermark != null)
			{
				lookupBox.Watermark = watermark;
			}
			return lookupBox;
		}

		public static DropDownListInternal CreateDropDown(string id, string css)
		{
			var dropDown = new DropDownListInternal();
			dropDown.ControlID = id;
			dropDown.CssClass = css;
			return dropDown;
		}

		public static FormField CreateField(string text, WebControl control, string title = "")
		{
			var field = new FormField();
			field.Text = text;
			field.Title = title;
			field.Controls.Add(control);

			return field;
		}

		public static FormField CreateLookupField(string text, string id, string buttonId, string icon = "none", string watermark = null, string className = "")
		{
			var field = new FormField();
			field.Text = text;
			// A null watermark is swapped for an empty string, so the inner box always has its
			// Watermark assigned. The box is the field's first child, and TreeViewConfig casts
			// Controls[0] back to LookupBox on that basis.
			if (watermark != null)
			{
				field.Controls.Add(CreateLookupBox(id, buttonId, icon, watermark, className));
			}
			else
			{
				field.Controls.Add(CreateLookupBox(id, buttonId, icon, "", className));
			}

			return field;
		}

		public static FormField CreateDropDownField(string text, string id, string css)
		{
			var field = new FormField();
			field.Text = text;

			field.Controls.Add(CreateDropDown(id, css));

			return field;
		}

		public static PanelInternal CreatePanel(string id, string className)
		{
			var panel = new PanelInternal();
			if (!string.IsNullOrEmpty(id))
			{
				panel.ControlID = id;
			}

			panel.Attributes.Add("class", className);

			return panel;
		}

		public static ToolbarButton CreateToolBarButton(string id, string className, string text)
		{
			return new ToolbarButton(id, className, text) as ToolbarButton;
		}

		/// <summary>
		/// Used to create the radio button.
		/// </summary>
		public static HtmlGenericControlInternal CreateRadioButtonDiv(string id, string radioText, string value, bool enabled = true)
		{
			var div = new HtmlGenericControlInternal
			{
				TagName = "div",
			};
			var radioButton = new RadioButton(id, radioText, value);
			// Disabled is the inverse of enabled, so the default of true yields an active radio
			// button.
			radioButton.Disabled = !enabled;
			div.Controls.Add(radioButton);
			return div;
		}

		/// <summary>
		/// Used to create the radio button field.
		/// </summary>
		public static FormField CreateRadioButtonField(string text, string id, string radioText, string value, bool enabled = true)
		{
			var field = new FormField();
			field.Text = text;

			// Unlike CreateRadioButtonDiv, this puts the radio button straight into the FormField,
			// with no wrapping div.
			var radioButton = new RadioButton(id, radioText, value);
			radioButton.Disabled = !enabled;
			field.Controls.Add(radioButton);

			return field;
		}

		/// <summary>
		/// Used to create the text box field.
		/// </summary>
		public static FormField CreateTextBoxField(string id, string text, bool enabled = true)
		{
			// Here the control id comes before the label text, which is the reverse of the other
			// field builders.
			var field = new FormField();
			field.Text = text;

			var textbox = new Textbox(id);
			textbox.Disabled = !enabled;
			field.Controls.Add(textbox);

			return field;
		}
	}
}
