using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
	/// <summary>
	/// The Currency Control helps users to enter currency data, it contains a currency flag, currency code, a watermark text (if one is specified)
	/// and the user input. When expanded, it displays all currencies in a list with their respective flags and metadata about that currency
	/// </summary>
	[DefaultBundleName("SourceCode.Forms.Controls.Web.ControlPack.InputControls")]
	[ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.Currency.css")]
	[ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.Currency.ControlPack.css")]
	[ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Script.CurrencyWidget.js")]
	[ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Script.CurrencyType.js")]
	[ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.Currency")]
	public class Currency : ControlPackBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Currency"/> class.
		/// </summary>
		public Currency()
			: base("SFCCurrency", "div")
		{
		}

		/// <summary>
		/// Sets the list of types that need to be loaded with this control
		/// </summary>
		/// <value></value>
		public override ClientIncludeItem[] ClientTypeIncludes
		{
			get
			{
				return new[]
				{
					new ClientIncludeItem
					{
						Type = IncludeType.Widget,
						IncludeDesignTime = true
					}
				};
			}
		}
		/// <summary>
		/// Gets or sets the field name that this control is bound to on the parent (host) form, this is used in the
		/// Object Designer ONLY and so this value is not used by the rendering of the form
		/// </summary>
		public string Field
		{
			get { return GetOption("field", ""); }
			set { SetOption("field", value, ""); }
		}

		/// <summary>
		/// Gets or sets the tool tip text displayed when mouse hover on a button
		/// </summary>
		public string Tooltip
		{
			get { return GetOption("tooltip", string.Empty); }
			set { SetOption("tooltip", value, string.Empty); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [value read only]. This property will determine if the textbox within the
		/// Currency control should be ReadOnly or not. Note that this operator does not affect the readonly state of the whole
		/// control or the Currency drop-down, it only affects the writability of the textbox
		/// </summary>
		public bool ValueReadOnly
		{
			get { return GetOption("valueReadOnly", false); }
			set { SetOption("valueReadOnly", value, false); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [show flag]. The flag is a small flag icon that is displayed on the left
		/// of the textbox and it represents the specified currency (currency code). If no flag is specified and multiple currencies
		/// are configured (for the drop-down list) then an alternative picture is rendered.
		/// </summary>
		public bool ShowFlag
		{
			get { return GetOption("showFlag", true); }
			set { SetOption("showFlag", value, true); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [show code]. The code is a three letter ISO currency code located on the left of the textbox,
		/// alongside the flag
		/// </summary>
		public bool ShowCode
		{
			get { return GetOption("showCode", true); }
			set { SetOption("showCode", value, true); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [show currency symbol]. The currency symbol is rendered in the textbox to give visual clues
		/// regarding which currency we are referring to within the textbox itself
		/// </summary>
		public bool ShowCurrencySymbol
		{
			get { return GetOption("showCurrencySymbol", true); }
			set { SetOption("showCurrencySymbol", value, true); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [currency read only]. This property represents the readonly state of the currency drop-down only.
		/// </summary>
		public bool CurrencyReadOnly
		{
			get { return GetOption("currencyReadOnly", false); }
			set { SetOption("currencyReadOnly", value, false); }
		}

		/// <summary>
		/// Gets or sets the currency code. The Currency code is a ISO three letter currency code. When a currency code is specified, it is assumed that
		/// that currency will be used for the amount of the Currency Control. In this way the amount will be stored with that currency code. In addition
		/// the form will use the currency code to request (when required) currency flag and decimal points
		/// </summary>
		/// <value>The currency code.</value>
		public string CurrencyCode
		{
			get { return GetOption("currencyCode", "USD"); }
			set { SetOption("currencyCode", value, "USD"); }
		}

		/// <summary>
		/// Gets or sets the type of the data. The type can be text or currency, currency type results in a currency detail object being resolved
		/// in C# code and then delivered to the client. The JSON object is then passed directly to the constructor of the currency and then as part of
		/// the API and filling logic
		/// </summary>
		/// <value>The type of the data.</value>
		public string DataType
		{
			get { return GetOption("dataType", "text"); }
			set { SetOption("dataType", value, "text"); }
		}

		/// <summary>
		/// Gets or sets the type of the data source. Possible values include: text, dropdown and number. The text value is a string of host samples to
		/// be used for autocomplete, while the dropdown means that the host should enumerate a variety of currency codes and the control will use the list
		/// to fill the currency combobox. The number type means that the list of currency codes (in non-autocomplete mode) will be enumerated using an integer
		/// as the ID of the list that should be requested from the host
		/// </summary>
		public string DataSourceType
		{
			get { return GetOption("dataSourceType", string.Empty); }
			set { SetOption("dataSourceType", value, string.Empty); }
		}

		/// <summary>
		/// Gets or sets the association SO. The association can be a list or a single SO and it is then enumerated to fill the Amount
		/// textbox. This is used when the host wants to enumerate known currency codes to the user through the control
		/// </summary>
		public string AssociationSO
		{
			get { return GetOption("associationSO", ""); }
			set { SetOption("associationSO", value, ""); }
		}

		/// <summary>
		/// Gets or sets the association method. This is the method of the SmartObject specified with the AssociationSO property
		/// </summary>
		public string AssociationMethod
		{
			get { return GetOption("associationMethod", ""); }
			set { SetOption("associationMethod", value, ""); }
		}

		/// <summary>
		/// Gets or sets the read method. This is the method of a given SmartObject we want to read and based upon that method
		/// display the correct known currency codes for the user to easily find
		/// </summary>
		public string ReadMethod
		{
			get { return GetOption("readMethod", ""); }
			set { SetOption("readMethod", value, ""); }
		}

		/// <summary>
		/// Gets or sets the name property. This is the property of a given SmartObject that we want to perform as the name of the
		/// currencies returned from the various Association methods, this provides developers more flexibility in terms of customization
		/// </summary>
		public string NameProperty
		{
			get { return GetOption("nameProperty", ""); }
			set { SetOption("nameProperty", value, ""); }
		}

		/// <summary>
		/// Gets or sets the description property. Another property from a given SmartObject we want to serialize and pass through as metadata to the controls
		/// </summary>
		public string DescriptionProperty
		{
			get { return GetOption("descriptionProperty", ""); }
			set { SetOption("descriptionProperty", value, ""); }
		}

		/// <summary>
		/// Gets or sets the flag property. This is the property of the given SmartObject that holds the image resource for the currency flags
		/// </summary>
		/// <value>The flag property.</value>
		public string FlagProperty
		{
			get { return GetOption("flagProperty", ""); }
			set { SetOption("flagProperty", value, ""); }
		}

		/// <summary>
		/// Gets or sets the symbol property. The symbol property is a property of a given SmartObject that defines the currency symbol such
		/// as USD for the United States, this is required for certain actions / functionality of the currency typeahead control
		/// </summary>
		/// <value>The symbol property.</value>
		public string SymbolProperty
		{
			get { return GetOption("symbolProperty", ""); }
			set { SetOption("symbolProperty", value, ""); }
		}

		/// <summary>
		/// Gets or sets the watermark.
		/// </summary>
		/// <value>The watermark.</value>
		public string WaterMarkText
		{
			get { return GetOption("waterMarkText", ""); }
			set { SetOption("waterMarkText", value, ""); }
		}

		/// <summary>
		/// Gets or sets the max amount that can be typed into the Amount textbox. The value is an expression and can thus be different values depending
		/// upon the number portion of the string.
		/// </summary>
		public string MaxValue
		{
			get { return GetOption("maxValue", ""); }
			set { SetOption("maxValue", value, ""); }
		}

		/// <summary>
		/// Gets or sets the currencies.
		/// </summary>
		public string Currencies
		{
			get { return GetOption("currencies", string.Empty); }
			set { SetOption("currencies", value, string.Empty); }
		}

		/// <summary>
		/// Gets or sets the default currency.
		/// </summary>
		public string DefaultCurrency
		{
			get { return GetOption("defaultCurrency", string.Empty); }
			set { SetOption("defaultCurrency", value, string.Empty); }
		}

		/// <summary>
		/// Gets or sets the currency separator. This is a numer portion separator that will be used to figure out the correct decimal points
		/// that need to be rendered when a given currency is selected by the user
		/// </summary>
		/// <value>The currency separator.</value>
		public string CurrencySeparator
		{
			get { return GetOption("currencySeparator", string.Empty); }
			set { SetOption("currencySeparator", value, string.Empty); }
		}

		/// <summary>
		/// Gets or sets the currency decimals. This is a decimal character that will be used to figure out the correct decimal points for
		/// a given currency that has been specified by the user
		/// </summary>
		/// <value>The currency decimals.</value>
		public string CurrencyDecimals
		{
			get { return GetOption("currencyDecimals", string.Empty); }
			set { SetOption("currencyDecimals", value, string.Empty); }
		}

		/// <summary>
		/// Gets or sets the currency negatives.
		/// </summary>
		/// <value>The currency negatives.</value>
		public string CurrencyNegatives
		{
			get { return GetOption("currencyNegatives", string.Empty); }
			set { SetOption("currencyNegatives", value, string.Empty); }
		}

		/// <summary>
		/// Gets or sets the value property. The value property represents the Amount property of the Currency control and is thus bound
		/// to a given SmartObject property
		/// </summary>
		public string ValueProperty
		{
			get { return GetOption("valueProperty", ""); }
			set { SetOption("valueProperty", value, ""); }
		}

		/// <summary>
		/// Gets or sets the control expression.
		/// </summary>
		public string ControlExpression
		{
			get { return GetOption("controlExpression", ""); }
			set { SetOption("controlExpression", value, ""); }
		}

		/// <summary>
		/// Gets or sets the conditional styles.
		/// </summary>
		public string ConditionalStyles
		{
			get { return GetOption("conditionalStyles", ""); }
			set { SetOption("conditionalStyles", value, ""); }
		}

		/// <summary>
		/// Called by the ASP.NET page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering
		/// </summary>
		protected override void CreateChildControls()
		{
			// Height and Width are written inline on the outer element, so the stored size applies
			// before any stylesheet is loaded.
			Attributes.Add("style", string.Format("height:{0};width:{1};", Height, Width));

			// The outer element nests wrapper, then table, then two cells (button and input), then
			// the popup as a sibling. The class names are hooks for the client scripts and styles,
			// so renaming one requires matching changes there.
			var wrapper = new PanelInternal
			{
				CssClass = "stylewrapper"
			};

			var grid = new PanelInternal { CssClass = "currency-table" };
			var buttonContainer = new PanelInternal { CssClass = "currency-button-cell" };
			var inpCon = new PanelInternal { CssClass = "currency-input-cell" };

			// The button starts with the "disabled" class and "USD" as its code text. The client
			// script is expected to replace both once the real currency is known, because
			// CurrencyCode is not read here.
			PanelInternal button = new PanelInternal
			{
				CssClass = "currency-button disabled"
			};

			HtmlGenericControlInternal c1 = new HtmlGenericControlInternal()
			{
				TagName = "span"
			};
			c1.Attributes.Add("class", "currency-code");
			c1.InnerText = "USD";

			HtmlGenericControlInternal flag = new HtmlGenericControlInternal()
			{
				TagName = "span"
			};
			// When ShowFlag is false the flag span is still rendered, only hidden. The client can
			// toggle it without a postback.
			flag.Attributes.Add("class", "flag-image currency-flag" + (ShowFlag ? "" : " hidden"));

			// The placeholder image URL comes from the page's web resource handler. It is only
			// requested outside design time.
			if (State != Shared.ControlState.Designtime)
			{
				flag.Style.Add("background-image", "url('" + Page.ClientScript.GetWebResourceUrl(typeof(Currency), "SourceCode.Forms.Controls.Web.ControlPack.Resources.Image.Currency_Placeholder.png") + "')");
			}

			HtmlGenericControlInternal arrow = new HtmlGenericControlInternal()
			{
				TagName = "span"
			};
			arrow.Attributes.Add("class", "currency-dropdown-arrow" + ((ReadOnly || CurrencyReadOnly || !Enabled || !IsParentEnabled || IsParentReadOnly || State == Shared.ControlState.Preview) ? " hidden" : ""));

			button.Controls.Add(flag);
			button.Controls.Add(c1);
			button.Controls.Add(arrow);

			buttonContainer.Controls.Add(button);

			if (State == Shared.ControlState.Designtime)
			{
				var overlay = new PanelInternal();
				overlay.CssClass = "currency-button-overlay";
			}

			// The amount box uses the shared text box builder, so it carries the same read-only,
			// watermark and disabled rules as the popup filter box.
			var amountTextbox = CreateTextBox(WaterMarkText, "currency-input");

			inpCon.Controls.Add(amountTextbox);

			grid.Controls.Add(buttonContainer);
			grid.Controls.Add(inpCon);

			wrapper.Controls.Add(grid);

			Controls.Add(wrapper);

			// The popup is added to this control's Controls after the wrapper, not inside it. Its
			// markup follows the visible field in document order.
			Controls.Add(CreatePopup());

			// In preview no styles are applied to the code, wrapper or amount box.
			if (State != Shared.ControlState.Preview)
			{
				// Fonts are applied to the currency code span. Background is switched on only
				// after that call, so the code span never receives the background style and the
				// amount box receives both.
				var controlStyle = new Shared.Base.Common.WebStyleBuilder { DoFonts = true };

				controlStyle.SetStyles(Styles, c1);
				// The wrapper takes the outer style builder from the base class, not the
				// font/background builder.
				_outerStyleBuilder.SetStyles(Styles, wrapper);
				controlStyle.DoBackground = true;
				controlStyle.SetStyles(Styles, amountTextbox);
			}
		}

		/// <summary>
		/// Create the textbox that houses a currency amount, this is also the typeahead control
		/// </summary>
		/// <param name="watermark">Optionally define watermark text</param>
		/// <param name="classes">CSS classes for the textbox</param>
		/// <returns></returns>
		private HtmlGenericControlInternal CreateTextBox(string watermark, string classes)
		{
			// These base classes make the input match the standard text box styling. Callers
			// append their own classes after them.
			string boxClasses = "SFC SourceCode-Forms-Controls-Web-TextBox SFE";

			if (!string.IsNullOrEmpty(classes))
			{
				boxClasses = boxClasses + " " + classes;
			}

			if (!string.IsNullOrEmpty(watermark))
			{
				boxClasses += " watermark";
			}

			// Preview adds a "preview" class here, and the input is also disabled further down.
			if (this.State == Shared.ControlState.Preview)
			{
				boxClasses += " preview";
			}

			
			var box = new HtmlGenericControlInternal()
			{
				TagName = "input"
			};

			box.Attributes.Add("class", boxClasses);
			box.Attributes.Add("type", "text");
			// A read-only box never gets the watermark as its value. The watermark only becomes
			// the initial value when the box is writable and the text is not blank. The
			// "watermark" class is still added whenever the text is not empty, even if it is
			// whitespace.
			if (this.ValueReadOnly || this.IsReadOnly || this.IsParentReadOnly)
			{
				box.Attributes.Add("readonly", "readonly");
			}
			else if (!string.IsNullOrWhiteSpace(watermark))
			{
				box.Attributes.Add("value", watermark);
			}

			// Preview and disabled states add "disabled" independently of the read-only check
			// above, so a box can carry both attributes.
			if (this.State == Shared.ControlState.Preview || this.IsParentEnabled == false || this.Enabled == false)
			{
				box.Attributes.Add("disabled", "disabled");
			}

			return box;
		}

		/// <summary>
		/// Create the dynamic popup container for the control
		/// </summary>
		/// <returns>HTML Control</returns>
		private Control CreatePopup()
		{
			// No tag name is set on this element, so it renders with the default tag of
			// HtmlGenericControlInternal.
			var popup = new HtmlGenericControlInternal();
			popup.Attributes.Add("class", "theme-entry currency-popup currency-popup-arrow-top");

			var popupContainer = new PanelInternal();
			popupContainer.CssClass = "currency-popup-container";

			var inputContainer = new PanelInternal();
			inputContainer.CssClass = "currency-popup-input-container";

			var table = new TableInternal();
			var row = new TableRowInternal();

			var cell = new TableCellInternal();
			cell.CssClass = "popup-input-cell";

			// An empty watermark means the filter box never gets a preset value.
			var textbox = CreateTextBox(string.Empty, "currency-popup-input");
			// The filter box must stay typeable even when the amount is read-only. Removing
			// "readonly" undoes what CreateTextBox may have added. A "disabled" attribute, if
			// present, is left in place.
			textbox.Attributes.Remove("readonly");

			var icon = new TableCellInternal();
			icon.CssClass = "popup-icon-cell";
			// The clear button has tabindex 0 so it is reachable with the keyboard. Its "Clear"
			// title is fixed text and is not localized.
			var html = "<div class=\"popup-icon-cell-container\">" +
					"<span class=\"currency-input-button currency-input-clear\" title=\"Clear\" tabindex=\"0\"></span>" +
					"</div>";

			icon.InnerHtml = html;

			cell.Controls.Add(textbox);

			row.Controls.Add(cell);
			row.Controls.Add(icon);

			table.Controls.Add(row);

			inputContainer.Controls.Add(table);

			var listContainer = new PanelInternal();
			listContainer.CssClass = "currency-popup-list-container";

			// The "no match" paragraph starts hidden inside the list container. The client script
			// shows it when the filter leaves no entries.
			HtmlGenericControl noCurrenciesText = new HtmlGenericControl("p");
			noCurrenciesText.Attributes.Add("class", "invalid hidden");
			noCurrenciesText.InnerText = Properties.Currency.NoCurrenciesMatchFilter;
			listContainer.Controls.Add(noCurrenciesText);

			var buttons = new PanelInternal();
			buttons.CssClass = "currency-popup-footer";

			// Both footer links have tabindex 0 so the anchors without href can take focus.
			var ok = new HtmlGenericControlInternal()
			{
				TagName = "a",
				InnerText = Properties.Currency.OK
			};
			ok.Attributes.Add("tabindex", "0");
			ok.Attributes.Add("class", "SFC SourceCode-Forms-Controls-Web-Button currency-popup-button currency-popup-ok");

			var cancel = new HtmlGenericControlInternal()
			{
				TagName = "a",
				InnerText = Common.Properties.Resources.Cancel
			};
			cancel.Attributes.Add("tabindex", "0");
			cancel.Attributes.Add("class", "SFC SourceCode-Forms-Controls-Web-Button currency-popup-button currency-popup-cancel");

			// Cancel is added before OK, which fixes their order in the markup.
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);

			popupContainer.Controls.Add(inputContainer);
			popupContainer.Controls.Add(listContainer);
			popupContainer.Controls.Add(buttons);

			popup.Controls.Add(popupContainer);

			return popup;
		}
	}
}
