using System;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;

namespace SourceCode.Forms.Controls.Web.Content
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using SourceCode.Forms.Controls.Web.SDK;
    using SourceCode.Forms.Controls.Web.SDK.Attributes;
    using SourceCode.Forms.Controls.Web.Utilities;
    using SourceCode.Utilities;
    using SourceCode.Forms.Controls.Web.Shared.Base.Common;
    using ControlState = SourceCode.Forms.Controls.Web.Shared.ControlState;

    /// <summary>
    /// Displays a web page in a frame, or a watermark when no address is available.
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.Content.JS.Content.js")]
    [ClientCss("SourceCode.Forms.Controls.Web.Content.Resources.Content.css")]
    [ClientResources("SourceCode.Forms.Controls.Web.Properties.ContentResources")]
    public class Content : BaseControl
    {
        /// <summary>
        /// The style builder is shared by all instances and created lazily; its settings are fixed,
        /// so sharing only the configuration is intended by the check below.
        /// </summary>
        private static WebStyleBuilder _outerStyleBuilder = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="Content"/> class.
        /// </summary>
        public Content()
            : base("div")
        {
            // The null check runs without a lock, so two concurrent first constructions may each
            // create a builder; both are configured the same way.
            if (_outerStyleBuilder == null)
            {
                _outerStyleBuilder = new WebStyleBuilder();
                _outerStyleBuilder.DoBorders = true;
                _outerStyleBuilder.DoMargins = true;
                _outerStyleBuilder.DoPadding = true;
            }
        }

        /// <summary>
        /// Gets or sets the option value for Text.
        /// </summary>
        /// <value>
        /// The option value for Text.
        /// </value>
        public string Text
        {
            get
            {
                // An unset option comes back as an empty string, never null, so callers such as
                // getCorrectURL can test with IsNullOrEmpty.
                return GetOption<string>("text", "");
            }
            set
            {
                SetOption("text", value, "");
            }
        }

        /// <summary>
        /// Gets or sets the option value for Width.
        /// </summary>
        /// <value>
        /// The option value for Width.
        /// </value>
        public string Width
        {
            get
            {
                return GetOption<string>("width", "");
            }
            set
            {
                SetOption("width", value, "");
            }
        }

        /// <summary>
        /// Gets or sets the option value for Height.
        /// </summary>
        /// <value>
        /// The option value for Height.
        /// </value>
        public string Height
        {
            get
            {
                return GetOption<string>("height", "");
            }
            set
            {
                SetOption("height", value, "");
            }
        }

        /// <summary>
        /// Gets or sets the option value for Scrolling.
        /// </summary>
        /// <value>
        /// The option value for Scrolling.
        /// </value>
        public string Scrolling
        {
            get
            {
                return GetOption<string>("scrolling", "");
            }
            set
            {
                SetOption("scrolling", value, "");
            }
        }

        /// <summary>
        /// Gets or sets the watermark text to be displayed if no value is entered.
        /// </summary>
        /// <value>
        /// The watermark text.
        /// </value>
        public string Watermark
        {
            get
            {
                return this.GetOption<string>("watermark", "");
            }
            set
            {
                this.SetOption<string>("watermark", value, "");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the preview.
        /// </summary>
        /// <value>
        ///   <c>true</c> if show preview; otherwise, <c>false</c>.
        /// </value>
        public bool ShowPreview
        {
            get
            {
                return this.GetOption<bool>("showPreview", false);
            }
            set
            {
                this.SetOption<bool>("showPreview", value, false);
            }
        }

        /// <summary>
        /// Gets the correct URL.
        /// </summary>
        /// <returns></returns>
        public string getCorrectURL()
        {
            // An empty address gives "about:blank", so a frame never points at the current site by
            // accident.
            if (string.IsNullOrEmpty(this.Text))
            {
                return "about:blank";
            }
            else
            {
                string SText = this.Text.ToLower().ToString();
                if (SText.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) || SText.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
                {
                    return this.Text;
                }
                else
                {
                    string Stmp = "http://" + this.Text;
                    return Stmp;
                }
            }
        }

        /// <summary>
        /// Gets or sets the style.
        /// </summary>
        /// <value>
        /// The style.
        /// </value>
        public string ClientStyle
        {
            get
            {
                return this.GetOption<string>("style", String.Empty);
            }
            set
            {
                this.SetOption<string>("style", value, String.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the tab index.
        /// </summary>
        /// <value>
        /// The tab index.
        /// </value>
        public short TabIndex { get; set; }

        /// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Styles are serialized into an option first, so the client receives them as XML
            // alongside the other options.
            ClientStyle = Styles.ToXml();

            // Handle units
            string Swidth = Width.ToLower();
            // Bare numbers are treated as pixels; for example, width "300" becomes "300px". An
            // empty width also becomes "px", unlike height, which is dropped when empty.
            if (!Swidth.EndsWith("px") && !Swidth.EndsWith("%"))
                Swidth = Swidth + "px";
            string Sheight = Height.ToLower();
            if (!String.IsNullOrEmpty(Sheight) && !Sheight.EndsWith("px") && !Sheight.EndsWith("%"))
                Sheight = Sheight + "px";

            System.Text.StringBuilder SSS1 = new System.Text.StringBuilder();
            SSS1.AppendFormat("width:{0};", Swidth);
            if (!String.IsNullOrEmpty(Sheight))
            {
                SSS1.AppendFormat("height:{0}", Sheight);
            }
            this.Attributes.Add("style", SSS1.ToString());

            bool requiresIframe = false;

            // A frame is only used when there is an address and either preview is on or the form
            // is running, so the designer shows text instead of loading the page.
            if (this.ShowPreview || this.State == ControlState.Runtime)
                if (!String.IsNullOrEmpty(Text)) requiresIframe = true;


            LiteralControl interiorMarkup;

            PanelInternal PageWrapperEx = new PanelInternal();
            PageWrapperEx.CssClass = "content-control-style-wrapper";
            PanelInternal DisableOverlayEx = new PanelInternal();
            DisableOverlayEx.CssClass = "content-control-disable-overlay";

            if (requiresIframe)
            {
                PanelInternal SAddition = new PanelInternal();
                SAddition.CssClass = "content-control-frame-wrapper";
                PageWrapperEx.Controls.Add(SAddition);

                string SUrl = this.getCorrectURL();
                string sScrolling, sIScrolling, sIOverflow;
                // "auto" and "no" apply to both axes, "bottom" hides only vertical overflow,
                // "right" hides only horizontal overflow, and any other value scrolls both ways.
                // Every mode except "no" adds the "scrolling" CSS class.
                switch (this.Scrolling)
                {
                    case "auto":
                        sScrolling = "auto";
                        sIScrolling = "overflow-x:auto";
                        sIOverflow = "overflow-y:auto";
                        this.CssClass.Add("scrolling");
                        break;
                    case "no":
                        sScrolling = "no";
                        sIScrolling = "overflow-x:hidden";
                        sIOverflow = "overflow-y:hidden";
                        break;
                    case "bottom":
                        sScrolling = "yes";
                        sIScrolling = "";
                        sIOverflow = "overflow-y:hidden";
                        this.CssClass.Add("scrolling");
                        break;
                    case "right":
                        sScrolling = "yes";
                        sIScrolling = "overflow-x:hidden";
                        sIOverflow = "";
                        this.CssClass.Add("scrolling");
                        break;
                    default:
                        sScrolling = "yes";
                        sIScrolling = "";
                        sIOverflow = "";
                        this.CssClass.Add("scrolling");
                        break;
                }
                // An empty overflow part leaves a stray ';' in the style, for example
                // "style=';overflow-y:hidden'", which browsers ignore.
                string sCIframe = String.Format(" scrolling='{0}' style='{1};{2}'", sScrolling, sIScrolling, sIOverflow);

                interiorMarkup = new LiteralControl(
                    string.Format("<iframe class='content-control-iframe' src='{0}' frameborder='0' allowtransparency='true' {1} tabindex='{2}'></iframe>",
                        HttpUtility.HtmlAttributeEncode(SUrl), 
                        sCIframe,
                        TabIndex
                        )
                    );

                SAddition.Controls.Add(interiorMarkup);

                PageWrapperEx.Controls.Add(SAddition);
            }
            else if (!String.IsNullOrEmpty(Text))
            {
                // Without a frame, the outer div takes the tab index; in frame mode the iframe
                // itself carries it.
                this.Attributes.Add("tabindex", TabIndex.ToString());

                interiorMarkup = new LiteralControl(
                    String.Format(
                            "<div class='framemark-spacer'></div>" +
                            "<div class='framemark-inner'><span class='theme-entry input-control-watermark framemark-watermark' >{0}</span></div>",
                            HttpUtility.HtmlEncode(Text)
                        )
                    );

                PageWrapperEx.Controls.Add(interiorMarkup);
            }
            else
            {
                this.Attributes.Add("tabindex", TabIndex.ToString());

                interiorMarkup = new LiteralControl(
                    String.Format(
                            "<span style='padding-left:2px' class='theme-entry input-control-watermark content-control-watermark'>{0}</span>",
                            HttpUtility.HtmlEncode(Watermark)
                        )
                    );

                PageWrapperEx.Controls.Add(interiorMarkup);
            }

            // While editing, the outer styles are not applied to the wrapper, presumably left to
            // the designer; in other states they come from the shared builder.
            if (State != ControlState.Editing)
            {
                // Apply styles from control object.
                _outerStyleBuilder.SetStyles(this.Styles, PageWrapperEx);
            }

            this.Controls.Add(PageWrapperEx);
            // The overlay is added after the content, so it stacks above the frame and can block
            // interaction when the client disables the control.
            this.Controls.Add(DisableOverlayEx);

            base.CreateChildControls();
        }

        protected override void RenderAttributes(HtmlTextWriter writer)
        {
            // Hide our controls based on Visibility option rather than 
            // tampering with our Client Visible options.
            Visible = GetOption<bool>("isvisible", true);
            base.RenderAttributes(writer);
            Visible = true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Force this true we have three different 'Visible' states,
            // one server side, two client side.
            Visible = true;
            base.OnPreRender(e);
        }
    }
}
