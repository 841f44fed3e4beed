/*
 * Renders a single-line text input whose attributes, classes and client options are all set in
 * CreateChildControls from the control's state, its styles and an application setting. Watermark,
 * format, enter handling, time zone, data type and serialized style are stored as options through
 * GetOption and SetOption. Text, tooltip, max length, width and tab index are plain properties. A
 * static constructor reads the enter-key setting once per application domain, and a static style
 * builder is configured by the first instance and shared by all. In Design state the element
 * becomes a span that shows encoded text instead of an input value.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web
{
    [ClientScript("SourceCode.Forms.Controls.Web.TextBox.Behavior.js")]
    [ClientResources("SourceCode.Forms.Controls.Web.Properties.TextBox")]
    public class TextBox : BaseControl
    {
        private static SourceCode.Forms.Controls.Web.Shared.Base.Common.WebStyleBuilder _outerStyleBuilder;

        static TextBox()
        {
            // Read settings from application configuration
            var clientConfiguration = ConfigurationManager.AppSettings["Forms.Controls.TextBox.EnterKeyRaisesOnChange"] ?? bool.FalseString;
            // A missing setting becomes "False". Lowercasing is needed because
            // XmlConvert.ToBoolean accepts only "true", "false", "1" and "0": "True" from config
            // maps to true, while a value like "yes" throws a FormatException.
            AddEnterKeyChangeHandler = XmlConvert.ToBoolean(clientConfiguration.ToLowerInvariant());
        }

        public TextBox()
            : base("input")
        {
            Attributes["type"] = "text";

            // Created once and shared by all instances; it covers borders, fonts, margins,
            // padding, text and vertical alignment, and background.
            if (_outerStyleBuilder == null)
            {
                _outerStyleBuilder = new SourceCode.Forms.Controls.Web.Shared.Base.Common.WebStyleBuilder();
                _outerStyleBuilder.DoBorders = true;
                _outerStyleBuilder.DoFonts = true;
                _outerStyleBuilder.DoMargins = true;
                _outerStyleBuilder.DoPadding = true;
                _outerStyleBuilder.DoTextAlign = true;
                _outerStyleBuilder.DoVerticalAlign = true;
                _outerStyleBuilder.DoBackground = true;

            }
        }


        public string Text { get; set; }
        public string Tooltip { get; set; }
        public long MaxLength { get; set; }
        public string WaterMarkText
        {
            get { return GetOption<string>("waterMarkText", ""); }
            set { SetOption<string>("waterMarkText", value, ""); }
        }

        public string Format
        {
            get { return GetOption<string>("format", ""); }
            set { SetOption<string>("format", value, ""); }
        }
        public bool EnterHandler
        {
            get { return GetOption<bool>("enterhandler", false); }
            set { SetOption<bool>("enterhandler", value, false); }
        }

        /// <summary>
        /// Expected XML structure
        /// <xsd:element name="Style" type="StyleProperties" />
        ///<xsd:complexType name="StyleProperties">
        ///<xsd:all >
        ///<xsd:element name="backgroundcolor" type="stringType" />
        ///<xsd:element name="backgroundimage" type="stringType" />
        ///<xsd:element name="backgroundimageposition" type="backgroundImagePosition" default="CenterLeft"/>
        ///<xsd:element name="backgroundimagerepeat" type="backgroundimageRepeat" default="RepeatVertically"/>
        ///<xsd:element name="backgroundimagex" type="intType" />
        ///<xsd:element name="backgroundimagey" type="intType" />
        ///<xsd:element name="backgroundscroll" type="backgroundScroll" default="Scroll"/>
        ///<xsd:element name="bordercolor" type="stringType" />
        ///<xsd:element name="borderwidth" type="stringType" />
        ///<xsd:element name="cssstyle" type="stringType" />
        ///<xsd:element name="font" type="stringType" />
        ///<xsd:element name="forecolor" type="stringType" />
        ///<xsd:element name="fontstyle" type="fontStyle" default="Normal"/>
        ///<xsd:element name="height" type="stringType" />
        ///</xsd:all>
        ///</xsd:complexType>
        /// </summary>
        public string ClientStyle
        {
            get { return GetOption<string>("style", string.Empty); }
            set { SetOption<string>("style", value, string.Empty); }
        }

        public System.Web.UI.WebControls.Unit Width { get; set; }

        /// <summary>
        /// Set only by the static constructor.
        /// </summary>
        public static bool AddEnterKeyChangeHandler { get; private set; }

        #region Property Grid properties

        /// <summary>
        /// Sets the order in which the user can navigate the controls.
        /// Maps to an HTML tag index (tabindex) that will be dropped on all
        /// controls and their linked form elements.
        /// </summary>
        public short TabIndex { get; set; }

        public string TimeZone
        {
          get { return GetOption<string>("timeZone", ""); }
          set { SetOption<string>("timeZone", value, ""); }
        }

        public string DataType
        {
          get { return GetOption<string>("dataType", string.Empty); }
          set { SetOption<string>("dataType", value, string.Empty); }
        }


        #endregion Property Grid properties

        #region Methods
        protected override void CreateChildControls()
        {
            // Option-backed values are read and written back before markup is built, and
            // ClientStyle receives the current styles as XML.
            WaterMarkText = WaterMarkText;
            MaxLength = MaxLength;
            ClientStyle = Styles.ToXml();  
            // Each instance copies the application-wide setting into its own "enterhandler"
            // option.
            EnterHandler = TextBox.AddEnterKeyChangeHandler;

            if (State == Shared.ControlState.Design)
            {
                // In Design state the tag switches to span, so text below goes in as a child
                // literal rather than as a value attribute.
                this.TagName = "span";
            }

            if (!this.Width.IsEmpty)
            {
                this.Attributes.CssStyle.Add("width", this.Width.ToString());
            }

            if (Styles != null && Styles.DefaultStyle != null && Styles.DefaultStyle.Format != null)
            {
                Format = Styles.DefaultStyle.Format.ToXml();
            }
            Attributes["tabindex"] = TabIndex.ToString();

            // Text takes priority over the watermark; the watermark is shown only when Text is
            // empty and the box is both editable and enabled.
            if (!String.IsNullOrEmpty(this.Text))
            {
                // this control is server side, so the client will not get the proper value of "Text"
                // we will put the value directly as attribute "value"

                if (State == Shared.ControlState.Design)
                {
                    // HtmlEncode keeps markup in the text from being rendered as HTML inside the
                    // span.
                    Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(Text)));
                }
                else
                {
                    Attributes["value"] = Text;
                }
            }
            else if (!String.IsNullOrEmpty(this.WaterMarkText))
            {
                if ((!this.ReadOnly && !this.IsParentReadOnly) && (this.Enabled && this.IsParentEnabled))
                {
                    if (State == Shared.ControlState.Design)
                    {
                        Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(WaterMarkText)));
                    }
                    else
                    {
                        Attributes["value"] = WaterMarkText;
                    }

                    // Example: empty Text and watermark "Name" on an enabled, editable box at
                    // runtime give value="Name" plus the "watermark" class, and "SFE" is added
                    // further down.
                    CssClass.Add("watermark");
                }
            }


            // Zero means no maxlength attribute is written.
            if (this.MaxLength != 0)
            {
                Attributes["maxlength"] = this.MaxLength.ToString();
            }

            if (!String.IsNullOrEmpty(Tooltip))
            {
                Attributes["title"] = this.Tooltip;
            }

            // The readonly attribute and the "SFE" class are exclusive, so a read-only box never
            // gets "SFE".
            if (ReadOnly || IsParentReadOnly)
            {
                Attributes["readonly"] = "readonly";
            }
            else
            {
                CssClass.Add("SFE");
            }

            // Preview state is always disabled.
            if (!(Enabled && IsParentEnabled) || State == Shared.ControlState.Preview)
            {
                Attributes["disabled"] = "disabled";
            }

            // Outside Preview, styles go to the attributes, and then the builder is given
            // "no-background-image" together with the class list.
            if (State != Shared.ControlState.Preview)
            {
                _outerStyleBuilder.SetStyles(Styles, Attributes);
                _outerStyleBuilder.SetStyles(Styles, "no-background-image", CssClass);
            }
        }

        #endregion Methods
    }
}
