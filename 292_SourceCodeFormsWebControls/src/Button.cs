/*
 * Renders a link-styled button as a single anchor element. The properties only store values;
 * Render turns them into markup. The anchor's class list is built from type, position, disabled
 * state, style and any extra CSS class. The href falls back to a no-op script link when no URL is
 * set, and the id comes from ButtonID or else the control ID. The text sits in nested spans and is
 * left out for icon-style buttons or when ShowText is off.
 */
using System;
using System.Web.UI;
using System.ComponentModel;
using System.Web;

namespace SourceCode.Forms.Web.Controls
{
    [ToolboxData(@"<{0}:Button runat=""server"" />"), DefaultProperty("Text")]
    public class Button : Control
    {
        /// <summary>
        /// Visual style. Primary, secondary and icon each add a "buttonstyle-" class; normal, the
        /// field default, adds none.
        /// </summary>
        public enum ButtonStyles
        {
            primary = 0,
            secondary = 1,
            normal = 2,
            icon = 3
        }

        /// <summary>
        /// Semantic kind of button. Each member but empty adds a CSS class of the same name; empty,
        /// which an unset field holds, adds nothing.
        /// </summary>
        public enum ButtonTypes
        {
            empty,
            help,
            backward,
            forward,
            lookup,
            finish,
            cancel,
            save,
            clearsearch,
            filter,
            create,
            toggleleftpanel,
            togglerightpanel
        }

        /// <summary>
        /// Horizontal placement. Left, right and center add a class of the same name; empty adds
        /// none.
        /// </summary>
        public enum _buttonPositions
        {
            empty,
            left,
            right,
            center
        }

        ButtonTypes _buttonType;
        bool _disabled;
        _buttonPositions _buttonPosition;
        string _cssClass;
        /// <summary>
        /// ButtonID, text and URL start as empty strings, so the emptiness checks in Render see
        /// empty rather than null by default.
        /// </summary>
        string _buttonId = "";
        string _buttonText = "";
        string _url = "";
        ButtonStyles _buttonStyle = ButtonStyles.normal;
        /// <summary>
        /// Text is shown by default; only a false here or the icon style hides it.
        /// </summary>
        bool _showText = true;

        public Button() { }
        /// <summary>
        /// Each id-taking constructor sets both the control ID and ButtonID to the same value, so
        /// the rendered id matches the server ID unless ButtonID is changed later.
        /// </summary>
        public Button(string id) 
        {
            this.ID = id;
            this.ButtonID = id;
        }
        public Button(string id, string buttonText)
        {
            this.ID = id;
            this.ButtonID = id;
            this.Text = buttonText;
        }
        public Button(string id, string buttonText, bool disabled)
        {
            this.ID = id;
            this.ButtonID = id;
            this.Text = buttonText;
            this.Disabled = disabled;
        }
        public Button(string id, string buttonText, bool disabled, ButtonTypes type)
        {
            this.ID = id;
            this.ButtonID = id;
            this.Text = buttonText;
            this.Disabled = disabled;
            this.Type = type;
        }

        /// <summary>
        /// Client-side id written on the anchor; when empty, Render uses the control ID instead.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string ButtonID
        {
            get { return this._buttonId; }
            set { this._buttonId = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Text
        {
            get { return this._buttonText; }
            set { this._buttonText = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Title { get; set; }

        /// <summary>
        /// Target of the anchor; empty makes Render emit "javascript:void(0)" so the link does
        /// nothing by itself.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Url
        {
            get { return this._url; }
            set { this._url = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(false)]
        public ButtonStyles ButtonStyle
        {
            get { return this._buttonStyle; }
            set { this._buttonStyle = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(false)]
        public ButtonTypes Type
        {
            get { return this._buttonType; }
            set { this._buttonType = value; }
        }

        /// <summary>
        /// Adds both the "disabled" class and a disabled attribute on the anchor.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(false)]
        public bool Disabled
        {
            get { return this._disabled; }
            set { this._disabled = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(false)]
        public _buttonPositions ButtonPosition
        {
            get { return this._buttonPosition; }
            set { this._buttonPosition = value; }
        }

        /// <summary>
        /// Extra classes, appended after all computed ones.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(false)]
        public string CssClass
        {
            get { return this._cssClass; }
            set { this._cssClass = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(false)]
        public bool ShowText
        {
            get { return this._showText; }
            set { this._showText = value; }
        }

        /// <summary>
        /// Builds the class list in a fixed order: "button", then type, position, "disabled",
        /// style, then CssClass. For example, Type save, position right, disabled, style primary
        /// and CssClass "wide" yield "button save right disabled buttonstyle-primary wide"; the
        /// defaults (empty type, empty position, normal style) yield just "button".
        /// </summary>
        string GetButtonCssClass
        {
            get
            {
                string css = "button";
                switch (_buttonType)
                {
                    case ButtonTypes.backward:
                        css += " backward";
                        break;

                    case ButtonTypes.forward:
                        css += " forward";
                        break;

                    case ButtonTypes.help:
                        css += " help";
                        break;

                    case ButtonTypes.save:
                        css += " save";
                        break;

                    case ButtonTypes.lookup:
                        css += " lookup";
                        break;

                    case ButtonTypes.finish:
                        css += " finish";
                        break;

                    case ButtonTypes.cancel:
                        css += " cancel";
                        break;

                    case ButtonTypes.clearsearch:
                        css += " clearsearch";
                        break;

                    case ButtonTypes.filter:
                        css += " filter";
                        break;

                    case ButtonTypes.create:
                        css += " create";
                        break;

                    case ButtonTypes.toggleleftpanel:
                        css += " toggleleftpanel";
                        break;

                    case ButtonTypes.togglerightpanel:
                        css += " togglerightpanel";
                        break;
                }

                switch (_buttonPosition)
                {
                    case _buttonPositions.left:
                        css += " left";
                        break;

                    case _buttonPositions.right:
                        css += " right";
                        break;

                    case _buttonPositions.center:
                        css += " center";
                        break;

                    // The empty position lands here and leaves the string as it is.
                    default:
                        css = css ?? "";
                        break;
                }

                if (this._disabled) {
                    css += " disabled";
                }

                // Normal style has no case, so it adds no class.
                switch (this.ButtonStyle)
                {
                    case ButtonStyles.icon:
                        css += " buttonstyle-icon";
                        break;
                    case ButtonStyles.primary:
                        css += " buttonstyle-primary";
                        break;
                    case ButtonStyles.secondary:
                        css += " buttonstyle-secondary";
                        break;
                }

                if (!string.IsNullOrEmpty(this.CssClass))
                {
                    css = css + " " + this.CssClass;
                }

                return css;
            }
        }

        /// <summary>
        /// Writes the anchor by hand: the opening tag stays unclosed until the final Write adds
        /// "&gt;", so every attribute must be written between these two points.
        /// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            string href = string.IsNullOrEmpty(this._url) ? "javascript:void(0)" : this._url;
            // Both href and class pass through attribute encoding, since either can carry
            // caller-supplied text.
            writer.Write(string.Format(@"<a href=""{0}"" class=""{1}""", HttpUtility.HtmlAttributeEncode(href), HttpUtility.HtmlAttributeEncode(GetButtonCssClass)));

            if (!String.IsNullOrEmpty(this.ButtonID))
            {
                writer.Write(" id=\"" + HttpUtility.HtmlAttributeEncode(this.ButtonID) + "\"");
            }
            else
            {
                writer.Write(" id=\"" + HttpUtility.HtmlAttributeEncode(this.ID) + "\"");
            }

            if (this._disabled)
            {
                writer.WriteAttribute("disabled", "disabled");
            }

            if (!String.IsNullOrEmpty(this.Title))
            {
                // WriteAttribute encodes by default, so this value is encoded a second time; an
                // ampersand in Title shows up as "&amp;" in the tooltip.
                writer.WriteAttribute("title", HttpUtility.HtmlAttributeEncode(this.Title));
            }

            // The wrapper span is written even when the text span is left out, so icon buttons
            // keep the same inner structure; the text itself is HTML-encoded.
            string butText = this.ShowText && ButtonStyle != ButtonStyles.icon ? "<span class=\"button-text\">" + HttpUtility.HtmlEncode(this.Text) + "</span>" : "";
            writer.Write("><span class=\"button-wrapper\">" + butText + "</span></a>");
        }
    }
}
