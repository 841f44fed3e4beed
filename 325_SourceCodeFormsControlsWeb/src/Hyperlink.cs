 /*
  * Renders a hyperlink control with an inline editor and passes its settings to a client-side
  * extender. The property setters fill private fields that CreateChildControls reads, so values
  * must be set before child controls are created. CreateChildControls builds a top panel holding
  * the anchor, edit and delete panels and a popup with URL and display-text boxes. It then adds a
  * HyperlinkExtender whose TargetControlID must match the anchor's ID. RenderControl renders those
  * children and, in PreviewSave or Popup state, writes an extra static preview anchor after them.
  */
 #region Using Directives

using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;

#endregion Using Directives

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Hyperlink Control which will render Hyperlink on SmartForm
    /// </summary>
    public class Hyperlink : BaseControl
    {
        #region Data Members

        /// <summary>
        /// Set up in the constructor to copy borders, fonts, padding, text alignment and background
        /// from Styles onto an anchor, but not margins, column spacing or vertical alignment. Both
        /// the live anchor and the preview anchor use it, except in Popup state.
        /// </summary>
        private WebStyleBuilder _webStyleBuilder;
        private Unit _width;
        private bool _isVisible = true;
        private string _text = string.Empty;
        /// <summary>
        /// When this and _text are both empty, CreateChildControls treats the link as not set.
        /// </summary>
        private string _url = string.Empty;
        private string _toolTip = string.Empty;
        /// <summary>
        /// Shown as placeholder text only while the link is not set and neither the control nor its
        /// parent is read-only.
        /// </summary>
        private string _waterMarkText = string.Empty;
        /// <summary>
        /// Defaults to "_blank". The not-set case clears the anchor's target, but this value still
        /// reaches the data-target attribute and the extender.
        /// </summary>
        private string _target = "_blank";
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public Hyperlink()
            : base()
        {
            // Registers the embedded HyperlinkBehavior.js script under the key
            // "HyperlinkBehaviour" as an extra path for this control.
            ControlHelper.HandleExtraPaths(this, null, new List<string> { "HyperlinkBehaviour:SourceCode.Forms.Controls.Web.Hyperlink.JS.HyperlinkBehavior.js" }, null, null);

            Name = "Hyperlink";
            FriendlyName = "Hyperlink";
            StyleSheetName = "Hyperlink";

            _webStyleBuilder = new WebStyleBuilder();

            _webStyleBuilder.DoBorders = true;
            _webStyleBuilder.DoColumnSpacing = false;
            _webStyleBuilder.DoFonts = true;
            _webStyleBuilder.DoMargins = false;
            _webStyleBuilder.DoPadding = true;
            _webStyleBuilder.DoTextAlign = true;
            _webStyleBuilder.DoVerticalAlign = false; 
            _webStyleBuilder.DoBackground = true;
            // The control starts read-only, so its panels get the " read-only" class unless
            // IsReadOnly is changed before child controls are built.
            IsReadOnly = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Text of Hyperlink control
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        /// <summary>
        /// URL of Hyperlink control
        /// </summary>
        public string URL
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        /// <summary>
        /// Determine control is visible or not (relative to parent control)
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
            }
        }

        /// <summary>
        /// Width of Hyperlink control
        /// </summary>
        public Unit Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        /// <summary>
        /// Tooltip of Hyperlink control
        /// </summary>
        public string Tooltip
        {
            get
            {
                return _toolTip;
            }
            set
            {
                _toolTip = value;
            }
        }

        /// <summary>
        /// WaterMark Text
        /// </summary>
        public string WaterMarkText
        {
            get
            {
                return _waterMarkText;
            }
            set
            {
                _waterMarkText = value;
            }
        }

        /// <summary>
        /// Target of Hyperlink control
        /// </summary>
        public string Target
        {
            get
            {
                return _target;
            }
            set
            {
                _target = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the tab index of web control.
        /// </summary>
        /// <value>The tab index.</value>
        public short TabIndex  { get; set; }
        #endregion

        #region Override Methods

        /// <summary>
        /// Create Child Controls which will be used to render on Runtime Formes
        /// </summary>
        protected override void CreateChildControls()
        {
            PanelInternal topPanel = new PanelInternal();

            topPanel.ControlID = this.ControlID + "_TopPanel";

            // The top panel is marked read-only if either this control or its parent is read-only.
            topPanel.CssClass = "hyperlinkTopPanel" + ((IsReadOnly || IsParentReadOnly) ? " read-only" : string.Empty);

            Controls.Add(topPanel);

            HyperLinkInternal hyperlink = new HyperLinkInternal();

            hyperlink.ControlID = this.ControlID + "_Hyperlink";

            hyperlink.Attributes.Add("name", HttpUtility.HtmlAttributeEncode(ControlName));

            hyperlink.ToolTip = _toolTip;

            // Not-set case: the anchor points to "javascript:void(0);", so clicking it does not
            // navigate, and the top panel gets an extra " NotSet" class.
            if (string.IsNullOrEmpty(_url) && string.IsNullOrEmpty(_text))
            {
                hyperlink.NavigateUrl = "javascript:void(0);";

                // Example: watermark "Enter link" with neither the control nor its parent
                // read-only gives the text "Enter link". If either is read-only, or the watermark
                // is empty, the text is empty.
                hyperlink.Text = string.IsNullOrEmpty(_waterMarkText) ? string.Empty : ((IsReadOnly || IsParentReadOnly) ? string.Empty : _waterMarkText);

                hyperlink.CssClass = IsEnabled ? "Hyperlink-NotSet" : "Hyperlink-NotSet disabled";

                topPanel.CssClass += " NotSet";

                hyperlink.Target = string.Empty;
            }
            else
            {
                // Only a URL accepted by UrlHelper.IsValidURL becomes NavigateUrl. Otherwise
                // NavigateUrl is not assigned and a warning logs the ControlID and the sanitized
                // URL, while text and target are still applied.
                if (UrlHelper.IsValidURL(_url))
                {
                    hyperlink.NavigateUrl = _url;
                }
                else
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.UserInterface, string.Format("ControlID: {0}, Received url '{1}' is either not well formed or the provided scheme is not allowed", ControlID, UrlHelper.SanitizeLogOutput(_url)), LogType.Warning);
                }

                hyperlink.Text = string.IsNullOrEmpty(_text) ? _url : _text;

                hyperlink.Target = _target;
            }

            hyperlink.TabIndex = TabIndex;

            // Encoding happens once here, after every branch above has set the raw text. The
            // encoded text is then reused inside data-defaultValue.
            hyperlink.Text = HttpUtility.HtmlEncode(hyperlink.Text);

            // Stores the starting anchor markup as a string. The href is attribute-encoded, and
            // the inner text is already HTML-encoded from the line above.
            hyperlink.Attributes.Add("data-defaultValue", "<a href='" + HttpUtility.HtmlAttributeEncode(hyperlink.NavigateUrl) + "'>" + hyperlink.Text + "</a>");

            // Example classes: enabled with a URL gives "Hyperlink"; enabled with text but no URL
            // gives "Hyperlink-NotSet"; disabled gives "Hyperlink-NotSet disabled".
            if (IsEnabled)
            {
                if (string.IsNullOrEmpty(_url))
                {
                    hyperlink.CssClass = "Hyperlink-NotSet";
                }
                else
                {
                    hyperlink.CssClass = "Hyperlink";
                }
            }
            else
            {
                hyperlink.CssClass = "Hyperlink-NotSet disabled";
            }

            // Only this control's own IsReadOnly adds the class here, while the top panel also
            // checks the parent.
            if (IsReadOnly)
            {
                hyperlink.CssClass += " read-only";
            }

            // In Popup state the configured styles are not applied to the anchor.
            if (State != ControlState.Popup)
            {
                _webStyleBuilder.SetStyles(Styles, hyperlink);
            }

            // The left panel wraps the anchor and exposes the stored watermark, target and URL as
            // data attributes. These are the values as set, not the validated NavigateUrl.
            PanelInternal topLeftPanel = new PanelInternal();

            topLeftPanel.ControlID = this.ControlID + "_HyperlinkTopLeftPanel";

            topLeftPanel.CssClass = "hyperlinkTopLeftPanel hide-browser-highlight";

            topLeftPanel.Attributes.Add("data-watermark", _waterMarkText);

            topLeftPanel.Attributes.Add("data-target", _target);

            topLeftPanel.Attributes.Add("data-href", _url);

            topLeftPanel.Controls.Add(hyperlink);

            topPanel.Controls.Add(topLeftPanel);

            // The edit and delete panels contain no child controls, only localized tooltips. Their
            // IDs end in "_HyperlinkEdit" and "_HyperlinkDelete".
            PanelInternal topCenterPanel = new PanelInternal();

            topCenterPanel.ControlID = this.ControlID + "_HyperlinkEdit";

            topCenterPanel.CssClass = "hyperlinkTopCenterPanel hide-browser-highlight";

            topCenterPanel.ToolTip = Properties.HyperlinkResources.EditTooltip;

            topPanel.Controls.Add(topCenterPanel);

            PanelInternal topRightPanel = new PanelInternal();

            topRightPanel.ControlID = this.ControlID + "_HyperlinkDelete";

            topRightPanel.CssClass = "hyperlinkTopRightPanel hide-browser-highlight";

            topRightPanel.ToolTip = Properties.HyperlinkResources.DeleteTooltip;

            topPanel.Controls.Add(topRightPanel);

            PanelInternal popupContainer = new PanelInternal();

            popupContainer.ControlID = this.ControlID + "_HyperlinkPopupOuterWrapper";

            popupContainer.CssClass = "HyperlinkPopupOuterWrapper";

            // Localized validation and header strings are attached to the popup wrapper as data
            // attributes rather than rendered as text.
            popupContainer.Attributes.Add("data-locValidationMessageEmptyUrl", Properties.HyperlinkResources.ValidationMessageEmptyUrl);

            popupContainer.Attributes.Add("data-locValidationMessageInvalidUrl", Properties.HyperlinkResources.ValidationMessageInvalidUrl);

            popupContainer.Attributes.Add("data-locConfigureHyperlinkHeader", Properties.HyperlinkResources.ConfigureHyperlinkHeader);

            topPanel.Controls.Add(popupContainer);

            //Creating Popup Invocation Panel

            SourceCode.Forms.Web.Controls.Panel popup = new SourceCode.Forms.Web.Controls.Panel();

            popup.Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.AUTO;

            popupContainer.Controls.Add(popup);

            //Populating Popup Content

            PanelInternal mainPanel = new PanelInternal();

            mainPanel.ControlID = this.ControlID + "_HyperLinkPanel";

            mainPanel.CssClass = "wrapper";

            mainPanel.ToolTip = _toolTip;

            // mainPanel reaches the popup through GenericTemplateImplementation's
            // InstantiateControls list, which is assigned as the popup's ITemplate content.
            GenericTemplateImplementation implementation = new GenericTemplateImplementation();

            implementation.InstantiateControls.Add(mainPanel);

            popup.Content = implementation as System.Web.UI.ITemplate;

            FormField url = new FormField();

            url.Text = Properties.HyperlinkResources.UrlLabel;

            url.ID = this.ControlID + "_linkText";

            // The URL field is marked required. Its textbox is prefilled with _url as stored, so
            // editing starts from the current value.
            url.Required = true;

            mainPanel.Controls.Add(url);

            Textbox urlTextBox = new Textbox();

            urlTextBox.ID = this.ControlID + "_HyperlinkUrl";

            urlTextBox.Value = _url;

            urlTextBox.Watermark = Properties.HyperlinkResources.SpecifyHyperlinkUrl;

            // A tab index of -1 keeps the popup's textboxes out of the keyboard tab order.
            urlTextBox.TabIndex =(short) -1;

            url.Controls.Add(urlTextBox);

            // The same local variable is reused for the second field, which holds the display text
            // rather than a URL.
            url = new FormField();

            url.Text = Properties.HyperlinkResources.DisplayLabel;

            url.ID = this.ControlID + "_displayText";

            mainPanel.Controls.Add(url);

            Textbox displayTextBox = new Textbox();

            displayTextBox.ID = this.ControlID + "_HyperlinkText";

            displayTextBox.Value = _text;

            displayTextBox.Watermark = Properties.HyperlinkResources.SpecifyHyperlinkText;

            displayTextBox.TabIndex = (short) -1;

            url.Controls.Add(displayTextBox);

            //Javascript to add popup invocation to various controls
            HyperlinkExtender ratingExtender = new HyperlinkExtender();

            ratingExtender.ControlID = this.ControlID;

            // This ID must equal the anchor ID built from ControlID + "_Hyperlink". Changing
            // either suffix alone would point the extender at no element.
            ratingExtender.TargetControlID = this.ControlID + "_Hyperlink";

            ratingExtender.IsVisible = this.IsVisible;

            ratingExtender.IsParentVisible = this.IsParentVisible;

            ratingExtender.IsParentReadOnly = this.IsParentReadOnly;

            ratingExtender.IsReadOnly = this.IsReadOnly;

            ratingExtender.IsEnabled = this.IsEnabled;

            ratingExtender.IsParentEnabled = this.IsParentEnabled;

            // The extender receives the raw Text, not the encoded anchor text or the URL fallback.
            ratingExtender.Display = Text;

            ratingExtender.Target = this.Target;

            ratingExtender.URL = this.URL;

            ratingExtender.TabIndex = this.TabIndex;

            this.Controls.Add(ratingExtender);

            //Style to hide control
            if (!IsVisible)
            {
                // A hidden control still renders all its markup and the extender; only the top
                // panel is hidden with display:none.
                topPanel.Style.Add("display", "none");
            }
            base.CreateChildControls();
        }

        /// <summary>
        /// Render Hyperlink control
        /// </summary>
        /// <param name="writer">HtmlTextWriter object</param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // Renders the live child controls first. In PreviewSave and Popup states a plain
            // static anchor is then written after them as the preview. Its ID ends in
            // "_HyperlinkPreview", so it does not clash with the live anchor.
            base.RenderControl(writer);

            if (State == ControlState.PreviewSave || State == ControlState.Popup)
            {
                HyperLinkInternal hyperlink = new HyperLinkInternal();

                hyperlink.NavigateUrl = "javascript:void(0)";

                hyperlink.ControlID = this.ControlID + "_HyperlinkPreview";

                hyperlink.Attributes.Add("name", HttpUtility.HtmlAttributeEncode(ControlName));

                string message;
                // Preview text priority is text, then URL, then the watermark if neither the
                // control nor its parent is read-only, then the bracketed control name. Example:
                // all empty with ControlName "Link1" gives "[Link1]".
                if (!string.IsNullOrEmpty(_text))
                {
                    message = _text;
                }
                else
                    if (!string.IsNullOrEmpty(_url))
                {
                    message = _url;
                }
                else
                        if (!string.IsNullOrEmpty(_waterMarkText) && !IsReadOnly && !IsParentReadOnly)
                {
                    message = _waterMarkText;
                }
                else
                {
                    message = string.Format("[{0}]", ControlName);
                }

                hyperlink.Text = message;

                hyperlink.Text = HttpUtility.HtmlEncode(hyperlink.Text);

                if (State != ControlState.Popup)
                {
                    _webStyleBuilder.SetStyles(Styles, hyperlink);
                }

                // Popup state always shows the preview as disabled. Otherwise an enabled preview
                // gets " Hyperlink" or " Hyperlink-NotSet" depending on whether a URL is set.
                if (State == ControlState.Popup || (!IsEnabled))
                {
                    hyperlink.CssClass += " Hyperlink-NotSet disabled";
                }
                else
                {
                    if (IsEnabled)
                    {
                        hyperlink.CssClass += string.IsNullOrEmpty(_url) ? " Hyperlink-NotSet" : " Hyperlink";
                    }
                }

                hyperlink.RenderControl(writer);
            }
        }
        #endregion
    }
}
