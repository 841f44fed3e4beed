/*
 * Renders the server-side markup of a list box form control whose settings are named options read
 * and written through GetOption and SetOption. CreateChildControls holds all the logic. It sizes
 * the control and builds a nest of wrapper panels around an option container. When the data source
 * is static it fills that container from FixedListItems; otherwise it adds placeholders or a
 * watermark. In preview state it also emits a script calling loadWidget and disables the control.
 * Children are added in a fixed order: any watermark or script, then the wrapper tree, then a
 * disable-overlay panel, and only then does the base CreateChildControls run.
 */
#pragma warning disable 1591

namespace SourceCode.Forms.Controls.Web.ControlPack
{
	using System.IO;
	using System;
	using System.ComponentModel;
	using System.Xml;
	using SourceCode.Forms.Controls.Web.SDK;
	using SourceCode.Forms.Controls.Web.SDK.Attributes;
	using SourceCode.Forms.Controls.Web.Shared;
	using SourceCode.Forms.Utilities;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Collections.Generic;
	using System.Web.Script.Serialization;

	/// <summary>
	/// Represents the list control.
	/// </summary>
	[DefaultBundleName("SourceCode.Forms.Controls.Web.ControlPack.ListControls")]
	[ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Script.ListBoxBehavior.js")]
	[ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.ListBox.css")]
	[ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.ListBox.ControlPack.css")]
	[ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.Attachments")]
	[ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Resources.ListBoxRegister.xml")]
	public class ListBox : ControlPackBase
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="ListBox"/> class.
		/// </summary>
		public ListBox() : base("SFCListBox", false)
		{
		}

		/// <summary>
		/// Gets or sets the control name.
		/// </summary>
		/// <value>
		/// The control name.
		/// </value>
		public string ControlName
		{
			get
			{
				return GetOption("controlName", string.Empty);
			}

			set
			{
				SetOption("controlName", value, string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the SmartObject for an association style list.
		/// </summary>
		/// <value>The association SmartObject.</value>
		public string AssociationSO
		{
			get
			{
				return GetOption("associationSO", string.Empty);
			}

			set
			{
				SetOption("associationSO", value, string.Empty);
			}
		}

		/// <summary>
		/// Stored under the option key associationMethod, the same name ListBoxHandler reads as a
		/// request parameter; the getter returns an empty string when unset.
		/// </summary>
		public string AssociationMethod
		{
			get
			{
				return GetOption("associationMethod", string.Empty);
			}

			set
			{
				SetOption("associationMethod", value, string.Empty);
			}
		}
		/// <summary>
		/// Stored under associatedJoinProperty, also the name of the request parameter
		/// ListBoxHandler uses as the association side of a join.
		/// </summary>
		public string AssociatedJoinProperty
		{
			get
			{
				return GetOption("associatedJoinProperty", string.Empty);
			}

			set
			{
				SetOption("associatedJoinProperty", value, string.Empty);
			}
		}

		/// <summary>
		/// Unlike most options here the key starts with a capital letter, so it must stay exactly
		/// "DefaultSOProperty" to match stored settings.
		/// </summary>
		public string DefaultSOProperty
		{
			get
			{
				return GetOption("DefaultSOProperty", "");
			}

			set
			{
				SetOption("DefaultSOProperty", value, "");
			}
		}
		/// <summary>
		/// Stored under displaySO; a non-empty value of the matching handler parameter switches
		/// ListBoxHandler from a plain list call to a join.
		/// </summary>
		public string DisplaySO
		{
			get
			{
				return GetOption("displaySO", string.Empty);
			}

			set
			{
				SetOption("displaySO", value, string.Empty);
			}
		}

		public string DisplayMethod
		{
			get
			{
				return GetOption("displayMethod", string.Empty);
			}

			set
			{
				SetOption("displayMethod", value, string.Empty);
			}
		}

		public string DisplayJoinProperty
		{
			get
			{
				return GetOption("displayJoinProperty", string.Empty);
			}

			set
			{
				SetOption("displayJoinProperty", value, string.Empty);
			}
		}

		public string DisplayTemplate
		{
			get
			{
				return GetOption("displayTemplate", string.Empty);
			}

			set
			{
				SetOption("displayTemplate", value, string.Empty);
			}
		}

		/// <summary>
		/// CreateChildControls compares this case-insensitively: "static" fills options from
		/// FixedListItems, while "smartobject" or an empty string also triggers the 175px height
		/// substitution.
		/// </summary>
		public string DataSourceType
		{
			get
			{
				return GetOption("dataSourceType", string.Empty);
			}

			set
			{
				SetOption("dataSourceType", value, string.Empty);
			}
		}
		/// <summary>
		/// Read by CreateChildControls either as a JSON array of StaticItem entries, when it starts
		/// with "[", or as an XML fragment whose text nodes become options.
		/// </summary>
		public string FixedListItems
		{
			get
			{
				return GetOption("FixedListItems", string.Empty);
			}

			set
			{
				SetOption("FixedListItems", value, string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the data property.
		/// </summary>
		/// <value>The data property.</value>
		public string Property
		{
			get
			{
				return GetOption("property", string.Empty);
			}

			set
			{
				SetOption("property", value, string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the property to use as the value for an option in the list.
		/// </summary>
		/// <value>
		/// The property to use as the value for an option in the list.
		/// </value>
		public string ValueProperty
		{
			get
			{
				return GetOption("valueProperty", string.Empty);
			}

			set
			{
				SetOption("valueProperty", value, string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the static values.
		/// </summary>
		/// <value>
		/// The static values.
		/// </value>
		public string StaticValues
		{
			get
			{
				return GetOption("staticValues", string.Empty);
			}

			set
			{
				SetOption("staticValues", value, string.Empty);
			}
		}

		public string SelectedValue
		{
			get
			{
				return GetOption("SelectedValue", string.Empty);
			}

			set
			{
				SetOption("SelectedValue", value, string.Empty);
			}
		}
		

		/// <summary>
		/// Gets or sets the selection mode of the listbox.
		/// </summary>
		/// <value>
		/// The selection mode of the listbox.
		/// </value>
		public string SelectionMode
		{
			// The getter falls back to "multiple" when no option is stored, while the setter
			// passes an empty string as its default.
			get
			{
				return GetOption("selectionMode", "multiple");
			}

			set
			{
				SetOption("selectionMode", value, string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the delimiter.
		/// </summary>
		/// <value>The delimiter.</value>
		public string Delimiter
		{
			get
			{
				return GetOption("delimiter", string.Empty);
			}

			set
			{
				SetOption("delimiter", value, string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the field.
		/// </summary>
		/// <value>The field.</value>
		public string Field
		{
			get
			{
				return GetOption("field", string.Empty);
			}

			set
			{
				SetOption("field", value, string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the type of the data.
		/// </summary>
		/// <value>The type of the data.</value>
		public string DataType
		{
			get
			{
				return GetOption("dataType", string.Empty);
			}

			set
			{
				SetOption("dataType", value, string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title
		{
			get
			{
				return GetOption("title", string.Empty);
			}

			set
			{
				SetOption("title", value, string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the default value.
		/// </summary>
		/// <value>The default value.</value>
		public string Value
		{
			get
			{
				return GetOption("value", string.Empty);
			}

			set
			{
				SetOption("value", value, string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the watermark text.
		/// </summary>
		/// <value>The watermark text.</value>
		public string Watermark
		{
			get
			{
				return GetOption("watermark", string.Empty);
			}

			set
			{
				SetOption("watermark", value, string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the tool tip text.
		/// </summary>
		/// <value>The tooltip text.</value>
		public string Tooltip
		{
			get
			{
				return GetOption("tooltip", string.Empty);
			}

			set
			{
				SetOption("tooltip", value, string.Empty);
			}
		}

		/// <summary>
		/// Both getter and setter use "rows" as the default for this option.
		/// </summary>
		public string StackedBy
		{
			get
			{
				return GetOption("stackedBy", "rows");
			}
			set
			{
				SetOption("stackedBy", value, "rows");
			}
		}

		/// <summary>
		/// Integer option whose getter returns 1 when nothing is stored.
		/// </summary>
		public int StackCapacity
		{
			get
			{
				return GetOption("stackCapacity", 1);
			}

			set
			{
				SetOption("stackCapacity", value, 1);
			}
		}

		/// <summary>
		/// Gets or sets the maximum selection.
		/// </summary>
		/// <value>The maximum selection.</value>
		public string MaxSelection
		{
			get
			{
				return GetOption("maxSelection", string.Empty);
			}

			set
			{
				SetOption("maxSelection", value, string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the save XML.
		/// </summary>
		/// <value>The save XML.</value>
		public string SaveXML
		{
			get
			{
				return GetOption("saveXML", string.Empty);
			}

			set
			{
				SetOption("saveXML", value, string.Empty);
			}
		}
		

		/// <summary>
		/// Kept as a string option rather than a bool, so callers compare text values.
		/// </summary>
		public string IsComposite
		{
			get
			{
				return GetOption("IsComposite", string.Empty);
			}

			set
			{
				SetOption("IsComposite", value, string.Empty);
			}
		}
		#region Methods

		protected override void CreateChildControls()
		{
			// A blank DataSourceType is handled like "smartobject"; for both, an "auto" height
			// becomes a fixed 175px, while static lists keep "auto".
			if (DataSourceType.Equals("smartobject", StringComparison.InvariantCultureIgnoreCase)
				|| DataSourceType.Equals("", StringComparison.InvariantCultureIgnoreCase))
			{
				if (this.Height == "auto")
				{
					this.Height = "175px";
				}
			}
			// Written after the height adjustment, so a smartobject list with Height "auto" and
			// Width "200px" gets "height:175px;width:200px;".
			this.Attributes.Add("style", string.Format("height:{0};width:{1};", this.Height, this.Width));

			var styleWrapper = new PanelInternal();

			// Outside design time the whole wrapper starts with the hidden class.
			if (this.State != ControlState.Designtime)
			{
				styleWrapper.CssClass = "stylewrapper hidden";
			}
			else
			{
				styleWrapper.CssClass = "stylewrapper";
			}

			var selectWrapper = new PanelInternal();
			selectWrapper.CssClass = "selectWrapper";

			var title = new HtmlGenericControlInternal();
			// An empty title still renders its div, only with the hidden class added.
			if (string.IsNullOrEmpty(this.Title))
			{
				title.Attributes.Add("class", "title hidden");
			}
			else
			{
				title.Attributes.Add("class", "title");
			}

			// The same encoded title serves as both the visible text and the hover title
			// attribute.
			title.InnerHtml = HttpUtility.HtmlEncode(this.Title);
			title.Attributes.Add("title", HttpUtility.HtmlEncode(this.Title));
			title.TagName = "div";

			var wrapper = new PanelInternal();
			wrapper.CssClass = "listwrapper";

			var optionWrapper = new PanelInternal();
			optionWrapper.CssClass = "optionwrapper";
			// Resulting tree: styleWrapper > selectWrapper > listBoxSelect > (title, listwrapper >
			// optionwrapper), and every option is added to optionWrapper.
			var listBoxSelect = new PanelInternal();
			listBoxSelect.CssClass = "listBoxSelect select";
			listBoxSelect.Controls.Add(title);
			listBoxSelect.Controls.Add(wrapper);
			wrapper.Controls.Add(optionWrapper);
			selectWrapper.Controls.Add(listBoxSelect);
			styleWrapper.Controls.Add(selectWrapper);

			if (this.DataSourceType.Equals("static", StringComparison.InvariantCultureIgnoreCase))
			{
				if (!string.IsNullOrEmpty(FixedListItems))
				{
					// The reader is created before format detection and is consumed only by the
					// XML path, so a failed JSON attempt still parses the string from its start.
					using (var reader = new StringReader(FixedListItems))
					{
						var loadXml = true;
						List<StaticItem> items = null; ;
						// Format is chosen by the first character alone; a JSON array preceded by
						// whitespace goes to the XML path.
						if (this.FixedListItems.StartsWith("["))
						{
							var ser = new JavaScriptSerializer();

							try
							{
								items = ser.Deserialize<List<StaticItem>>(this.FixedListItems);
							}
							catch (ArgumentException)
							{
								// A malformed JSON array raises ArgumentException from the
								// serializer; it is not rethrown, and the same text is parsed as
								// XML instead.
								loadXml = false;
							}
							// Positions are 1-based and count only JSON items, giving
							// data-position values 1, 2, 3 for three entries.
							var position = 1;
							if (loadXml == true)
							{
								foreach (var item in items)
								{
									var option = new HtmlGenericControlInternal();
									// Default items get the selected class only at design time; in
									// other states they carry just data-default.
									if (item.IsDefault && this.State == ControlState.Designtime)
										option.Attributes.Add("class", "option hoverdiv selected");
									else
										option.Attributes.Add("class", "option hoverdiv ");
									option.InnerHtml = HttpUtility.HtmlEncode(item.Display);
									option.Attributes.Add("title", HttpUtility.HtmlEncode(item.Display));
									option.Attributes.Add("data-value", HttpUtility.HtmlEncode(item.Value));
									option.Attributes.Add("data-position", HttpUtility.HtmlEncode(position));
									option.Attributes.Add("data-display", HttpUtility.HtmlEncode(item.Display));
									// bool.ToString yields "True" or "False", so data-default
									// holds those capitalised strings.
									option.Attributes.Add("data-default", item.IsDefault.ToString());
									// Only the first option can receive Tab focus, and only while
									// enabled: three items on an enabled control get tabIndex 0,
									// -1, -1; on a disabled one all get -1.
									if (position == 1 && this.Enabled == true)
										option.Attributes.Add("tabIndex", "0");
									else
										option.Attributes.Add("tabIndex", "-1");
									option.TagName = "div";
									optionWrapper.Controls.Add(option);
									position++;
								}
							}
						}
						else
						{
							loadXml = false;
						}
						if (loadXml == false)
						{
							var xrw = new XmlReaderSettings();
							// Fragment conformance allows several top-level elements, so
							// "<i>A</i><i>B</i>" produces two options, A and B. Only text nodes
							// are used, and element names and attributes are ignored.
							xrw.ConformanceLevel = ConformanceLevel.Fragment;
							using (var xr = XmlReader.Create(reader, xrw))
							{
								while (xr.Read())
								{
									var xnt = xr.NodeType;
									switch (xnt)
									{

										case XmlNodeType.Text:

											// Options from XML get only class, data-value and
											// tabIndex -1, with no data-position, data-display,
											// data-default or selected state.
											var option = new HtmlGenericControlInternal();
											option.Attributes.Add("class", "option hoverdiv ");
											option.InnerHtml = HttpUtility.HtmlEncode(xr.Value);
											option.Attributes.Add("data-value", HttpUtility.HtmlEncode(xr.Value));
											option.Attributes.Add("tabIndex", "-1");
											option.TagName = "div";
											optionWrapper.Controls.Add(option);
											break;
									}
								}
							}
						}
					}
				}
			}
			else
			{
				// For non-static sources outside design time, the loop runs i from 1 to 5 and adds
				// five placeholders, "Value 1" to "Value 5".
				if (this.State != ControlState.Designtime)
				{
					for (var i = 1; i < 6; i++)
					{
						var option = new HtmlGenericControlInternal();
						option.Attributes.Add("class", "option hoverdiv ");
						option.Attributes.Add("tabIndex", "-1");
						option.InnerHtml = string.Format(
							"Value {0}",
							i);
						option.TagName = "div";
						optionWrapper.Controls.Add(option);
					}
				}
				else
				{
					// At design time a watermark div is added directly to the control, ahead of
					// styleWrapper, instead of inside the option container.
					var watermark = new HtmlGenericControlInternal();
					watermark.Attributes.Add("class", "listbox-watermark");
					watermark.TagName = "div";
					this.Controls.Add(watermark);
				}
			}

			// Enabled is set to false only after the options are built, so the first static
			// option's tabIndex was already decided from the earlier Enabled value.
			if (this.State == ControlState.Preview)
			{
				var script = new HtmlGenericControlInternal();
				script.TagName = "script";
				script.InnerHtml =
					"SourceCode.Forms.Controls.Web.ControlPack.ListBox.loadWidget();";
				this.Controls.Add(script);
				this.Enabled = false;
			}

			// The overlay goes after styleWrapper so it follows the list in the markup, and the
			// base CreateChildControls runs last.
			this.Controls.Add(styleWrapper);
			var disableOverlay = new PanelInternal();
			disableOverlay.CssClass = "disable-overlay";
			this.Controls.Add(disableOverlay);
			base.CreateChildControls();
		}
		#endregion
	}

}
#pragma warning restore 1591
