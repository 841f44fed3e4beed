 /*
  * Renders a star-rating control as static HTML plus a RatingExtender that carries its settings to
  * the browser. CreateChildControls writes an anchor with two nested wrapper divs and MaxRating
  * star spans into a Literal inside a wrapper panel. It then adds a RatingExtender aimed at that
  * panel, with the star CSS class names, an initial rating of 0, the direction and the enabled,
  * read-only and visible flags. The property setters only fill fields, so they must be set before
  * child controls are built. RenderControl renders these children and, in PreviewSave or Popup
  * state, appends a second set of preview stars with different IDs.
  */
 #region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Web.Controls;

#endregion Using Directives

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Rating control which displays star images to provide rating services to forms developer.
    /// </summary>
    public class Rating : BaseControl
    {
        #region Data Members

        /// <summary>
        /// Set up to handle borders, padding and background only. Its string form is used solely in
        /// the preview anchor's style attribute.
        /// </summary>
        private WebStyleBuilder _webStyleBuilder;
        /// <summary>
        /// Sent to the extender as its integer enum value.
        /// </summary>
        private RatingDirection _direction = RatingDirection.LeftToRightTopToBottom;
        private Orientation _align = Orientation.Horizontal;
        /// <summary>
        /// Defaults to 5. The setter accepts only positive values, so at least one star is always
        /// rendered.
        /// </summary>
        private int _maxRating = 5;
        private string _starCssClass = "ratingStar";
        /// <summary>
        /// Every star starts with both the base class and the empty class. The extender also
        /// receives filled, saved and hovered class names for later states.
        /// </summary>
        private string _emptyStarCssClass = "emptyRatingStar";
        private bool _isVisible = true;
        private string _toolTip = string.Empty;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public Rating()
            : base()
        {
            // Registers the embedded RatingBehavior.js script under the key "RatingBehaviour" as
            // an extra path for this control.
            ControlHelper.HandleExtraPaths(this, null, new List<string> { "RatingBehaviour:SourceCode.Forms.Controls.Web.Rating.JS.RatingBehavior.js" }, null, null);

            Name = "Rating";

            FriendlyName = "Label";

            _webStyleBuilder = new WebStyleBuilder();

            _webStyleBuilder.DoBorders = true;
            _webStyleBuilder.DoColumnSpacing = false;
            _webStyleBuilder.DoFonts = false;
            _webStyleBuilder.DoMargins = false;
            _webStyleBuilder.DoPadding = true;
            _webStyleBuilder.DoTextAlign = false;
            _webStyleBuilder.DoVerticalAlign = false; 
            _webStyleBuilder.DoBackground = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating the align of Rating Stars
        /// </summary>
        /// <value>The align.</value>
        public Orientation RatingAlign
        {
            get
            {
                return _align;
            }
            set
            {
                _align = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the direction for Rating Star
        /// </summary>
        /// <value>The direction.</value>
        public RatingDirection RatingDirection
        {
            get
            {
                return _direction;
            }
            set
            {
                _direction = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of Rating for the Stars
        /// </summary>
        /// <value>
        ///     A positive integer
        /// </value>
        public int MaxRating
        {
            get
            {
                return _maxRating;
            }
            set
            {
                // Zero or negative values are ignored and the previous value stays. For example,
                // setting -3 after the default keeps 5.
                if (value > 0)
                {
                    _maxRating = value;
                }
            }
        }

        /// <summary>
        /// Determines control is visible or not (relative to parent control).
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
        /// Gets or sets the Tooltip for the Rating control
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
        /// Gets or sets the tab index of web control.
        /// </summary>
        /// <value>The tab index.</value>
        public short TabIndex  { get; set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Create Child Controls which is used to render returned product on Runtime Forms
        /// </summary>
        protected override void CreateChildControls()
        {
            PanelInternal divRating = new PanelInternal();

            divRating.ControlID = this.ControlID + "_Div";

            // Example: enabled, parent enabled and not read-only gives "ratingWrapper
            // hide-browser-highlight". If either is disabled, " disabled" is appended; if either
            // is read-only, " read-only" is appended.
            divRating.CssClass = "ratingWrapper hide-browser-highlight" + ((IsEnabled && IsParentEnabled) ? string.Empty : " disabled") + ((!IsReadOnly && !IsParentReadOnly) ? string.Empty : " read-only");

            divRating.ToolTip = _toolTip;

            Literal divRatingContent = new Literal();

            // The markup is built into a string so it can be added as one Literal. Each
            // AddAttribute call applies to the next RenderBeginTag, so every attribute group must
            // come right before its tag.
            using (StringWriter sw = new StringWriter())
            {
                using (HtmlTextWriter writer = new HtmlTextWriter(sw))
                {
                    writer.AddAttribute("href", "javascript:void(0);");

                    writer.AddAttribute("style", "text-decoration:none;");

                    // The anchor carries the tab index, so the whole star group is a single tab
                    // stop.
                    writer.AddAttribute("tabindex", this.TabIndex.ToString());

                    //Adding reference to the rating anchor
                    writer.AddAttribute("id", this.ControlID + "_Div_A");

                    writer.AddAttribute("name", HttpUtility.HtmlAttributeEncode(ControlName));

                    writer.RenderBeginTag(HtmlTextWriterTag.A);

                    writer.AddAttribute("style", "position:relative;display:block;");
                    
                    writer.AddAttribute("class", "styling-outer-wrapper style-aware");

                    writer.RenderBeginTag(HtmlTextWriterTag.Div);

                    writer.AddAttribute("style", "display:block;");
                    
                    writer.AddAttribute("class", "styling-inner-wrapper");
                   
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);

                    // The loop runs from 1 to MaxRating inclusive. MaxRating 5 yields spans
                    // "_Div_Star_1" through "_Div_Star_5".
                    for (int i = 1; i < MaxRating + 1; i++)
                    {
                        writer.AddAttribute("id", this.ControlID + "_Div_Star_" + Convert.ToString(i));                        
                        string Css = _starCssClass + " " + _emptyStarCssClass;

                        writer.AddAttribute("class", Css);

                        writer.RenderBeginTag(HtmlTextWriterTag.Span);

                        // Each star embeds the default SVG resource read on every iteration.
                        writer.Write(ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.Rating.Resources.rating_star_default.svg"));

                        writer.RenderEndTag();
                    }

                    // These three end tags close the inner div, the outer div and the anchor, in
                    // reverse order of opening.
                    writer.RenderEndTag();

                    writer.RenderEndTag();

                    writer.RenderEndTag();

                    // Flushes the writer so the StringWriter holds all the markup before it is
                    // read.
                    writer.Flush();

                    divRatingContent.Text = sw.ToString();
                }
            }

            divRating.Controls.Add(divRatingContent);

            // A hidden control still renders its stars and extender; only the wrapper gets
            // display:none.
            if (!IsVisible)
            {
                divRating.Style.Add("display", "none");
            }

            Controls.Add(divRating);

            RatingExtender ratingExtender = new RatingExtender();

            // This must match the wrapper panel ID built from ControlID + "_Div".
            ratingExtender.TargetControlID = this.ControlID + "_Div";

            ratingExtender.ControlID = this.ControlID;

            ratingExtender.MaxRating = _maxRating;

            // Starting at 0 matches the empty class given to every rendered star.
            ratingExtender.Rating = 0;

            ratingExtender.RatingDirection = (int)_direction;

            ratingExtender.StarCssClass = _starCssClass;

            ratingExtender.EmptyStarCssClass = _emptyStarCssClass;

            ratingExtender.FilledStarCssClass = "filledRatingStar";

            ratingExtender.WaitingStarCssClass = "savedRatingStar";

            ratingExtender.HoveredStarCssClass = "hoveredRatingStar";

            ratingExtender.IsVisible = IsVisible;

            ratingExtender.IsParentVisible = IsParentVisible;

            ratingExtender.IsParentReadOnly = IsParentReadOnly;

            ratingExtender.IsEnabled = IsEnabled;

            ratingExtender.IsReadOnly = IsReadOnly;

            ratingExtender.IsParentEnabled = IsParentEnabled;

            ratingExtender.TabIndex = TabIndex;

            Controls.Add(ratingExtender);

            base.CreateChildControls();
        }

        /// <summary>
        /// Render Rating Control.
        /// </summary>
        /// <param name="writer">HtmlTextWriter object</param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // The live children render first, then the preview markup follows in the same writer.
            base.RenderControl(writer);

            if (State == ControlState.PreviewSave || State == ControlState.Popup)
            {
                writer.AddAttribute("href", "javascript:;");

                writer.AddAttribute("style", "text-decoration:none;display:block;" + _webStyleBuilder.ToString().Replace(",", ";"));
                
                // The preview IDs ("_A" and "_Star_i") differ from the live ones ("_Div_A" and
                // "_Div_Star_i"), so both sets can sit in the same page.
                writer.AddAttribute("id", this.ControlID + "_A");

                writer.AddAttribute("name", HttpUtility.HtmlEncode(ControlName));

                string disabled = string.Empty;

                // The preview anchor gets a class only when the control is disabled; read-only
                // state does not change it.
                if (!IsEnabled)
                {
                    disabled += " disabled";
                }

                if (disabled != string.Empty)
                {
                    writer.AddAttribute("class", disabled);
                }

                writer.RenderBeginTag(HtmlTextWriterTag.A);

                writer.AddAttribute("style", "display:block;position:relative;");

                writer.AddAttribute("class", "styling-outer-wrapper style-aware");

                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddAttribute("style", "display:block;");

                writer.AddAttribute("class", "styling-inner-wrapper");

                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                for (int i = 1; i < MaxRating + 1; i++)
                {
                    writer.AddAttribute("id", this.ControlID + "_Star_" + Convert.ToString(i));
                    string Css = _starCssClass + " " + _emptyStarCssClass;

                    writer.AddAttribute("class", Css);

                    writer.RenderBeginTag(HtmlTextWriterTag.Span);

                    // Preview stars use the preview SVG resource instead of the default one.
                    writer.Write(ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.Rating.Resources.rating_star_preview.svg"));

                    writer.RenderEndTag();
                }

                writer.RenderEndTag();

                writer.RenderEndTag();

                writer.RenderEndTag();
            }
        }
        #endregion
    }
}
