using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Configuration;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Client.Styling;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Defines the text box.
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.TextBox.Behavior.js")]
    [ClientResources("SourceCode.Forms.Controls.Web.Properties.TextBox")]
    public class TextBox : SDK.BaseControl
    {
        /// <summary>
        /// Shared by all text boxes and set up only once; unlike the slider, it includes margins,
        /// fonts and alignment.
        /// </summary>
        private static WebStyleBuilder _outerStyleBuilder;

        #region Constructors

        /// <summary>
        /// Static constructor
        /// </summary>
        static TextBox()
        {
            // A missing setting counts as "false". Lower-casing lets "True" parse, since
            // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0". Any other value
            // throws inside this static constructor and makes the type unusable.
            var configValue = (ConfigurationManager.AppSettings["Forms.Controls.TextBox.EnterKeyRaisesOnChange"] ?? "false").ToLowerInvariant();
            AddEnterKeyChangeHandler = System.Xml.XmlConvert.ToBoolean(configValue);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBox"/> class.
        /// </summary>
        public TextBox() : base("input")
        {
            Attributes["type"] = "text";

            if (_outerStyleBuilder == null)
            {
                _outerStyleBuilder = new WebStyleBuilder();
                _outerStyleBuilder.DoBorders = true;
                _outerStyleBuilder.DoFonts = true;
                _outerStyleBuilder.DoMargins = true;
                _outerStyleBuilder.DoPadding = true;
                _outerStyleBuilder.DoTextAlign = true;
                _outerStyleBuilder.DoVerticalAlign = true;
                _outerStyleBuilder.DoBackground = true;
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the tooltip of this control.
        /// </summary>
        public string Tooltip { get; set; }

        /// <summary>
        /// Gets or sets the maximum length.
        /// </summary>
        public long MaxLength { get; set; }

        /// <summary>
        /// Gets or sets the water mark text.
        /// </summary>
        public string WaterMarkText
        {
            get { return this.GetOption("waterMarkText", ""); }
            set { this.SetOption("waterMarkText", value, ""); }
        }

        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        public string Format
        {
            get { return this.GetOption("format", ""); }
            set { this.SetOption("format", value, ""); }
        }

        /// <summary>
        /// Gets or sets the enter handler.
        /// </summary>
        public bool EnterHandler
        {
            get { return this.GetOption("enterhandler", false); }
            set { this.SetOption("enterhandler", value, false); }
        }

        /// <summary>
        /// Gets or sets the client style.
        /// </summary>
        public string ClientStyle
        {
            get { return this.GetOption("style", string.Empty); }
            set { this.SetOption("style", value, string.Empty); }
        }

        /// <summary>
        /// Gets or sets the width of the control
        /// </summary>
        public System.Web.UI.WebControls.Unit Width { get; set; }


        /// <summary>
        /// Determines if we should send a TextChanged event when the Enter key is pressed.
        /// </summary>
        public static bool AddEnterKeyChangeHandler { get; private set; }

        /// <summary>
        /// Gets or sets the tab index.
        /// </summary>
        public short TabIndex { get; set; }

        /// <summary>
        /// Gets or sets the time zone.
        /// </summary>
        public string TimeZone
        {
            get { return this.GetOption("timeZone", ""); }
            set { this.SetOption("timeZone", value, ""); }
        }

        /// <summary>
        /// Gets or sets the data type.
        /// </summary>
        public string DataType
        {
            get { return this.GetOption("dataType", string.Empty); }
            set { this.SetOption("dataType", value, string.Empty); }
        }

        /// <summary>
        /// Gets or sets the accessibility text.
        /// </summary>
        public string AccessibilityText
        {
            get { return this.GetOption("accessibilityText", this.Name); }
            set { this.SetOption("accessibilityText", value, this.Name); }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// When overridden in a derived class, populates the collection of the control's child controls for a specified type of control.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.WaterMarkText = this.WaterMarkText;
            this.MaxLength = this.MaxLength;
            // Styles is serialized without a null check, so it must be set here.
            this.ClientStyle = this.Styles.ToXml();
            // Copies the app-wide setting into this instance's options.
            this.EnterHandler = AddEnterKeyChangeHandler;
            this.AccessibilityText = this.AccessibilityText;

            string accessibilityId = string.Empty;
            if (!string.IsNullOrEmpty(this.ID))
                accessibilityId = this.ID + "_AccessibilityLabel";

            // Create the accessibility div label
            if (!string.IsNullOrEmpty(this.AccessibilityText) && !string.IsNullOrEmpty(accessibilityId))
            {
                HtmlGenericControlInternal label = new HtmlGenericControlInternal();
                label.TagName = "div";
                label.Attributes.Add("id", accessibilityId);
                label.ClientIDMode = System.Web.UI.ClientIDMode.Static;
                label.InnerText = this.AccessibilityText;
                label.Attributes["style"] = "display:none";
                this.Controls.Add(label);
                // aria-labelledby is set only when the label div exists, so it never points at a
                // missing id.
                this.Attributes["aria-labelledby"] = accessibilityId;
            }

            if (State == ControlState.Designtime)
            {
                // At design time a span is rendered, so text goes in as child content instead of a
                // value attribute.
                TagName = "span";
            }

            if (!Width.IsEmpty)
            {
                Attributes.CssStyle.Add("width", Width.ToString());
            }

            if (Styles != null && Styles.DefaultStyle != null && Styles.DefaultStyle.Format != null)
            {
                Format = Styles.DefaultStyle.Format.ToXml();
            }

            Attributes["tabindex"] = TabIndex.ToString();

            if (!string.IsNullOrEmpty(Text))
            {
                if (State == ControlState.Designtime)
                {
                    // Encoded because a LiteralControl writes its text as is.
                    Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(Text)));
                }
                else
                {
                    Attributes["value"] = Text;
                }
            }
            else if (!String.IsNullOrEmpty(WaterMarkText))
            {
                // The watermark shows only when editable and enabled. A read-only text box with
                // empty text renders neither value nor watermark.
                if (!ReadOnly && !IsParentReadOnly && Enabled && IsParentEnabled)
                {
                    if (State == ControlState.Designtime)
                    {
                        Controls.Add(new LiteralControl(System.Web.HttpUtility.HtmlEncode(WaterMarkText)));
                    }
                    else
                    {
                        Attributes["value"] = WaterMarkText;
                    }

                    CssClass.Add("watermark");
                }
            }

            // 0 means no limit, and no maxlength attribute is written.
            if (MaxLength != 0)
            {
                Attributes["maxlength"] = MaxLength.ToString();
            }

            if (!string.IsNullOrEmpty(Tooltip))
            {
                Attributes["title"] = Tooltip;
            }

            // Read-only boxes get the readonly attribute; only editable ones get the SFE class.
            if (ReadOnly || IsParentReadOnly)
            {
                Attributes["readonly"] = "readonly";
            }
            else
            {
                CssClass.Add("SFE");
            }

            // In the editor the box is always disabled, whatever the enabled flags say.
            if (!Enabled || !IsParentEnabled || State == ControlState.Editor)
            {
                Attributes["disabled"] = "disabled";
            }

            // If we are in design time OR edit mode this will be done on the edit panel
            if (State != ControlState.Editor)
            {
                _outerStyleBuilder.SetStyles(Styles, Attributes);

                _outerStyleBuilder.SetStyles(Styles, "no-background-image", CssClass);
            }
        }
        #endregion Methods
    }
}
