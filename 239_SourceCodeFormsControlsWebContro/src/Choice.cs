/*
 * Server-side definition of a choice control whose settings are stored as named options on the
 * base class, each property reading and writing one option key with its own default. At render
 * time CreateChildControls writes the widget attributes and an inline width and height style. It
 * then picks a builder from DisplayType (checkbox, radio, or dropdown for anything else) and
 * passes it the control state, DataSourceType, an empty controlWrapper div and the control itself.
 * The builder fills that div by reading these same properties, so a property's key and default
 * must match what the builders read. A disabling overlay panel is appended last.
 */
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    [DefaultBundleName("SourceCode.Forms.Controls.Web.ControlPack.ListControls")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.ChoiceBehavior.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.SFCChoiceBase.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.SFCChoiceFactory.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.SFCChoiceRadio.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.SFCChoiceCheckbox.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.SFCChoiceDropdown.js")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.Choice.ControlPack.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.Choice.css")]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.Choice")]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Register.xml")]
    public class Choice : ControlPackBase
    {
		/// <summary>
		/// Calls the base constructor with the same widget name that CreateChildControls writes
		/// into the data-widget and data-namespace attributes.
		/// </summary>
		public Choice() : base("SFCChoice", false)
        {
        }

        public string DataType
        {
            get
            {
                return base.GetOption("dataType", string.Empty);
            }
            set
            {
                base.SetOption("dataType", value, string.Empty);
            }
        }

        public string AssociationSO
        {
            get
            {
                return base.GetOption("associationSO", "");
            }
            set
            {
                base.SetOption("associationSO", value, "");
            }
        }

        public string AssociationMethod
        {
            get
            {
                return base.GetOption("associationMethod", "");
            }
            set
            {
                base.SetOption("associationMethod", value, "");
            }
        }

        public string AssociatedJoinProperty
        {
            get
            {
                return base.GetOption("associatedJoinProperty", "");
            }
            set
            {
                base.SetOption("associatedJoinProperty", value, "");
            }
        }

        /// <summary>
        /// When true, the checkbox and dropdown builders add a free-text row next to the list
        /// items, and CreateChildControls leaves out the hidden checkbox and radio button wrapper.
        /// </summary>
        public bool AllowOwnValue
        {
            get
            {
                return base.GetOption("allowOwnValue", false);
            }
            set
            {
                base.SetOption("allowOwnValue", value, false);
            }
        }

        public string DefaultSOProperty
        {
            get
            {
                return base.GetOption("DefaultSOProperty", "");
            }
            set
            {
                base.SetOption("DefaultSOProperty", value, "");
            }
        }

        public string DisplaySO
        {
            get
            {
                return base.GetOption("displaySO", "");
            }
            set
            {
                base.SetOption("displaySO", value, "");
            }
        }

        public string DisplayMethod
        {
            get
            {
                return base.GetOption("displayMethod", "");
            }
            set
            {
                base.SetOption("displayMethod", value, "");
            }
        }

        public string DisplayJoinProperty
        {
            get
            {
                return base.GetOption("displayJoinProperty", "");
            }
            set
            {
                base.SetOption("displayJoinProperty", value, "");
            }
        }

        public string DisplayTemplate
        {
            get
            {
                return base.GetOption("displayTemplate", "");
            }
            set
            {
                base.SetOption("displayTemplate", value, "");
            }
        }

        /// <summary>
        /// Chooses how the builders fill the list. It is compared upper-cased against empty, STATIC
        /// and SMARTOBJECT, so "static" and "Static" behave the same. Any other value takes none of
        /// those paths.
        /// </summary>
        public string DataSourceType
        {
            get
            {
                return base.GetOption("dataSourceType", "");
            }
            set
            {
                base.SetOption("dataSourceType", value, "");
            }
        }

        /// <summary>
        /// Holds either an XML list of /Items/Item elements or a JSON array of items. The builders
        /// first try to parse it as XML and fall back to JSON when that fails, and an empty string
        /// yields no static items.
        /// </summary>
        public string FixedListItems
        {
            get
            {
                return base.GetOption("fixedListItems", string.Empty);
            }
            set
            {
                base.SetOption("fixedListItems", value, string.Empty);
            }
        }

        public string Delimiter
        {
            get
            {
                return base.GetOption("delimiter", ";");
            }
            set
            {
                base.SetOption("delimiter", value, ";");
            }
        }

        public string Property
        {
            get
            {
                return base.GetOption("property", "");
            }
            set
            {
                base.SetOption("property", value, "");
            }
        }

        public string ValueProperty
        {
            get
            {
                return base.GetOption("valueProperty", "");
            }
            set
            {
                base.SetOption("valueProperty", value, "");
            }
        }

        public string StaticValues
        {
            get
            {
                return base.GetOption("staticValues", "");
            }
            set
            {
                base.SetOption("staticValues", value, "");
            }
        }

        public string SelectedValue
        {
            get
            {
                return base.GetOption("selectedValue", "");
            }
            set
            {
                base.SetOption("selectedValue", value, "");
            }
        }

        /// <summary>
        /// Read by CreateChildControls to pick the builder: checkbox, radio, or the dropdown for an
        /// empty or unrecognised value.
        /// </summary>
        public string DisplayType
        {
            get
            {
                return base.GetOption("displayType", "");
            }
            set
            {
                base.SetOption("displayType", value, "");
            }
        }

        /// <summary>
        /// Stored under an all-lowercase key and on by default. When true, the dropdown builder
        /// inserts a blank first entry, which shifts the default item's index by one and leaves the
        /// own-value radio button unchecked unless a default item exists.
        /// </summary>
        public bool SelectEmptyValue
        {
            get
            {
                return base.GetOption("selectemptyvalue", true);
            }
            set
            {
                base.SetOption("selectemptyvalue", value, true);
            }
        }

        /// <summary>
        /// The getter passes the stored value through UnitHelper with a pattern whose alternatives
        /// match whole numbers from 0 to 32767, while the setter stores the raw string as given.
        /// </summary>
        public override string Height
        {
            get
            {
                return UnitHelper(base.GetOption("height", ""), "", false, @"3276[0-7]|327[0-5][0-9]|32[0-6][0-9]{2}|3[0-1][0-9]{3}|[1-2][0-9]{4}|[1-9][0-9]{0,3}|[0-9]");
            }
            set
            {
                base.SetOption("height", value, "");
            }
        }

        public string Title
        {
            get
            {
                return base.GetOption("title", string.Empty);
            }
            set
            {
                base.SetOption("title", value, string.Empty);
            }
        }

        public string Field
        {
            get
            {
                return base.GetOption("field", "");
            }
            set
            {
                base.SetOption("field", value, "");
            }
        }

        /// <summary>
        /// Used as the dropdown's watermark and as the watermark of the own-value text box in both
        /// builders.
        /// </summary>
        public string WatermarkText
        {
            get
            {
                return base.GetOption("watermarkText", string.Empty);
            }
            set
            {
                base.SetOption("watermarkText", value, string.Empty);
            }
        }

        public string Tooltip
        {
            get
            {
                return base.GetOption("tooltip", string.Empty);
            }
            set
            {
                base.SetOption("tooltip", value, string.Empty);
            }
        }

		public string StackedBy
		{
			get
			{
				return this.GetOption("stackedBy", "rows");
			}
			set
			{
				this.SetOption("stackedBy", value, "rows");
			}
		}


		public int StackCapacity
		{
			get
			{
				return this.GetOption("stackCapacity", 1);
			}
			set
			{ 
				this.SetOption("stackCapacity", value, 1);
			}
		}

		/// <summary>
		/// Builds the markup in a fixed order: widget attributes and inline size style on the outer
		/// element, then the optional hidden inputs wrapper, then the builder-filled wrapper divs,
		/// then the overlay. The builder's Generate must run before its wrapper is attached, and
		/// its output is reached only through the wrapper's children.
		/// </summary>
		protected override void CreateChildControls()
        {
            this.Attributes.Add("data-widget", "SFCChoice");
            this.Attributes.Add("data-namespace", "SFCChoice");

            // Both sizes start as "auto" and are replaced only by a value that
            // System.Web.UI.WebControls.Unit can parse.
            string heightValable = "auto";
            string widthValable = "auto";
            // Height is honoured only for radio and checkbox layouts, and this comparison is
            // case-sensitive. A DisplayType of "Radio" therefore still gets the radio builder
            // below but an automatic height, and dropdowns always get "auto".
            if ( DisplayType == "radio" || DisplayType == "checkbox" )
            { 
                try
                {
                    // Unit parses a string such as "200" or "150px" and formats it with a unit, so
                    // "200" becomes "200px". A string it cannot parse throws and falls to the
                    // catch.
                    heightValable = new System.Web.UI.WebControls.Unit( this.Height).ToString();
                }
                catch
                {
                    heightValable = "auto";
                }
            }
            else
            {
                heightValable = "auto";
            }

            try
            {
                widthValable = new System.Web.UI.WebControls.Unit(this.Width).ToString();
            }
            catch
            {
                widthValable = "auto";
            }
            
            
            // Produces, for example, "width:200px; height:auto" for a dropdown with a width of
            // 200.
            this.Attributes.Add("style", string.Format("width:{0}; height:{1}", widthValable, heightValable));
            // Without an own value, a hidden wrapper holding one checkbox and one radio button is
            // emitted. Their names get a random suffix from 0 to 99, drawn afresh on each render.
            if (!AllowOwnValue)
            {
                HtmlGenericControlInternal hiddenWrapper = new HtmlGenericControlInternal();
                hiddenWrapper.TagName = "div";
                hiddenWrapper.Attributes.Add("class", "svgWrapper hidden");
                hiddenWrapper.Controls.Add(new SourceCode.Forms.Web.Controls.Input.Checkbox() { Name = "hidden_checkbox_"+  new System.Random().Next(0,100) });
                hiddenWrapper.Controls.Add(new SourceCode.Forms.Web.Controls.Input.RadioButton() { Name = "hidden_radiobutton_" + new System.Random().Next(0,100)});
                this.Controls.Add(hiddenWrapper);
            }

            HtmlGenericControlInternal wrapperCssDiv = new HtmlGenericControlInternal();
            wrapperCssDiv.TagName = "div";
            wrapperCssDiv.Attributes.Add("class", "stylewrapper");
            HtmlGenericControlInternal wrapperDiv = new HtmlGenericControlInternal();
            wrapperDiv.TagName = "div";
            wrapperDiv.Attributes.Add("class", "controlWrapper");
            ISFCChoice choice;
            // Upper-casing makes the match case-insensitive. The DROPDOWN label shares the default
            // branch, so an empty or unrecognised DisplayType renders a dropdown.
            switch (DisplayType.ToUpper())
            {
                case "CHECKBOX":
                    choice = new SFCChoiceCheckbox(State, DataSourceType, wrapperDiv, this);
                    break;
                case "RADIO":
                    choice = new SFCChoiceRadio(State, DataSourceType, wrapperDiv, this);
                    break;
                case "DROPDOWN":
                default:
                    choice = new SFCChoiceDropdown(State, DataSourceType, wrapperDiv, this);
                    break;
            }
            // Fills wrapperDiv with the item controls before the wrappers are attached to the
            // control tree.
            choice.Generate();
            this.Controls.Add(wrapperCssDiv);
            this.Controls.Add(wrapperDiv);
            wrapperCssDiv.Controls.Add(wrapperDiv);

            // Added after the wrappers so it follows them in the rendered markup, and styled
            // through the disable-overlay class.
            SourceCode.Forms.Controls.Web.PanelInternal overlay = new SourceCode.Forms.Controls.Web.PanelInternal();
            overlay.CssClass = "disable-overlay";
            this.Controls.Add(overlay);
        }
    }
}
