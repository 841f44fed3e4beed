/*
 * Renders a clickable anchor element whose look comes from style settings and an optional
 * "buttonStyle" option. Every Button shares one static style builder, which the first constructor
 * call configures. CreateChildControls runs first: it saves the style XML into the "style" option,
 * sets the width, sets href and tabindex by control state, sets the title, and copies styles into
 * attributes and CSS classes outside View state. RenderControl then turns ButtonStyle into an
 * extra CSS class before base rendering, and RenderContents writes the HTML-encoded caption.
 */
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web
{
    [ClientScriptAttribute("SourceCode.Forms.Controls.Web.Button.Behavior.js")]
    [ClientResources("SourceCode.Forms.Controls.Web.Properties.Button")]
    public class Button : SDK.BaseControl
    {
        #region Members

        /// <summary>
        /// Shared by every Button instance and configured once, so changing its flags changes
        /// styling for all buttons.
        /// </summary>
        private static WebStyleBuilder _outerStyleBuilder;

        /// <summary>
        /// Cache for NoWrapper; it stays null until first read, and the computed answer is then
        /// kept for the life of the instance.
        /// </summary>
        private bool? _noWrapper;

        #endregion
        #region Properties
        /// <summary>
        /// Treats a missing unit and an empty unit alike, so each margin side can be tested with
        /// one call.
        /// </summary>
        private static bool IsNullOrEmpty(Client.Styling.Unit unit)
        {
            return unit == null || unit.IsEmpty;
        }

        /// <summary>
        /// A wrapper is wanted only when Width is set and all five margin values are non-empty;
        /// this property returns the opposite. Example: Width 100px with only Top margin set gives
        /// useWrapper false, so NoWrapper is true.
        /// </summary>
        private bool NoWrapper
        {
            get
            {
                if (!_noWrapper.HasValue)
                {
                    var useWrapper = false;
                    if (!Width.IsEmpty && Styles != null && Styles.DefaultStyle != null)
                    {
                        var margin = Styles.DefaultStyle.Margin;
                        if (margin != null)
                        {
                            useWrapper =
                                !IsNullOrEmpty(margin.Bottom) &&
                                !IsNullOrEmpty(margin.Default) &&
                                !IsNullOrEmpty(margin.Left) &&
                                !IsNullOrEmpty(margin.Right) &&
                                !IsNullOrEmpty(margin.Top);
                        }
                    }
                    _noWrapper = !useWrapper;
                }
                return _noWrapper.Value;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// The "a" tag passed to the base makes the control render as an anchor.
        /// </summary>
        public Button()
            : base("a")
        {
            Name = "Button";

            // Only the first Button constructed finds the shared builder null and sets which style
            // groups it writes.
            if (_outerStyleBuilder == null)
            {
                _outerStyleBuilder = new WebStyleBuilder();
                _outerStyleBuilder.DoBorders = true;
                _outerStyleBuilder.DoMargins = true;
                _outerStyleBuilder.DoPadding = true;
                _outerStyleBuilder.DoBackground = true;
                _outerStyleBuilder.DoFonts = true;
                _outerStyleBuilder.DoTextAlign = true;
            }
        }
        #endregion
        #region Design Support
        #endregion
        #region Public Properties
        public System.Web.UI.WebControls.Unit Width { get; set;}
        public string ButtonStyle { 
            get
            {
                // Kept through the option store with an empty default, so an unset style reads as
                // "" and RenderControl's switch adds no class.
                return GetOption("buttonStyle", string.Empty);
            }

            set 
            {
                SetOption("buttonStyle", value, string.Empty);
            }
        }
        public string ClientStyle { 
            get
            {
                return GetOption("style", string.Empty);
            }
            set 
            {
                SetOption("style", value, string.Empty);
            }
        }

        public string Tooltip { get; set; }
        public string Text { get; set; }

        public short TabIndex {get;set;}
        #endregion

        #region Event Handlers
        #endregion

        #region Protected Methods
        /// <summary>
        /// Any ButtonStyle other than the four listed values leaves tag and classes as they are;
        /// every listed case keeps the anchor tag, and all but "normal" add one class.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            switch (ButtonStyle)
            {
                case "normal":
                    TagName = "a";
                    break;
                case "mainaction":
                    TagName = "a";
                    CssClass.Add("button-primary");
                    break;
                case "quietaction":
                    TagName = "a";
                    CssClass.Add("button-quiet");
                    break;
                case "destructiveaction":
                    TagName = "a";
                    CssClass.Add("button-destructive");
                    break;
            }

            base.RenderControl(writer);
        }

        protected override void CreateChildControls()
        {
            // Exposes the full style definition as XML through the "style" option before the
            // individual attributes are built.
            ClientStyle = Styles.ToXml();

            if (!Width.IsEmpty)
            {
                this.Attributes.CssStyle.Add(System.Web.UI.HtmlTextWriterStyle.Width, Width.ToString());
            }

            // Outside Run state the link gets an inert "javascript:" href and no tabindex; only in
            // Run state is href "#" and the tab index written.
            if (State != ControlState.Run)
            {
                Attributes.Add("href", "javascript:");
            }
            else
            {
                Attributes.Add("href", "#");
                Attributes.Add("tabindex", this.TabIndex.ToString());
            }
            Attributes.Add("title", Tooltip);

            // In View state nothing from Styles is applied; otherwise the shared builder writes
            // inline style attributes, then adds CSS classes with the extra "no-background-image"
            // argument.
            if (State != ControlState.View)
            {
                _outerStyleBuilder.SetStyles(Styles, Attributes);
                
                _outerStyleBuilder.SetStyles(Styles, "no-background-image", CssClass);
            }

            base.CreateChildControls();
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Writes nothing for a null or empty caption; other text is HTML-encoded.
            if(!string.IsNullOrEmpty(Text))
                writer.WriteEncodedText(Text);
        }
        #endregion

    }
}
