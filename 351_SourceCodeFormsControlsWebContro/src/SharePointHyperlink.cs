/*
 * Renders a form control for one link value as an address and description input pair, a picture,
 * or a text hyperlink, depending on the displayType option. Each public property reads and writes
 * a named option through GetOption/SetOption with a fixed default. CreateChildControls runs first:
 * it tags the control with a state class, clears a URL that fails validation, and then picks one
 * of the three Render methods to fill a shared wrapper panel. The wrapper and a trailing overlay
 * panel become the control's only added children, and each renderer also sets the outer element's
 * title attribute and, for picture and hyperlink, its width.
 */
using SourceCode.Forms.Controls.Web.Shared;
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.ControlPack.Properties;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Web.Controls.Input;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    [DefaultBundleName("SourceCode.Forms.Controls.Web.ControlPack.InputControls")]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Register.xml")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Scripts.BehaviorBase.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Scripts.BehaviorHelperFactory.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Scripts.BehaviorInput.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Scripts.BehaviorHyperlink.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Scripts.BehaviorPicture.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.SharePointHyperLinkBehavior.js")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.SharePointHyperLink.ControlPack.css")]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.SFCSharePointHyperlink")]
    public class SharePointHyperLink : ControlPackBase
    {

        public override string Width
        {
            get
            {
                // The stored width is passed to UnitHelper with "auto" and a pattern whose
                // alternatives match whole numbers from 0 through 32767; the renderers then
                // compare the result with "auto" to choose between fixed and automatic sizing.
                return UnitHelper(GetOption<string>("width", string.Empty), "auto", true, "3276[0-7]|327[0-5][0-9]|32[0-6][0-9]{2}|3[0-1][0-9]{3}|[1-2][0-9]{4}|[1-9][0-9]{0,3}|[0-9]");
            }
            set
            {
                SetOption("width", value, string.Empty);
            }
        }

        public string AddressTitle
        {
            get
            {
                return GetOption<string>("addressTitle", string.Empty);
            }
            set
            {
                SetOption("addressTitle", value, string.Empty);
            }
        }

        public string AddressWatermark
        {
            get
            {
                return GetOption<string>("addressWatermark", string.Empty);
            }
            set
            {
                SetOption("addressWatermark", value, string.Empty);
            }
        }

        public string DescriptionTitle
        {
            get
            {
                return GetOption<string>("descriptionTitle", string.Empty);
            }
            set
            {
                SetOption("descriptionTitle", value, string.Empty);
            }
        }

        public string DescriptionWatermark
        {
            get
            {
                return GetOption<string>("descriptionWatermark", string.Empty);
            }
            set
            {
                SetOption("descriptionWatermark", value, string.Empty);
            }
        }

        public string TestLinkText
        {
            get
            {
                return GetOption<string>("testLinkText", string.Empty);
            }
            set
            {
                SetOption("testLinkText", value, string.Empty);
            }
        }

        public string Delimiter
        {
            get
            {
                return GetOption<string>("delimiter", string.Empty);
            }
            set
            {
                SetOption("delimiter", value, string.Empty);
            }
        }

        public string DisplayType
        {
            get
            {
                return GetOption<string>("displayType", string.Empty);
            }
            set
            {
                SetOption("displayType", value, string.Empty);
            }
        }

        public string Text
        {
            get
            {
                return GetOption<string>("text", string.Empty);
            }
            set
            {
                SetOption("text", value, string.Empty);
            }
        }

        public string URL
        {
            get
            {
                return GetOption<string>("url", string.Empty);
            }
            set
            {
                SetOption("url", value, string.Empty);
            }
        }

        public string DefaultProtocol
        {
            get
            {
                return GetOption<string>("defaultProtocol", string.Empty);
            }
            set
            {
                SetOption("defaultProtocol", value, string.Empty);
            }
        }

        public bool ShowPreview
        {
            get
            {
                // This option key is capitalised, unlike the other keys in this class, and must be
                // used exactly as written here to reach the same stored value.
                return GetOption<bool>("ShowPreview", false);
            }
            set
            {
                SetOption("ShowPreview", value, false);
            }
        }

        public string DesignerHyperlinkDefault
        {
            get
            {
                return GetOption<string>("designerHyperlinkDefault", string.Empty);
            }
            set
            {
                SetOption("designerHyperlinkDefault", value, string.Empty);
            }
        }

        public string DataType
        {
            get
            {
                // Nothing in this class reads DataType; it only stores the value, with "Hyperlink"
                // as the default.
                return GetOption<string>("dataType", "Hyperlink");
            }
            set
            {
                SetOption("dataType", value, "Hyperlink");
            }
        }

        // This constructor sets the default values of the control
        public SharePointHyperLink() : base("SFCSharePointHyperLink", false)
        {
            // CreateChildControls adds its own runtime, designtime and preview class names below.
            UseStateClasses = false;
        }

        protected override void CreateChildControls()
        {
            // Only Runtime and Designer have their own class, so any other state, Disabled
            // included, is tagged "preview". A hidden runtime control also gets "hidden".
            if (State == Shared.ControlState.Runtime)
            {
                CssClass.Add("runtime");
                if (!IsVisible)
                {
                    CssClass.Add("hidden");
                }
            } 
            else if (State == Shared.ControlState.Designer)
            {
                CssClass.Add("designtime");
            }
            else 
            {
               CssClass.Add("preview");
            }

            // The designer default text is reloaded from the resource on every build.
            // RenderHyperlink reads the same resource directly rather than this property.
            DesignerHyperlinkDefault = SFCSharePointHyperlink.designerHyperlinkDefault;
            PanelInternal stylewrapper = new PanelInternal();
            stylewrapper.CssClass = "stylewrapper";
            
            // Validation runs before any renderer, so an invalid URL is logged as a warning, with
            // its text passed through SanitizeLogOutput, and then cleared. Every renderer then
            // treats it as empty. An empty URL skips the check.
            if (!string.IsNullOrEmpty(URL) && !UrlHelper.IsValidURL(URL))
            {
                SourceCode.Forms.Utilities.Logging.Instance.WriteToLog(LoggingCategoryType.CustomLoggingCategory, string.Format("ControlID: {0}, Received url '{1}' is either not well formed or the provided scheme is not allowed",
                   this.ID, UrlHelper.SanitizeLogOutput(URL)), LogType.Warning);
                URL = string.Empty;
            } 

            // The match ignores case, so "Picture" and "HYPERLINK" also work. Any other value,
            // including an empty one, falls through to the input layout.
            if (string.Equals(DisplayType, "picture", StringComparison.InvariantCultureIgnoreCase))
            {
                RenderPicture(ref stylewrapper);
            }
            else if (string.Equals(DisplayType, "hyperlink", StringComparison.InvariantCultureIgnoreCase))
            {
                RenderHyperlink(ref stylewrapper);
            }
            else
            {
                RenderInput(ref stylewrapper);
            }
            // The wrapper is added only after the chosen renderer has filled it, and the overlay
            // is added after it, so the overlay is the last child.
            Controls.Add(stylewrapper);

            PanelInternal overlay = new PanelInternal();
            overlay.CssClass = "disable-overlay";
            Controls.Add(overlay);
        }

        /// <summary>
        /// Builds the editable layout: an address title, an address textbox, a description title, a
        /// description textbox and a test link, in that order.
        /// </summary>
        internal void RenderInput(ref PanelInternal stylewrapper)
        {
            var enabled = Enabled && IsParentEnabled;
            var readOnly = ReadOnly || IsParentReadOnly;

            // The class suffix starts empty, so each flag adds a leading space. A disabled,
            // read-only control gives " disabled readonly", which makes the title class
            // 'addresstitle disabled readonly'.
            var tmpclass = new StringBuilder();
            if (State == Shared.ControlState.Disabled || !enabled)
                tmpclass.Append(" disabled");
            if (readOnly)
                tmpclass.Append(" readonly");

            // In the designer no inline width is written. Elsewhere, a numeric width is normalised
            // through Unit; for example "200" becomes "width:200px". An empty or "auto" width
            // stretches to 100%.
            if (State != Shared.ControlState.Designer)
            {
                if (Width.Length > 0 && !Width.Equals("auto", StringComparison.InvariantCultureIgnoreCase))
                {
                    Attributes.Add("style", string.Format("width:{0}", new Unit(Width)));                    
                } else
                {
                    Attributes.Add("style", "width:100%");
                }
            }
            LiteralControl LiteralControlAddressTitleLabel = new LiteralControl();
            // Both names refer to the same object, so setting the text through the alias changes
            // the control that is added to the wrapper later.
            LiteralControl AddressTitleLabel = LiteralControlAddressTitleLabel;
            AddressTitleLabel.Text = string.Format("<div class='addresstitle{0}'>{1}</div>", tmpclass, HttpUtility.HtmlEncode(AddressTitle));

            Textbox Address = new Textbox();
            Address.Value = URL;
            Address.CssClass += " textboxurl";
            if (AddressWatermark.Length > 0)
            {
                Address.Watermark = AddressWatermark;
            } 
            else
            {
                // When no watermark is configured, a single space is used, so the textbox never
                // gets an empty watermark.
                Address.Watermark = " ";
            }
            
            LiteralControl LiteralControlDescriptionTitleLabel = new LiteralControl();
            LiteralControl DescriptionTitleLabel = LiteralControlDescriptionTitleLabel;
            DescriptionTitleLabel.Text = string.Format("<div class='descriptiontitle{0}'>{1}</div>", tmpclass, HttpUtility.HtmlEncode(DescriptionTitle));

            Textbox Description = new Textbox();
            if (URL.Length > 0 && Text.Length < 1)
            {
                Description.Value = URL;
            } 
            else
            {
                Description.Value = Text;
            }
            Description.CssClass += " textboxdesc";
            if (DescriptionWatermark.Length > 0)
            {
                Description.Watermark = DescriptionWatermark;
            }
            else
            {
                Description.Watermark = " ";
            }

            LiteralControl LinkTestingLink = new LiteralControl();
            // The test link has no href. Its text is HTML-encoded, and the class flags follow the
            // fixed "Hyperlink read-only" classes.
            LinkTestingLink.Text = string.Format("<a class='Hyperlink read-only {0}' target='#'>{1}</a>", tmpclass, HttpUtility.HtmlEncode(TestLinkText));

            // The three flags are applied independently and can combine. Not being enabled sets
            // Disabled, the Disabled state also clears Enabled, and read-only sets ReadOnly on
            // both boxes.
            if (!enabled)
            {
                Address.Disabled = true;
                Description.Disabled = true;
            }

            if (State == Shared.ControlState.Disabled)
            {
                Address.Enabled = false;
                Description.Enabled = false;
                // Only when the control is both in the Disabled state and read-only are the
                // watermarks blanked, even if custom ones were set above.
                if (readOnly)
                {
                    Address.Watermark = " ";
                    Description.Watermark = " ";
                }
            }

            if (readOnly)
            {
                Address.ReadOnly = true;
                Description.ReadOnly = true;
            }

            stylewrapper.Controls.Add(LiteralControlAddressTitleLabel);

            stylewrapper.Controls.Add(Address);

            stylewrapper.Controls.Add(LiteralControlDescriptionTitleLabel);

            stylewrapper.Controls.Add(Description);

            stylewrapper.Controls.Add(LinkTestingLink);

            // The outer title is always empty in input mode.
            Attributes.Add("title", "");

        }

        /// <summary>
        /// Writes a single img tag. The container and the image split the width depending on
        /// whether a fixed width applies and whether the control is disabled.
        /// </summary>
        internal void RenderPicture(ref PanelInternal stylewrapper)
        {

            var enabled = Enabled && IsParentEnabled;
            var readOnly = ReadOnly || IsParentReadOnly;

            // Unlike RenderInput, this builds the whole attribute, so an enabled, editable control
            // yields "class=''" and a read-only one yields "class=' readonly'".
            var tmpclass = new StringBuilder("class='");
            if (State == Shared.ControlState.Disabled || !enabled)
                tmpclass.Append(" disabled");
            if (readOnly)
                tmpclass.Append(" readonly");
            tmpclass.Append("'");

            string url = URL;
            // A blank URL always gets the placeholder. Outside runtime, the placeholder is also
            // used unless ShowPreview is on, and the no-image class is added to the outer element.
            if (string.IsNullOrWhiteSpace(URL) 
                || (State != Shared.ControlState.Runtime && !ShowPreview))
            {
                CssClass.Add("sfc-sharepoint-hyperlink-no-image");
                //dummy image represented as base64
                url = "data:image/gif;base64,R0lGODlhAQABAIAAAP///wAAACH5BAEAAAAALAAAAAABAAEAAAICRAEAOw=="; 
            }

            LiteralControl ImageControl = new LiteralControl();
            // With automatic width, the container is auto-sized and the image is given a height
            // only when Height is not "auto".
            if (Width.Equals("auto", StringComparison.InvariantCultureIgnoreCase))
            {
                Attributes.CssStyle.Add("width", "auto");
                if (Height.Equals("auto", StringComparison.InvariantCultureIgnoreCase))
                {
                    ImageControl.Text = string.Format("<img {0} src='{1}'>",
                        tmpclass,
                        HttpUtility.HtmlEncode(url)
                        );
                }
                else
                {
                    ImageControl.Text = string.Format("<img {0} src='{1}' style='height:{2}'>",
                        tmpclass,
                        HttpUtility.HtmlEncode(url),
                        Height);
                }
            }
            else
            {
                var width = Width;
                // With a fixed width and the Disabled state, the container takes the width and the
                // image fills it at 100%. Otherwise the container is auto-sized and the image
                // carries the width. For example, Width "200px" at runtime gives an auto container
                // and style='width:200px' on the image.
                if (State == Shared.ControlState.Disabled)
                {
                    width = "100%";
                    Attributes.CssStyle.Add("width", Width);
                }
                else
                {
                    Attributes.CssStyle.Add("width", "auto");
                }

                if (Height.Equals("auto", StringComparison.InvariantCultureIgnoreCase))
                {
                    ImageControl.Text = string.Format("<img {0} src='{1}' style='width:{2}'>",
                           tmpclass,
                           HttpUtility.HtmlEncode(url),
                           width);
                }
                else
                {
                    // When both sizes are fixed, they are written as width and height attributes
                    // instead of inline style.
                    ImageControl.Text = string.Format("<img {0} src='{1}' width='{2}' height='{3}'>",
                           tmpclass,
                           HttpUtility.HtmlEncode(url),
                           width,
                           Height);
                }
            }
            stylewrapper.Controls.Add(ImageControl);

            // The title uses URL rather than the local url, so the placeholder data URI never
            // appears as a tooltip. At runtime the title may still be empty if the URL was
            // cleared.
            if (State == Shared.ControlState.Runtime)
            {
                Attributes.Add("title", URL);
            }
            else
            {
                Attributes.Add("title", "");
            }
        }

        /// <summary>
        /// Writes one anchor whose href does nothing. The real URL reaches the markup only through
        /// the runtime title attribute.
        /// </summary>
        internal void RenderHyperlink(ref PanelInternal stylewrapper)
        {
            var enabled = Enabled && IsParentEnabled;
            var readOnly = ReadOnly || IsParentReadOnly;

            var tmpclass = new StringBuilder("class='Hyperlink");
            if (State == Shared.ControlState.Disabled || !enabled)
                tmpclass.Append(" disabled");
            if (readOnly)
                tmpclass.Append(" readonly");
            tmpclass.Append("'");

            // Hyperlink mode always sizes the container automatically and ignores the Width
            // option.
            Attributes.CssStyle.Add("width", "auto");

            LiteralControl HyperlinkControl = new LiteralControl();
            var tmptext = Text;
            // The link text falls back in order: Text, then URL, then, outside runtime only, the
            // designer default resource. At runtime with neither Text nor URL, the anchor is
            // empty.
            if (string.IsNullOrWhiteSpace(tmptext)) {
                if (!string.IsNullOrWhiteSpace(URL))
                {
                    tmptext = URL;
                }
                else if (State != Shared.ControlState.Runtime)
                {
                    tmptext = SFCSharePointHyperlink.designerHyperlinkDefault;
                } 
                else 
                {
                    tmptext = "";
                }
            }

            // The chosen text is HTML-encoded, while the class attribute built above is inserted
            // as it stands.
            HyperlinkControl.Text = string.Format("<a {0} href='javascript:void(0);'>{1}</a>",
            tmpclass,
            System.Web.HttpUtility.HtmlEncode(tmptext)
            );
            stylewrapper.Controls.Add(HyperlinkControl);

            // As in picture mode, only runtime exposes the validated URL as the tooltip; other
            // states set an empty title.
            if (State == Shared.ControlState.Runtime)
            {
                Attributes.Add("title", URL);
            }
            else
            {
                Attributes.Add("title", "");
            }
        }
    }
}
