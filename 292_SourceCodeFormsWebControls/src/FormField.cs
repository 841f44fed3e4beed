/*
 * Renders a labeled form-field wrapper by hand. Render writes an outer div whose class list is
 * built from the flags and enums, then an optional label, then an element wrapper div around the
 * child controls. Properties are plain backing-field pairs set through markup or the constructors
 * and are read only at render time. Nothing is rendered when the control is not visible.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls
{
	[DefaultProperty("Text"), ToolboxData("<{0}:FormField runat=server></{0}:FormField>")]
	public class FormField : Control
	{
		private bool _required = false;
		private bool _disabled = false;
	    private DisplayStyle _style = DisplayStyle.Default;
	    private bool _hideLabel = false;
	    private bool _boldLabel = false;

		private string _text = "";
	    private string _for = "";
		private string _alternateCssClass = "";
	    private LabelWidths _labelWidth = LabelWidths.Normal;
		private string _title = "";

		/// <summary>
		/// Stacked adds the "stacked" class to the outer div, and Default adds none.
		/// </summary>
		public enum DisplayStyle
        {
			Default = 0,
            Stacked = 1
        }

        /// <summary>
        /// Mapped to a label class in Render; Normal is the only value that adds no class.
        /// </summary>
        public enum LabelWidths
        {
			NoLabel = 0,
            Narrow = 1,
            Normal = 2,
            // The label widths the smart forms tester's configuration popups ask for, each its own class.
            Thin = 3,
            Standard = 4,
            Large = 5
        }

		public FormField() { }
		/// <summary>
		/// Convenience constructors; each sets one more property on top of ID.
		/// </summary>
		public FormField(string id)
		{
			ID = id;
		}
		public FormField( string id, string text )
		{
			ID = id;
			Text = text;
		}
		public FormField(string id, string text, bool required )
		{
			ID = id;
			Text = text;
			Required = required;
		}
		public FormField(string id, string text, bool required, DisplayStyle style)
		{
			ID = id;
			Text = text;
			Required = required;
			Display = style;
		}

		[
			Bindable( true ),
			Category("Appearance"),
			DefaultValue(""),
			Localizable(true)
		]
		public bool Required
		{
			get { return _required; }
			set { _required = value; }
		}

		[
			Bindable( true ),
			Category("Appearance"),
			DefaultValue(""),
			Localizable(true)
		]
		public bool Disabled
		{
			get { return _disabled; }
			set { _disabled = value; }
		}

		[
			Bindable( true ),
			Category("Appearance"),
			DefaultValue(""),
			Localizable(true)
		]
		public DisplayStyle Display
		{
			get { return _style; }
			set { _style = value; }
		}

		[
			Bindable( true ),
			Category("Appearance"),
			DefaultValue(""),
			Localizable(true)
		]
		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}


		[
			Bindable( true ),
			Category("Appearance"),
			DefaultValue(""),
			Localizable(true)
		]
		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		[
		Bindable( true ),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public string For
		{
			get { return _for; }
			set { _for = value; }
		}


		[
			Bindable(true),
			Category("Appearance"),
			DefaultValue(""),
			Localizable(true)
		]
		public string AlternateCssClass
		{
			get { return _alternateCssClass; }
			set { _alternateCssClass = value; }
		}

		[
		  Bindable(true),
		  Category("Appearance"),
		  DefaultValue(""),
		  Localizable(true)
		]
		public bool HideLabel
		{
			get { return _hideLabel; }
			set { _hideLabel = value; }
		}


		[
			Bindable(true),
			Category("Appearance"),
			DefaultValue(""),
			Localizable(true)
		]
		public LabelWidths LabelWidth
		{
			get { return _labelWidth; }
			set { _labelWidth = value; }
		}

		[
			Bindable(true),
			Category("Appearance"),
			Localizable(true)
		]
		public bool BoldLabel
		{
			get { return _boldLabel; }
			set { _boldLabel = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (Visible)
			{
				//we must write a few things up front here because the html markup builder is too stupid to allow
				// attribute customisation after html rendering has started

				writer.WriteBeginTag("div");
				if (!string.IsNullOrEmpty(ID))
					writer.WriteAttribute("id", ID);

				// All six slots are always filled, with empty strings for unset options, so they
				// line up with the six placeholders in the format below.
				var styles = new ArrayList();
				styles.Add(Required ? "required" : string.Empty);
				styles.Add(Disabled ? "disabled" : string.Empty);
				styles.Add(Display == DisplayStyle.Stacked ? "stacked" : string.Empty);

				var labelWidth = string.Empty;
				// Normal adds no class; NoLabel gives "no-label", Narrow "narrow-label", and the others their name
				// ("thin-label", "standard-label", "large-label").
				if (LabelWidth != LabelWidths.Normal)
					labelWidth = LabelWidth == LabelWidths.NoLabel ? "no-label" : LabelWidth.ToString().ToLowerInvariant() + "-label";

				styles.Add(labelWidth);
				styles.Add(BoldLabel ? "bold-label" : string.Empty);
				styles.Add(!string.IsNullOrEmpty(AlternateCssClass) ? AlternateCssClass : string.Empty);

				// Empty slots leave runs of spaces inside the class value, and TrimEnd strips only
				// the trailing ones. Example: Required with Narrow width gives "form-field
				// required   narrow-label".
				writer.WriteAttribute("class", string.Format("form-field {0} {1} {2} {3} {4} {5}", styles.ToArray()).TrimEnd());
				writer.Write('>');

				if (!HideLabel)
				{
					// The label is skipped entirely when HideLabel is set, independent of the
					// no-label width class.
					writer.WriteBeginTag("label");
					writer.WriteAttribute("class", "form-field-label");
					if (!string.IsNullOrEmpty(For))
						writer.WriteAttribute("for", For);
					// Title falls back to Text when empty. The value is encoded here because this
					// WriteAttribute overload writes it as given, while the label body goes
					// through WriteEncodedText.
					writer.WriteAttribute("title", HttpUtility.HtmlAttributeEncode(string.IsNullOrEmpty(this.Title) ? this.Text : this.Title));
					writer.Write('>');
					writer.WriteEncodedText(Text);
					writer.WriteEndTag("label");
				}

				writer.WriteBeginTag("div");
				writer.WriteAttribute("class", "form-field-element-wrapper");
				writer.Write('>');
				// Child controls render inside the element wrapper; the two end tags then close
				// the wrapper and the outer div, in that order.
				this.RenderChildren(writer);

				writer.WriteEndTag("div");
				writer.WriteEndTag("div");
			}
		}
	}
}
