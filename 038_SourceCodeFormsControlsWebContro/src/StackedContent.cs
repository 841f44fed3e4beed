/*
 * Renders a content frame control whose body is one of three things: an iframe showing the URL in
 * Text, the Text itself as a preview string, or the Watermark as a placeholder. Every setting is
 * stored through GetOption/SetOption under a key with a default, so an unset option reads back as
 * the value written beside its key. CreateChildControls builds the outer style, chooses the body
 * from the preview state and Text, and then adds a wrapper panel followed by a disable overlay.
 * The isvisible option is applied only while the outer attributes are written, and Visible is
 * reset to true before pre-render and after attribute rendering.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// The Order values put the frame script ahead of the behaviour script.
    /// </summary>
    [DefaultBundleName("SourceCode.Forms.Controls.Web.ControlPack.ListControls")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Script.StackedContentFrame.js", Order = 1)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.StackedContentBehavior.js", Order = 2)]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Styles.StackedContent.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Styles.ControlPack.StackedContent.css")]
    [ClientTemplate("MessagePanel", TemplateBehaviour.Default)]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.StackedContent")]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Resources.StackedContentDefinition.xml")]
    public class StackedContent: ControlPackBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StackedContent" /> class.
        /// </summary>
        public StackedContent() :
            base("SFCStackedContentControl", false)
        {

        }

        /// <summary>
        /// Gets or sets the DataType property.
        /// </summary>
        /// <value>
        /// Gets or sets the data type.
        /// </value>
        public string DataType
        {
            // Defaults to Iframe. The getter and setter pass the same key and default, so a change
            // to one must be made to the other.
            get { return GetOption<string>("dataType", "Iframe"); }
            set { SetOption("dataType", value, "Iframe"); }
        }

        /// <summary>
        /// Gets or sets the Text property.
        /// </summary>
        /// <value>
        /// Gets or sets the URL/Link.
        /// </value>
        public string Text
        {
            // Holds the URL when an iframe is rendered and the shown text when markup is rendered.
            // Empty selects the watermark placeholder.
            get { return GetOption<string>("text", ""); }
            set { SetOption("text", value, ""); }
        }

        /// <summary>
        /// Gets or sets the MaxFrames property.
        /// </summary>
        /// <value>
        /// Gets or sets the maxFrames.
        /// </value>
        public int MaxFrames
        {
            get { return GetOption<int>("maxFrames", 10); }
            set { SetOption("maxFrames", value, 10); }
        }

        /// <summary>
        /// Gets or sets the Scrolling property.
        /// </summary>
        /// <value>
        /// Gets or sets the scrolling mode.
        /// </value>
        public string Scrolling
        {
            // CreateChildControls recognises auto, no, bottom and right. Any other value,
            // including the empty default, scrolls on both axes.
            get { return GetOption<string>("scrolling", ""); }
            set { SetOption("scrolling", value, ""); }
        }

        /// <summary>
        /// Gets or sets the InitialPanelID property.
        /// </summary>
        /// <value>
        /// Gets or sets the DOM id of the initial panel.
        /// </value>
        public string InitialPanelID
        {
            // The default matches the mainiframe class given to the rendered iframe element.
            get { return GetOption<string>("initialPanelID", "mainiframe"); }
            set { SetOption("initialPanelID", value, "mainiframe"); }
        }

        /// <summary>
        /// Gets or sets the LoadingMessage property.
        /// </summary>
        /// <value>
        /// Gets or sets the loading message.
        /// </value>
        public string LoadingMessage
        {
            get { return GetOption<string>("loadingMessage", "Loading"); }
            set { SetOption("loadingMessage", value, "Loading"); }
        }

        /// <summary>
        /// Gets or sets the Watermark property.
        /// </summary>
        /// <value>
        /// Gets or sets the watermark.
        /// </value>
        public string Watermark
        {
            get { return GetOption<string>("watermark", ""); }
            set { SetOption("watermark", value, ""); }
        }

        /// <summary>
        /// Gets or sets the ShowPreview property.
        /// </summary>
        /// <value>
        /// Gets or sets ShowPreview indicator.
        /// </value>
        public bool ShowPreview
        {
            // Either this flag or the Preview control state, together with a non-empty Text, makes
            // CreateChildControls render an iframe.
            get { return GetOption<bool>("showPreview", false); }
            set { SetOption("showPreview", value, false); }
        }

        /// <summary>
        /// Gets or sets the ShowLoadingScreen property.
        /// </summary>
        /// <value>
        /// Gets or sets ShowLoadingScreen indicator.
        /// </value>
        public bool ShowLoadingScreen
        {
            get { return GetOption<bool>("showLoadingScreen", false); }
            set { SetOption("showLoadingScreen", value, false); }
        }

        /// <summary>
        /// Gets or sets the ShowCancelButton property.
        /// </summary>
        /// <value>
        /// Gets or sets ShowCancelButton indicator.
        /// </value>
        public bool ShowCancelButton
        {
            get { return GetOption<bool>("showCancelButton", false); }
            set { SetOption("showCancelButton", value, false); }
        }

        /// <summary>
        /// Gets or sets the ShowLoadingGraphic property.
        /// </summary>
        /// <value>
        /// Gets or sets ShowLoadingGraphic indicator.
        /// </value>
        public bool ShowLoadingGraphic
        {
            get { return GetOption<bool>("showLoadingGraphic", false); }
            set { SetOption("showLoadingGraphic", value, false); }
        }

        /// <summary>
        /// Gets or sets the InitialPanelDestroyable property.
        /// </summary>
        /// <value>
        /// Gets or sets InitialPanelDestroyable indicator.
        /// </value>
        public bool InitialPanelDestroyable
        {
            // Defaults to true, unlike the other flags, which default to false.
            get { return GetOption<bool>("initialPanelDestroyable", true); }
            set { SetOption("initialPanelDestroyable", value, true); }
        }

        /// <summary>
        /// Gets or sets the CrossSiteMessage property.
        /// </summary>
        /// <value>
        /// Gets or sets crossSiteMessage.
        /// </value>
        public string CrossSiteMessage
        {
            get { return GetOption<string>("crossSiteMessage", ""); }
            set { SetOption("crossSiteMessage", value, ""); }
        }

        /// <summary>
        /// Gets or sets the CrossSiteLearnUrl property.
        /// </summary>
        /// <value>
        /// Gets or sets crossSiteLearnUrl.
        /// </value>
        public string CrossSiteLearnUrl
        {
            get { return GetOption<string>("crossSiteLearnUrl", ""); }
            set { SetOption("crossSiteLearnUrl", value, ""); }
        }


        /// <summary>
        /// prepends http:// to the URL when no scheme is given
        /// </summary>
        public string getCorrectURL()
        {
            // An empty or null Text gives about:blank, so the iframe src is never empty.
            if (string.IsNullOrEmpty(Text))
                return "about:blank";

            // The lower-cased copy is used only for the scheme test. The original Text is what
            // gets returned, so its casing is kept.
            string url = Text.ToLower().ToString();

            if (url.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) || url.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
            {
                return this.Text;
            }
            else
            {
                return "http://" + Text;
            }
        }

        /// <summary>
        /// Creates all child controls. To be used by derived controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // A bare number gets px appended, so 300 becomes 300px. Values ending in px or % are
            // kept, lower-cased.
            var strWidth = Width.ToLower();
            if (!(strWidth.EndsWith("px") || strWidth.EndsWith("%")))
                strWidth += "px";
            var strHeight = Height.ToLower();
            // Unlike width, an empty height stays empty, and no height declaration is then
            // written.
            if (!(string.IsNullOrEmpty(strHeight) || strHeight.EndsWith("px") || strHeight.EndsWith("%")))
                strHeight += "px";

            var styleBuilder = new StringBuilder();
            styleBuilder.AppendFormat("width:{0};", strWidth);
            if (!string.IsNullOrEmpty(strHeight))
            {
                // Height is the last declaration, so it carries no trailing semicolon.
                styleBuilder.AppendFormat("height:{0}", strHeight);
            }

            Attributes.Add("style", styleBuilder.ToString());
            // Set on every branch, whether the body is an iframe, markup or a placeholder.
            Attributes.Add("propertytype", "iframe");

            bool bIframe = false;
            // An iframe needs both a preview request (the flag or the Preview state) and a
            // non-empty Text. Otherwise the markup or placeholder branch runs.
            if (ShowPreview || State == ControlState.Preview)
            {
                if (!string.IsNullOrEmpty(Text))
                {
                    bIframe = true;
                }
            }

            LiteralControl lc;
            PanelInternal wrapperPanel = new PanelInternal();
            wrapperPanel.CssClass = "content-control-style-wrapper";

            PanelInternal disableOverlay = new PanelInternal();
            // This panel is added after the wrapper as its sibling, not inside it.
            disableOverlay.CssClass = "content-control-disable-overlay ";

            if (bIframe)
            {
                //iframe
                PanelInternal framePanel = new PanelInternal();
                framePanel.CssClass = "content-control-frame-wrapper";
                wrapperPanel.Controls.Add(framePanel);

                string correctURL = getCorrectURL();

                string scrolling;
                string scrollStyle1;
                string scrollStyle2;

                // Maps Scrolling to the iframe scrolling attribute and to the
                // overflow-x/overflow-y styles. Every case except no also adds the scrolling CSS
                // class to the control.
                switch (Scrolling)
                {
                    case ("auto"):
                        scrolling = "auto";
                        scrollStyle1 = "overflow-x:auto";
                        scrollStyle2 = "overflow-y:auto";
                        CssClass.Add("scrolling");
                        break;

                    case ("no"):
                        scrolling = "no";
                        scrollStyle1 = "overflow-x:hidden";
                        scrollStyle2 = "overflow-y:hidden";
                        break;

                    case ("bottom"):
                        scrolling = "yes";
                        scrollStyle1 = "";
                        scrollStyle2 = "overflow-y:hidden";
                        CssClass.Add("scrolling");
                        break;

                    case ("right"):
                        scrolling = "yes";
                        scrollStyle1 = "overflow-x:hidden";
                        scrollStyle2 = "";
                        CssClass.Add("scrolling");
                        break;

                    default:
                        scrolling = "yes";
                        scrollStyle1 = "";
                        scrollStyle2 = "";
                        CssClass.Add("scrolling");
                        break;

                }



                // With auto this yields scrolling='auto' style='overflow-x:auto;overflow-y:auto'.
                // With bottom it yields scrolling='yes' style=';overflow-y:hidden'.
                string scrollStyle = string.Format(" scrolling='{0}' style='{1};{2}'",scrolling, scrollStyle1, scrollStyle2);

                // The URL is attribute-encoded before it goes into src. In this branch tabindex
                // sits on the iframe, whereas the other branches put it on the outer element.
                lc = new LiteralControl(string.Format("<iframe class='content-control-iframe mainiframe' src='{0}' frameborder='0' allowtransparency='true' {1} tabindex='{2}'></iframe>", HttpUtility.HtmlAttributeEncode(correctURL), scrollStyle, TabIndex));

                PanelInternal overlayPanel = new PanelInternal();
                // The loader panel is placed after the iframe inside the same frame wrapper.
                overlayPanel.CssClass = "overlayLoader";

                framePanel.Controls.Add(lc);
                framePanel.Controls.Add(overlayPanel);

                wrapperPanel.Controls.Add(framePanel);
            }
            else if (!string.IsNullOrEmpty(Text))
            {//markup
                // With no iframe to take focus, the outer element receives the tab index.
                Attributes.Add("tabindex", TabIndex.ToString());

                // Text is HTML-encoded and shown in a watermark-styled span between a spacer and
                // an inner div.
                lc = new LiteralControl(string.Format("<div class='framemark-spacer'></div><div class='framemark-inner'><span class='theme-entry input-control-watermark framemark-watermark' >{0}</span></div>", HttpUtility.HtmlEncode(Text)));
                wrapperPanel.Controls.Add(lc);
            }
            else
            {//placeholder
                Attributes.Add("tabindex", TabIndex.ToString());
                // The placeholder shows the Watermark option with a small left padding.
                lc = new LiteralControl(String.Format("<span style='padding-left:2px' class='theme-entry input-control-watermark content-control-watermark'>{0}</span>", Watermark));
                wrapperPanel.Controls.Add(lc);
            }

            // add frame
            if (State != ControlState.Empty)
                _outerStyleBuilder.SetStyles(Styles, wrapperPanel);

            // The wrapper is added before the disable overlay, and both are added before the base
            // class creates its own children.
            Controls.Add(wrapperPanel);
            Controls.Add(disableOverlay);

            base.CreateChildControls();
        }

        protected override void RenderAttributes(HtmlTextWriter writer)
        {
            // The configured visibility is in effect only while the base class writes attributes.
            // Visible is then restored to true for the rest of rendering.
            this.Visible = GetOption<bool>("isvisible", true);
            base.RenderAttributes(writer);
            this.Visible = true;
        }

        /// <inheritdoc />
        protected override void OnPreRender(EventArgs e)
        {
            // Forced to true before the base pre-render, so the isvisible option takes effect only
            // in RenderAttributes.
            this.Visible = true;
            base.OnPreRender(e);
        }
    }
}
