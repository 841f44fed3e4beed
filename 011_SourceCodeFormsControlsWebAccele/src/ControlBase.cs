/*
 * Provides the shared base for accelerator web controls. The constructors tag each control with a
 * data-widget attribute naming its client widget, outside the designer, and set up one style
 * builder shared by all instances. Layout, visibility, validation and tab order are kept as named
 * options with defaults through GetOption and SetOption. Width and Height pass through UnitHelper
 * so the emitted CSS size is always a percentage, a pixel value or the fallback. Rendering keeps
 * Visible true and applies the isvisible option only while attributes are written.
 */
using System;
using System.Text.RegularExpressions;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;

namespace SourceCode.Forms.Controls.Web.Accelerator
{
    [ClientScript(@"SourceCode.Forms.Controls.Web.Accelerator.ControlsBase.js")]
    public abstract class ControlBase : BaseControl, IControl
    {
        /// <summary>
        /// Shared by every ControlBase instance; only the one-argument constructor creates it, on
        /// the first such construction.
        /// </summary>
        public static SourceCode.Forms.Controls.Web.Shared.Base.Common.WebStyleBuilder _outerStyleBuilder;

        #region Client Properties
        public virtual string Width
        {
            get
            {
                // An empty or invalid width falls back to "100%"; a bare "250" becomes "250px".
                return UnitHelper(GetOption<string>("width", "100%"));
            }
            set { SetOption<string>("width", value, "100%"); }
        }

        public virtual string Height
        {
            get
            {
                // Height rejects percentages; empty, "50%" or invalid input all give "auto".
                return UnitHelper(GetOption<string>("height", string.Empty), "auto", false);
            }
            set { SetOption<string>("height", value, string.Empty); }
        }

        public virtual bool IsReadOnly
        {
            get { return GetOption<bool>("isreadonly", false); }
            set { SetOption("isreadonly", value, false); }
        }
        public virtual bool IsVisible
        {
            get { return GetOption<bool>("isvisible", true); }
            set { SetOption<bool>("isvisible", value, true); }
        }
        public virtual string ValidationMessage
        {
            get { return GetOption<string>("validationMessage", string.Empty); }
            set { SetOption<string>("validationMessage", value, string.Empty); }
        }
        public virtual string ValidationPattern
        {
            get { return GetOption<string>("validationPattern", string.Empty); }
            set { SetOption<string>("validationPattern", value, string.Empty); }
        }
        public virtual string TabIndex
        {
            get { return GetOption<string>("tabIndex", "0"); }
            set { SetOption<string>("tabIndex", value, "0"); }
        }
        #endregion
        #region Events
        protected override void OnPreRender(EventArgs e)
        {

            // Forced true so the control always renders; the isvisible option is applied only
            // during attribute rendering.
            this.Visible = true;

            base.OnPreRender(e);
        }
        protected override void RenderAttributes(HtmlTextWriter writer)
        {
            // The configured visibility is exposed only while the base writes attributes, then
            // reset so the rest of the control still renders.
            this.Visible = GetOption<bool>("isvisible", true);

            base.RenderAttributes(writer);

            this.Visible = true;
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="widget">Jquery UI Widget</param>
        public ControlBase(string widget) : this(widget, @"DIV")
        {
            // The two-argument constructor runs first, so data-widget is already set when the
            // shared builder is checked.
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

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="widget">Jquery UI Widget</param>
        /// <param name="tag">Tag</param>
        public ControlBase(string widget, string tag) : base(tag)
        {
            // The designer gets no data-widget attribute.
            if (State != ControlState.Designer)
            {
                Attributes.Add(@"data-widget", widget);
            }
        }

        #endregion
        #region helpers
        /// <summary>
        /// Verifies if the input is a valid css value for height or width
        /// </summary>
        /// <param name="input">String to be evaluated</param>
        /// <param name="defaultValue">Default value to be returned if the input is invalid</param>
        /// <param name="allowPercentage">True if percentage values are acceptable</param>
        /// <param name="pixelValueRegex">Pixel value from 0 to 32,767</param>
        /// <returns>A valid css value</returns>
        public virtual string UnitHelper(string input, string defaultValue = @"100%", bool allowPercentage = true, string pixelValueRegex = @"3276[0-7]|327[0-5][0-9]|32[0-6][0-9]{2}|3[0-1][0-9]{3}|[1-2][0-9]{4}|[1-9][0-9]{0,3}|[0-9]")
        {
            // Branches run in order: empty, percentage, pixel number with a px suffix in any case,
            // bare pixel number, else the default.
            if (input.Length == 0)
            {
                return defaultValue;
            }
            else if (Regex.IsMatch(input, @"^(100|[0-9]{1,2})+%$"))
            {
                // With allowPercentage false, as Height passes it, "50%" gives the default.
                return allowPercentage ? input : defaultValue;
            }
            else if (Regex.IsMatch(input, string.Format(@"^({0})(?i:px)$", pixelValueRegex)))
            {
                // "40PX" matches through the case-insensitive suffix group and is returned as
                // written.
                return input;
            }
            else if (Regex.IsMatch(input, string.Format(@"^({0})+$", pixelValueRegex)))
            {
                // A bare number such as "250" gets "px" appended, giving "250px".
                return input + "px";
            }
            else
            {
                return defaultValue;
            }
        }
        #endregion  
    }
}
