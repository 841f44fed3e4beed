/*
 * Renders a toolbar button as a hyperlink made of left, center and right spans, with an optional
 * SVG icon from an embedded sprite sheet and a text label in the center span. The constructor
 * registers the client behaviour script and configures a style builder, which CreateChildControls
 * later applies to the link. CreateChildControls builds that link and adds an extender aimed at it
 * through the shared id suffix "_ToolbarButton", passing on visibility, enabled state, image class
 * and tab index. In View or Preview state, RenderControl also writes a second, simpler copy of the
 * markup straight to the writer.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using System.Xml;
using SourceCode.Forms.Controls.Web.Utilities;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Summary description for ToolBarButton.
    /// </summary>
    public class ToolBarButton : BaseControl
    {
        /// <summary>
        /// Applies the control's Styles to the hyperlink in CreateChildControls; the constructor
        /// turns on every category it sets except column spacing.
        /// </summary>
        WebStyleBuilder _webStyleBuilder;
        private string _text = "";
        private bool _isVisible = true;
        /// <summary>
        /// "none" turns off both the extra CSS class and the SVG icon; any other value is added as
        /// a class and looked up in the sprite sheet as "svg-icon-" plus the value.
        /// </summary>
        private string _imageClass = "generic";
        private string _toolTip = "";

        public ToolBarButton()
        {
            ControlHelper.HandleExtraPaths(this, null, new[] { "ToolbarButtonBehaviour:SourceCode.Forms.Controls.Web.ToolbarButton.JS.ToolbarButtonBehaviour.js" }, null, null);
            _webStyleBuilder = new WebStyleBuilder();
            _webStyleBuilder.DoBorders = true;
            _webStyleBuilder.DoColumnSpacing = false;
            _webStyleBuilder.DoFonts = true;
            _webStyleBuilder.DoMargins = true;
            _webStyleBuilder.DoPadding = true;
            _webStyleBuilder.DoTextAlign = true;
            _webStyleBuilder.DoVerticalAlign = true;
            _webStyleBuilder.DoBackground = true; 
        }

        /// <summary>
        /// Write-only; the value becomes the text of the button-text span in both rendering paths.
        /// </summary>
        public string Text
        {
            set
            {
                _text = value;
            }
        }

        /// <summary>
        /// The image class name.
        /// </summary>
        public string ImageClass
        {
            get { return _imageClass; }
            set { _imageClass = value;}
        }

        /// <summary>
        /// Whether or not the button is visible.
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

        public string Tooltip
        {
            get { return _toolTip; }
            set { _toolTip = value; }
        }

        /// <summary>
        /// Written out as the tabindex attribute, so the default 0 renders tabindex="0"; it is also
        /// passed to the extender.
        /// </summary>
        public short TabIndex { get; set; }

        protected override void CreateChildControls()  
        {
            HyperLinkInternal button = new HyperLinkInternal();
            // The extender below targets this same id, ControlID plus "_ToolbarButton", so the two
            // must change together.
            button.ControlID = this.ControlID + "_ToolbarButton";
            button.Attributes.Add("name", this.ControlName);
            button.ToolTip = this._toolTip;
            
            // Example: with the default image class "generic", an enabled button gets
            // "toolbar-button toolbar-button-inline generic"; a disabled one also gets "
            // disabled", and " style-aware" is added last if the sprite sheet has a matching icon.
            button.CssClass = "toolbar-button toolbar-button-inline";
            if (_imageClass != "none")
            {
                button.CssClass += " " + _imageClass;
            }

            // The button counts as disabled if either it or its parent is disabled.
            if (IsEnabled == false || IsParentEnabled == false)
            {
                button.CssClass += " disabled";
            }

            // A hidden button is still rendered, only with display:none, so its markup stays in
            // the page.
            if (_isVisible == false)
            {
                button.Style.Add("display", "none");
            }

            button.Attributes.Add("tabindex", TabIndex.ToString());

            // A no-op script URL keeps the anchor clickable without navigating.
            button.NavigateUrl = "javascript:;";

            _webStyleBuilder.SetStyles(this.Styles, button);

            System.Web.UI.WebControls.Label leftButton = new System.Web.UI.WebControls.Label();
            leftButton.CssClass = "button-l";

            System.Web.UI.WebControls.Label centerButton = new System.Web.UI.WebControls.Label();
            centerButton.CssClass = "button-c";
            
            System.Web.UI.WebControls.Label rightButton = new System.Web.UI.WebControls.Label();
            rightButton.CssClass = "button-r";
            

            if (_imageClass != "none")
            {
                System.Web.UI.WebControls.Label icon1 = new System.Web.UI.WebControls.Label();
                icon1.CssClass = "button-icon";
                centerButton.Controls.Add(icon1);

                // The sprite sheet resource is read and parsed on every call; the XPath picks a
                // direct child of the root whose id is "svg-icon-" plus the image class, e.g.
                // "svg-icon-generic".
                var doc = new XmlDocument();
                doc.LoadXml(ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.Common.Resources.IconSvgSpriteSheet.svg"));
                var node = doc.DocumentElement.SelectSingleNode($"*[@id='svg-icon-{_imageClass}']");
                // With no match, only the empty button-icon span remains and style-aware is not
                // added; a match is copied into a standalone 16 by 16 svg built from its viewBox
                // attribute and inner XML.
                if (node != null)
                {
                    Literal svgLiteral = new Literal();
                    svgLiteral.Text = $@"<svg width=""16"" height=""16"" viewBox=""{node.Attributes["viewBox"].Value}"" xmlns=""http://www.w3.org/2000/svg"">{node.InnerXml}</svg>";
                    centerButton.Controls.Add(svgLiteral);
                    button.CssClass += " style-aware";
                }
            }
            System.Web.UI.WebControls.Label text1 = new System.Web.UI.WebControls.Label();
            text1.CssClass = "button-text";
            text1.Text = _text;

            centerButton.Controls.Add(text1);

            button.Controls.Add(leftButton);
            button.Controls.Add(centerButton);
            button.Controls.Add(rightButton);

            this.Controls.Add(button);

            // Mirrors the button's state to the client-side extender, which also receives parent
            // visibility, a value the markup itself does not use.
            ToolbarButtonExtender toolbarButton = new ToolbarButtonExtender();
            toolbarButton.ControlID = this.ControlID;
            toolbarButton.TargetControlID = this.ControlID + "_ToolbarButton";
            toolbarButton.IsVisible = this.IsVisible;
            toolbarButton.IsParentVisible = this.IsParentVisible;
            toolbarButton.IsEnabled = this.IsEnabled;
            toolbarButton.IsParentEnabled = this.IsParentEnabled;
            toolbarButton.ImageClass = this.ImageClass;
            toolbarButton.TabIndex = TabIndex;
            this.Controls.Add(toolbarButton);

            base.CreateChildControls();
        }
       
        public override void RenderControl(HtmlTextWriter writer)  
        {
            base.RenderControl(writer);
            // Only in View and Preview state is a second copy of the button built and written
            // directly after the base output.
            if (State == ControlState.View || State == ControlState.Preview)
            {
                HyperLinkInternal button = new HyperLinkInternal();
                button.ControlID = this.ControlID + "_ToolbarButton";
                button.Attributes.Add("name", this.ControlName);
                button.CssClass = "toolbar-button toolbar-button-inline";
                if (_imageClass != "none")
                {
                    button.CssClass += " " + _imageClass;
                }
                // Preview always renders the button as disabled, whatever its enabled flags.
                if (State == ControlState.Preview || IsEnabled == false || IsParentEnabled == false)
                {
                    button.CssClass += " disabled";
                }

                // This copy carries no tooltip, tabindex, display:none or style-builder styles,
                // and no extender goes with it.
                button.NavigateUrl = "javascript:;";
                

                System.Web.UI.WebControls.Label leftButton = new System.Web.UI.WebControls.Label();
                leftButton.CssClass = "button-l";

                System.Web.UI.WebControls.Label centerButton = new LabelInternal();
                centerButton.CssClass = "button-c";


                System.Web.UI.WebControls.Label rightButton = new System.Web.UI.WebControls.Label();
                rightButton.CssClass = "button-r";
                    
                if (_imageClass != "none")
                {
                    System.Web.UI.WebControls.Label icon1 = new System.Web.UI.WebControls.Label();
                    icon1.CssClass = "button-icon";
                    centerButton.Controls.Add(icon1);
                    
                    var doc = new XmlDocument();
                    doc.LoadXml(ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.Common.Resources.IconSvgSpriteSheet.svg"));
                    var node = doc.DocumentElement.SelectSingleNode($"*[@id='svg-icon-{_imageClass}']");
                    if (node != null)
                    {
                        Literal svgLiteral = new Literal();
                        svgLiteral.Text = $@"<svg width=""16"" height=""16"" viewBox=""{node.Attributes["viewBox"].Value}"" xmlns=""http://www.w3.org/2000/svg"">{node.InnerXml}</svg>";
                        centerButton.Controls.Add(svgLiteral);
                        button.CssClass += " style-aware";
                    }
                }

                System.Web.UI.WebControls.Label text1 = new LabelInternal();
                text1.CssClass = "button-text";
                text1.Text = _text;

                centerButton.Controls.Add(text1);

                button.Controls.Add(leftButton);
                button.Controls.Add(centerButton);
                button.Controls.Add(rightButton);

                // The copy is rendered straight to the writer without being added to the control
                // tree.
                button.RenderControl(writer);
            }
        }
    }
}
