/*
 * Renders a server-side text input as nested div markup: an outer container, three rows of corner
 * and edge cells, and the actual input with an optional watermark overlay in the middle cell.
 * Render overrides WebControl output entirely, so only the attributes it adds explicitly reach the
 * page. Properties are plain backing-field accessors that Render reads once per request.
 * Outer-container attributes are queued before the outer div opens, and input attributes are
 * queued just before the input tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls.Input
{
	/// <summary>
	/// ParseChildren(false) turns inner markup into child controls in Controls, which is where
	/// Render looks for extra input attributes.
	/// </summary>
	[ToolboxData("<{0}:Textbox runat=\"server\"></{0}:Textbox>")]
	[ParseChildren(false)]
	[PersistChildren(true)]
	public class Textbox : WebControl
	{
		public Textbox()
		{}

		/// <summary>
		/// Each constructor overload chains to the one with one fewer parameter, so ID, Required
		/// and Disabled are set in that order.
		/// </summary>
		public Textbox(string id)
			: this()
		{
			ID = id;
		}

		public Textbox(string id, string label)
			: this(id)
		{
		}

		public Textbox(string id, string label, bool @required)
			: this(id, label)
		{
			Required = @required;
		}

		public Textbox(string id, string label, bool @required, bool disabled)
			: this(id, label, @required)
		{
			Disabled = disabled;
		}

		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		[Localizable(true)]
		public string Label
		{
			get { return _label; }
			set { _label = value; }
		}

		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		[Localizable(true)]
		public string LabelID
		{
			get { return _labelID; }
			set { _labelID = value; }
		}

		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		[Localizable(true)]
		public bool Required
		{
			get { return _required; }
			set { _required = value; }
		}

		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		[Localizable(true)]
		public int MaxLength
		{
			get { return _maxLength; }
			set { _maxLength = value; }
		}

		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		[Localizable(true)]
		public bool ReadOnly
		{
			get { return _readOnly; }
			set { _readOnly = value; }
		}

		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		[Localizable(true)]
		public bool Disabled
		{
			get { return _disabled; }
			set { _disabled = value; }
		}

		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		[Localizable(true)]
		public string DefaultValue
		{
			get { return _defaultValue; }
			set { _defaultValue = value; }
		}

		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		[Localizable(true)]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Gets or sets the description for this field that will be displayed as a tooltip.
		/// </summary>
		[Bindable(true)]
		[DefaultValue("")]
		[Localizable(true)]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		[Localizable(true)]
		public string Icon
		{
			get { return _icon; }
			set { _icon = value; }
		}

		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		[Localizable(true)]
		public string Watermark
		{
			get { return _watermark; }
			set { _watermark = value; }
		}

		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		[Localizable(true)]
		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		[Localizable(true)]
		public string OriginalValue
		{
			get { return _originalValue; }
			set { _originalValue = value; }
		}

		/// <summary>
		/// Unlike Visible, setting this false still renders the markup but hides the outer div with
		/// display:none, so client script can show it later.
		/// </summary>
		public bool IsVisible
		{
			get { return _isVisible; }
			set { _isVisible = value; }
		}

		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		public string AngularModel { get; set; }

		/// <summary>
		/// Render does not read this property; it takes extra attributes from child controls in
		/// Controls instead.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public AdditionalAttributes AdditionalAttributes { get; set; }

		/// <summary>
		/// When true, the outer div gets an empty data-init-sf-textbox attribute.
		/// </summary>
		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue(false)]
		public bool AddAngularWidgetInitDirective { get; set; }

		/// <summary>
		/// HtmlTextWriter.AddAttribute only queues attributes for the next RenderBeginTag, so each
		/// group of AddAttribute calls must come before the tag it belongs to.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			var cssClasses = new List<string>();

			cssClasses.Add("input-control");
			cssClasses.Add("text-input");

			if (!String.IsNullOrEmpty(Icon))
			{
				cssClasses.Add("icon-control");
				cssClasses.Add(Icon);
			}

			if (Disabled)
				cssClasses.Add("disabled");

			if (!String.IsNullOrEmpty(CssClass))
				cssClasses.Add(CssClass);

			// For example, Icon "search", Disabled true and CssClass "wide" give
			// class="input-control text-input icon-control search disabled wide".
			writer.AddAttribute(HtmlTextWriterAttribute.Class, String.Join(" ", cssClasses.ToArray()));

			if (AddAngularWidgetInitDirective)
				writer.AddAttribute("data-init-sf-textbox", "");

			if (!IsVisible)
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");

			// Width applies to the outer container only; the input itself gets no width.
			if (!Width.IsEmpty)
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString());

			if (!String.IsNullOrEmpty(Description))
				writer.AddAttribute(HtmlTextWriterAttribute.Title, Description);

			if (!String.IsNullOrEmpty(DefaultValue))
				writer.AddAttribute("data-defaultValue", DefaultValue);

			// Opens the outer div and uses up all attributes queued so far; it is closed by the
			// last RenderEndTag in this method.
			writer.RenderBeginTag("div");

			// Top row of three empty cells (left, centre, right).
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-t");
			writer.RenderBeginTag("div");

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-t-l");
			writer.RenderBeginTag("div");
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-t-c");
			writer.RenderBeginTag("div");
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-t-r");
			writer.RenderBeginTag("div");
			writer.RenderEndTag();

			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-m");
			writer.RenderBeginTag("div");

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-m-l");
			writer.RenderBeginTag("div");
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-m-c");
			writer.RenderBeginTag("div");

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-wrapper");
			writer.RenderBeginTag("div");

			// TabIndex is always written; its default of 0 yields tabindex="0".
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ID);
			writer.AddAttribute(HtmlTextWriterAttribute.Tabindex, TabIndex.ToString());

			if (!String.IsNullOrEmpty(AngularModel))
				writer.AddAttribute("data-ng-model", AngularModel);

			// Only AdditionalAttribute controls nested exactly one level under an
			// AdditionalAttributes child are emitted, as name/value pairs on the input.
			foreach(Control innerControl in Controls)
			{
				if (innerControl is AdditionalAttributes)
				{
					foreach(Control p in innerControl.Controls)
					{
						if (p is AdditionalAttribute)
						{
							var attr = (AdditionalAttribute)p;
							writer.AddAttribute(attr.Name, attr.Value);
						}
					}
				}
			}

			// The class list is reused for the input, which gets only "input-control" plus
			// "required" when Required is true.
			cssClasses.Clear();
			cssClasses.Add("input-control");
			if (Required)
				cssClasses.Add("required");
			
			// The false argument writes the class value without HTML encoding, which is acceptable
			// here because it holds only fixed class names.
			writer.AddAttribute(HtmlTextWriterAttribute.Class, String.Join(" ", cssClasses.ToArray()), false);

			// JavaScriptSerializer produces escaped JSON, so Watermark "Name" becomes
			// data-options='{"watermark":"Name"}' on the input.
			if (!String.IsNullOrEmpty(Watermark))
			{
				var data = new Dictionary<string, object>();

				data["watermark"] = Watermark;

				var json = new JavaScriptSerializer();

				writer.AddAttribute("data-options", json.Serialize(data));
			}

			// A MaxLength of 0 (the field default) omits the maxlength attribute.
			if (MaxLength != 0)
				writer.AddAttribute(HtmlTextWriterAttribute.Maxlength, MaxLength.ToString());

			if (!String.IsNullOrEmpty(Name))
				writer.AddAttribute(HtmlTextWriterAttribute.Name, Name);

			if (Disabled)
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");

			if (ReadOnly)
				writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");

			if (!String.IsNullOrEmpty(Value))
				writer.AddAttribute(HtmlTextWriterAttribute.Value, Value);

			if (!String.IsNullOrEmpty(OriginalValue))
				writer.AddAttribute("data-originalvalue", OriginalValue);

			// Because Render bypasses the base style output, only these six font and colour
			// entries from Style are copied onto the input; other Style keys are not rendered.
			if (!String.IsNullOrEmpty(Style["font-family"]))
				writer.AddStyleAttribute("font-family", Style["font-family"]);

			if (!String.IsNullOrEmpty(Style["font-size"]))
				writer.AddStyleAttribute("font-size", Style["font-size"]);

			if (!String.IsNullOrEmpty(Style["font-weight"]))
				writer.AddStyleAttribute("font-weight", Style["font-weight"]);


			if (!String.IsNullOrEmpty(Style["color"]))
				writer.AddStyleAttribute("color", Style["color"]);

			if (!String.IsNullOrEmpty(Style["font-style"]))
				writer.AddStyleAttribute("font-style", Style["font-style"]);

			if (!String.IsNullOrEmpty(Style["text-decoration"]))
				writer.AddStyleAttribute("text-decoration", Style["text-decoration"]);

			writer.RenderBeginTag("input");
			writer.RenderEndTag();

			// A visible watermark div follows the input with encoded text; it starts hidden when
			// Value is already non-empty.
			if (!String.IsNullOrEmpty(Watermark))
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-watermark");
				if (!String.IsNullOrEmpty(Value))
					writer.AddStyleAttribute("display", "none");

				writer.RenderBeginTag("div");
				writer.WriteEncodedText(Watermark);
				writer.RenderEndTag();
			}

			// Closes input-control-wrapper; the next RenderEndTag closes the middle-centre cell.
			writer.RenderEndTag();

			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-m-r");
			writer.RenderBeginTag("div");
			writer.RenderEndTag();

			// Closes the middle row after its right cell; the bottom row follows with the same
			// three-cell layout as the top.
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-b");
			writer.RenderBeginTag("div");

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-b-l");
			writer.RenderBeginTag("div");
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-b-c");
			writer.RenderBeginTag("div");
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-b-r");
			writer.RenderBeginTag("div");
			writer.RenderEndTag();

			writer.RenderEndTag();

			writer.RenderEndTag();
		}

		/// <summary>
		/// Returns the raw ID without any naming-container prefix, matching the id written on the
		/// input, so client script can find it by that ID.
		/// </summary>
		public override string ClientID
		{
			get
			{
				return ID;
			}
		}

		private bool _required;
		private int _maxLength;
		private bool _readOnly;
		private bool _disabled;
		/// <summary>
		/// String fields start as "" so Render's IsNullOrEmpty checks skip the related attributes
		/// until a value is set.
		/// </summary>
		private string _label = "";
		private string _labelID = "";
		private string _defaultValue = "";
		private string _name = "";
		private string _icon = "";
		private string _watermark = "";
		private string _value = "";
		private string _originalValue = "";
		private string _description = "";
		/// <summary>
		/// Defaults to true, so the control renders without display:none unless IsVisible is set to
		/// false.
		/// </summary>
		private bool _isVisible = true;
	}
}
