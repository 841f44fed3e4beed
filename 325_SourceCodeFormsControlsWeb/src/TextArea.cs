/*
 * Provides a text area control for the forms designer and runtime. Its properties only store
 * values in fields. CreateChildControls copies them into a child input text area and a
 * TextAreaExtender that finds that text area by its ID. RenderControl calls the base rendering
 * first, then builds and writes a separate text area only in Designtime or Editor state. A
 * WebStyleBuilder set up in the constructor applies borders, fonts, margins, padding, text
 * alignment and background from Styles to whichever text area is built.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Web.Controls.Input;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;

namespace SourceCode.Forms.Controls.Web
{
	/// <summary>
	/// Text Area
	/// </summary>
	public class TextArea : Shared.BaseControl
	{
		private string _text = "";
		private long _maxLength = 0;
		private bool _isVisible = true;
		private Unit _width;
		/// <summary>
		/// _defaultWidth is used only at design time, and _defaultRuntimeWidth in the other states;
		/// both are 100 percent.
		/// </summary>
		private Unit _defaultWidth = new Unit(100, UnitType.Percentage);
		private Unit _defaultRuntimeWidth = new Unit(100, UnitType.Percentage);
		/// <summary>
		/// A Rows value of 0 counts as unset, so the text area falls back to _defaultRows, which is
		/// 3.
		/// </summary>
		private int _rows;
		private int _defaultRows = 3;
		private string _waterMarkText = "";
		private string _toolTip = "";
		private string _accessibilityText = "";
		private WebStyleBuilder _webStyleBuilder;

		/// <summary>
		/// Initializes a new instance of the <see cref="TextArea"/> class.
		/// </summary>
		public TextArea()
		{
            ControlHelper.HandleExtraPaths(this, null, new string[] { "TextAreaBehaviour:SourceCode.Forms.Controls.Web.TextArea.JS.TexAreaBehavior.js" }, null, null);
			Name = "TextArea";
			FriendlyName = "TextBox";
			StyleSheetName = "TextArea";
			// Each instance gets its own builder, with column spacing and vertical alignment left
			// off.
			_webStyleBuilder = new WebStyleBuilder();
			_webStyleBuilder.DoBorders = true;
			_webStyleBuilder.DoColumnSpacing = false;
			_webStyleBuilder.DoFonts = true;
			_webStyleBuilder.DoMargins = true;
			_webStyleBuilder.DoPadding = true;
			_webStyleBuilder.DoTextAlign = true;
			_webStyleBuilder.DoVerticalAlign = false;
			_webStyleBuilder.DoBackground = true;
		}

		/// <summary>
		/// Gets or sets the text value of the control
		/// </summary>
		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		/// <summary>
		/// Gets or sets the maximum length of the text input.
		/// </summary>
		public long MaxLength
		{
			get { return _maxLength; }
			set { _maxLength = value; }
		}

		/// <summary>
		/// Gets or sets the value indicating whether the control is visible or not
		/// </summary>
		public bool IsVisible
		{
			get { return _isVisible; }
			set { _isVisible = value; }
		}

		/// <summary>
		/// Gets or sets the control width
		/// </summary>
		public Unit Width
		{
			get { return _width; }
			set { _width = value; }
		}

		/// <summary>
		/// Gets or sets the number of rows
		/// </summary>
		public int Rows
		{
			get { return _rows; }
			set { _rows = value; }
		}

		/// <summary>
		/// Gets or sets the watermark text
		/// </summary>
		public string WaterMarkText
		{
			get { return _waterMarkText; }
			set { _waterMarkText = value; }
		}

		/// <summary>
		/// Gets or sets the tooltip
		/// </summary>
		public string Tooltip
		{
			get { return _toolTip; }
			set { _toolTip = value; }
		}

		/// <summary>
		/// Gets or sets the accessibility text
		/// </summary>
		public string AccessibilityText
		{
			get
			{
				// The fallback to the control name applies only to this getter; both
				// CreateChildControls and RenderControl read _accessibilityText directly.
				if (string.IsNullOrWhiteSpace(_accessibilityText))
					return base.ControlName;
				return _accessibilityText;
			}
			set { _accessibilityText = value; }
		}

		public short TabIndex { get; set; }

		public string DataType { get; set; }

		public string TimeZone { get; set; }

		/// <summary>
		/// When overridden in a derived class, populates the collection of the control's child controls for a specified type of control.
		/// </summary>
		protected override void CreateChildControls()
		{
			TextBoxWatermarkExtender textBoxWatermarkExtender = null;

			SourceCode.Forms.Web.Controls.Input.TextArea textArea = new SourceCode.Forms.Web.Controls.Input.TextArea();
			// The extender targets this ID, so the "_TextArea" suffix must match the
			// TargetControlID built below.
			textArea.ID = base.ControlID + "_TextArea";
			textArea.Name = base.ControlName;
			// The stored text becomes both the default value and the current value.
			textArea.DefaultValue = _text;
			textArea.Value = _text;
			textArea.Watermark = _waterMarkText;
			textArea.AccessibilityText = _accessibilityText;
			textArea.Description = _toolTip;
			textArea.MaxLength = _maxLength;
			// For example, an empty Width with Rows 0 yields a text area 100 percent wide with 3
			// rows.
			textArea.Width = (!Width.IsEmpty) ? Width : _defaultRuntimeWidth;
			textArea.Rows = (Rows != 0) ? Rows : _defaultRows;
			textArea.TabIndex = TabIndex;
			textArea.IsVisible = _isVisible;
			// The text area is disabled if either this control or its parent is disabled, and
			// read-only if either is read-only.
			textArea.Disabled = !base.IsParentEnabled || !base.IsEnabled;
			textArea.ReadOnly = base.IsParentReadOnly || base.IsReadOnly;
			_webStyleBuilder.SetStyles(base.Styles, textArea);

			Controls.Add(textArea);

			// The extender passes this control's and its parent's visibility, enabled and
			// read-only flags, plus width, time zone and data type, to client script.
			TextAreaExtender textareaBehavior = new TextAreaExtender();
			textareaBehavior.ControlID = base.ControlID;
			textareaBehavior.TargetControlID = base.ControlID + "_TextArea";
			textareaBehavior.IsVisible = this.IsVisible;
			textareaBehavior.IsParentVisible = base.IsParentVisible;
			textareaBehavior.IsEnabled = base.IsEnabled;
			textareaBehavior.IsParentEnabled = base.IsParentEnabled;
			textareaBehavior.IsParentReadOnly = base.IsParentReadOnly;
			textareaBehavior.IsReadOnly = base.IsReadOnly;
			textareaBehavior.TabIndex = TabIndex;
			// Width goes to the extender as a string, and an empty Width becomes the literal
			// "100%".
			textareaBehavior.Width = (!Width.IsEmpty) ? Width.ToString() : "100%";
			textareaBehavior.TimeZone = TimeZone;
			textareaBehavior.DataType = DataType;
			// Format is set only when the default style has one; it is sent as XML.
			if (Styles != null && Styles.DefaultStyle != null && Styles.DefaultStyle.Format != null)
			{
				textareaBehavior.Format = Styles.DefaultStyle.Format.ToXml();
			}
			Controls.Add(textareaBehavior);

			// add watermark extender
			if (_waterMarkText != "" && textBoxWatermarkExtender != null)
			{
				textBoxWatermarkExtender = new TextBoxWatermarkExtender();
				textBoxWatermarkExtender.ControlID = base.ControlID + "_Watermark";
				textBoxWatermarkExtender.TargetControlID = base.ControlID + "_TextArea";
				textBoxWatermarkExtender.WatermarkText = _waterMarkText;
				textBoxWatermarkExtender.WatermarkCssClass = "watermarked";
				Controls.Add(textBoxWatermarkExtender);
			}

			base.CreateChildControls();
		}

		/// <summary>
		/// This is the the main function that renders the control
		/// </summary>
		/// <param name="writer">takes an HTML text writer</param>
		public override void RenderControl(HtmlTextWriter writer)
		{
			// The base rendering runs in every state, and the extra text area below is written
			// after it only in Designtime or Editor state.
			base.RenderControl(writer);

			if (State == ControlState.Designtime ||
				State == ControlState.Editor)
			{
				// create text area
				SourceCode.Forms.Web.Controls.Input.TextArea textArea = new SourceCode.Forms.Web.Controls.Input.TextArea();
                textArea.ID = base.ControlID + "_TextArea";
                textArea.Name = base.ControlName;
                textArea.Value = _text;
                textArea.MaxLength = _maxLength;
                textArea.Watermark = _waterMarkText;
                textArea.AccessibilityText = _accessibilityText;
                // Without a Width, Designtime uses _defaultWidth and Editor uses
                // _defaultRuntimeWidth.
                textArea.Width = (!Width.IsEmpty) ? Width : (State == ControlState.Designtime ? _defaultWidth : _defaultRuntimeWidth) ;
                textArea.Rows = (Rows != 0) ? Rows : _defaultRows;

                if (State == ControlState.Editor)
				{
					// In Editor state the text area is always disabled, whatever the enabled flags
					// say.
					textArea.Disabled = true;
				}
				else
				{
                    textArea.Disabled = !base.IsEnabled || !base.IsParentEnabled;
				}

                if (base.IsReadOnly || base.IsParentReadOnly)
				{
					// Read-only state is shown here only as a CSS class, not by setting a
					// read-only property.
					textArea.CssClass += " read-only";
				}

                // With text present the value is shown; with no text but a watermark, the
                // "watermark" class is added instead.
                if (!string.IsNullOrEmpty(_text))
                {
                    textArea.Value = _text;
                }
                else if (!string.IsNullOrEmpty(WaterMarkText))
                {
                    textArea.CssClass += " watermark";
                }

                if (State == ControlState.Designtime)
				{
					textArea.CssClass += " designtime";
				}

				// In Editor state no styles are applied to this text area.
				if (State != ControlState.Editor)
				{
                    _webStyleBuilder.SetStyles(base.Styles, textArea);
				}

				textArea.RenderControl(writer);
			}
		}
	}
}
