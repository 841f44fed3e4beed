using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Client.Styling;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.Utilities;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// UI behavior that updates a text box with the position of a slider handle.
    /// Like a spin control, but with a slider instead of text box.
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.Slider.Behavior.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.Slider.Resources.dragdealer.js")]
    [ClientResources("SourceCode.Forms.Controls.Web.Properties.Slider")]
    public class Slider : SDK.BaseControl
    {
        /// <summary>
        /// Shared by every Slider and configured only on the first constructor call, so these flags
        /// apply to all instances. Margins are left out of the outer style.
        /// </summary>
        private static WebStyleBuilder _outerStyleBuilder;
        /// <summary>
        /// Cache for NoWrapper; null means not yet computed. It is computed once per instance, so
        /// later Width or Styles changes are not seen.
        /// </summary>
        private bool? _noWrapper = null;

        /// <summary>
        /// Determines whether the unit is null or empty.
        /// </summary>
        private static bool IsNullOrEmpty(SourceCode.Forms.Client.Styling.Unit unit)
        {
            // A null unit and an empty unit count the same, so an unset margin side counts as
            // missing.
            return unit == null || unit.IsEmpty;
        }

        /// <summary>
        /// Determine whether the Slider needs a Wrapper.
        /// for example: Default width applied to the slider, but margin none of four sides.
        /// </summary>
        private bool NoWrapper
        {
            get
            {
                // Ends up false only when Width is set and all five margin values (Default, Top,
                // Right, Bottom, Left) are non-empty. For example, width 200px with only a left
                // margin gives true.
                if (_noWrapper == null)
                {
                    bool b = false;
                    if (!this.Width.IsEmpty)
                    {
                        if (this.Styles != null && this.Styles.DefaultStyle != null)
                        {
                            Margins margins = this.Styles.DefaultStyle.Margin;
                            b = margins != null && !IsNullOrEmpty(margins.Bottom) && !IsNullOrEmpty(margins.Default) &&
                                !IsNullOrEmpty(margins.Left)
                                && !IsNullOrEmpty(margins.Right) && !IsNullOrEmpty(margins.Top);
                        }
                    }

                    _noWrapper = !b;
                }
                return _noWrapper.Value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Slider"/> class.
        /// </summary>
        public Slider()
            : base("div")
        {
            this.Name = "Slider";

            // Lazy one-time setup of the static builder shared by all sliders.
            if (_outerStyleBuilder == null)
            {
                _outerStyleBuilder = new WebStyleBuilder();
                _outerStyleBuilder.DoBorders = true;
                _outerStyleBuilder.DoMargins = false;
                _outerStyleBuilder.DoPadding = true;
                _outerStyleBuilder.DoBackground = true;
            }
        }

        /// <summary>
        /// Gets or sets the width of the control
        /// </summary>
        public System.Web.UI.WebControls.Unit Width { get; set; }

        /// <summary>
        /// Gets or sets the client side style applied to the control.
        /// </summary>
        public string ClientStyle
        {
            get { return this.GetOption("style", string.Empty); }
            set { this.SetOption("style", value, string.Empty); }
        }

        /// <summary>
        /// Gets or sets the control tooltip
        /// </summary>
        public string Tooltip { get; set; }

        /// <summary>
        /// Gets or sets the value of the control
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Slector Tab Index
        /// </summary>
        public short TabIndex { get; set; }

        /// <summary>
        /// Gets or sets the device orientation.
        /// </summary>
        public int DeviceOrientation { get; set; }

        /// <summary>
        /// Gets or sets the owner semantic maximum value.
        /// </summary>
        public int MaxValue
        {
            // Default 100. It feeds aria-valuemax.
            get { return this.GetOption("maxValue", 100); }
            set { this.SetOption("maxValue", value, 100); }
        }

        /// <summary>
        /// Gets or sets the owner semantic minimum value.
        /// </summary>
        public int MinValue
        {
            // Default 0. It feeds aria-valuemin, the starting aria-valuenow and the starting input
            // value.
            get { return this.GetOption("minValue", 0); }
            set { this.SetOption("minValue", value, 0); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the value indicator is visible or not.
        /// </summary>
        public bool IsValueIndicatorVisible
        {
            get { return this.GetOption("isValueIndicatorVisible", true); }
            set { this.SetOption("isValueIndicatorVisible", value, true); }
        }

        /// <summary>
        /// Gets or sets the slider accessibility text.
        /// </summary>
        public string AccessibilityText
        {
            // Falls back to Name, which the constructor sets to "Slider". So the label is rendered
            // whenever ID is set, unless Name is cleared.
            get { return this.GetOption("accessibilityText", this.Name); }
            set { this.SetOption("accessibilityText", value, this.Name); }
        }

        /// <summary>
        /// When overridden in a derived class, populates the collection of the control's child controls for a specified type of control.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Styles is serialized without a null check, so it must be set before child controls
            // are created.
            this.ClientStyle = this.Styles.ToXml();

            string accessibilityId = string.Empty;
            // Without an ID no label is created, and the handle's aria-labelledby is empty.
            if (!string.IsNullOrEmpty(this.ID))
                accessibilityId = this.ID + "_AccessibilityLabel";

            // Child ids derive from ID. For example, ID "S1" gives "S1_SliderBound",
            // "S1_railElement", "S1_handlewrapper", "S1_handle" and "S1_Slider".
            string sliderBoundId = this.ID + "_SliderBound";

            string sliderWrapperClassName = "sliderContainer";
            string sliderControlClassName = "sliderWrapper dragdealer slider-bar ajax__slider_h_rail";
            string sliderStartClassName =  "ajax_slider_rail_start";
            string sliderInnerClassName = "ajax_slider_rail_inner";
            string sliderEndClassName =  "ajax_slider_rail_end";
            string handleBarClassName = "handle handle-bar";
            string handleIconClassName = "handle-icon ajax__slider_h_handle";
            string valueDisplayClassName = " slider_value_display";
            string hiddenBoxClassName = "ajax__slider_textbox ";

            // The markers go on both rail and handle, and both can apply at once, e.g. "...
            // disabled read-only".
            if (!this.Enabled || !this.IsParentEnabled)
            {
                sliderControlClassName = sliderControlClassName + " disabled";
                handleIconClassName = handleIconClassName + " disabled";
            }

            if (this.ReadOnly || this.IsParentReadOnly)
            {
                sliderControlClassName = sliderControlClassName + " read-only";
                handleIconClassName = handleIconClassName + " read-only";
            }

            // An inline width is written only when set; otherwise the stylesheet decides.
            if (!this.Width.IsEmpty)
            {
                this.Attributes.CssStyle.Add("width", this.Width.ToString());
            }

            // The outer div leaves the tab order at runtime, so focus lands on the handle, which
            // carries the slider role.
            if (this.State == ControlState.Runtime)
            {
                // Setting TabIndex to -1 in order to prevent navigation to the text box
                this.Attributes.Add("tabindex", "-1");
            }

            this.Attributes.Add("title", this.Tooltip);

            // In the editor this will be done on the edit panel
            if (this.State != ControlState.Editor)
            {
                _outerStyleBuilder.SetStyles(this.Styles, this.Attributes);
            }

            if (!this.Visible)
            {
                this.Attributes.CssStyle.Add("display", "none");
            }

            if (!this.IsValueIndicatorVisible)
            {
                sliderBoundId = sliderBoundId + " hidden";
            }

            // Controller
            HtmlGenericControl sliderContainerControl = new HtmlGenericControl("div");
            HtmlGenericControl sliderElementControl = new HtmlGenericControl("div");
            HtmlGenericControl controlPartStart = new HtmlGenericControl("div");
            HtmlGenericControl controlPartInner = new HtmlGenericControl("div");
            HtmlGenericControl controlPartEnd = new HtmlGenericControl("div");
            HtmlGenericControl handleBarControl = new HtmlGenericControl("div");
            HtmlGenericControl handleDataControl = new HtmlGenericControl("div");

            // Set the Controller class style.
            sliderContainerControl.Attributes.Add("class", sliderWrapperClassName);

            // Create the accessibility div label.
            if (!string.IsNullOrEmpty(this.AccessibilityText) && !string.IsNullOrEmpty(accessibilityId))
            {
                HtmlGenericControlInternal label = new HtmlGenericControlInternal();
                label.TagName = "div";
                label.Attributes.Add("id", accessibilityId);
                // Static client id keeps the rendered id equal to accessibilityId, so the handle's
                // aria-labelledby points at this div.
                label.ClientIDMode = System.Web.UI.ClientIDMode.Static;
                label.InnerText = this.AccessibilityText;
                // Hidden from view but still readable through aria-labelledby.
                label.Attributes["style"] = "display:none";
                sliderContainerControl.Controls.Add(label);
            }

            // Child controller
            sliderElementControl.Attributes.Add("class", sliderControlClassName);
            sliderElementControl.Attributes.Add("id", this.ID + "_railElement");

            controlPartStart.Attributes.Add("class", sliderStartClassName);

            controlPartInner.Attributes.Add("class", sliderInnerClassName);

            controlPartEnd.Attributes.Add("class", sliderEndClassName);

            handleBarControl.Attributes.Add("class", handleBarClassName);
            handleBarControl.Attributes.Add("id", this.ID + "_handlewrapper");
            handleBarControl.Attributes.Add("tabindex", "-1");

            handleDataControl.Attributes.Add("class", handleIconClassName);
            handleDataControl.Attributes.Add("id", this.ID + "_handle");
            handleDataControl.Attributes.Add("tabindex", this.TabIndex.ToString());

            handleDataControl.Attributes.Add("role", "slider");
            handleDataControl.Attributes.Add("tabindex", "0");
            // With the default range the handle renders aria-valuemin 0, aria-valuemax 100 and
            // aria-valuenow 0.
            handleDataControl.Attributes.Add("aria-valuemin", this.MinValue.ToString());
            handleDataControl.Attributes.Add("aria-valuemax", this.MaxValue.ToString());
            handleDataControl.Attributes.Add("aria-valuenow", this.MinValue.ToString());
            handleDataControl.Attributes.Add("aria-labelledby", accessibilityId);

            // Size 0, tabindex -1 and role presentation keep this input out of the tab order and
            // the accessibility tree. It starts at MinValue, like aria-valuenow.
            HtmlGenericControl hiddenControl = new HtmlGenericControl("input");
            hiddenControl.Attributes.Add("class", hiddenBoxClassName);
            hiddenControl.Attributes.Add("id", this.ID + "_Slider");
            hiddenControl.Attributes.Add("type", "text");
            hiddenControl.Attributes.Add("size", "0");
            hiddenControl.Attributes.Add("tabindex", "-1");
            hiddenControl.Attributes.Add("value", this.MinValue.ToString());
            hiddenControl.Attributes.Add("role", "presentation");

            HtmlGenericControl valueDisplayControl = new HtmlGenericControl("span");
            valueDisplayControl.Attributes.Add("class", sliderBoundId + valueDisplayClassName);
            valueDisplayControl.Attributes.Add("id", sliderBoundId);

            // Rail parts go in start, inner, end order, then the handle bar, so the handle renders
            // after the rail segments.
            sliderElementControl.Controls.Add(controlPartStart);
            sliderElementControl.Controls.Add(controlPartInner);
            sliderElementControl.Controls.Add(controlPartEnd);

            handleBarControl.Controls.Add(handleDataControl);
            sliderElementControl.Controls.Add(handleBarControl);

            // the value icon displayed in the bottom, this will covered by the handle icon.
            // need hidden it.
            if (this.State == ControlState.Runtime)
            {
                sliderElementControl.Controls.Add(hiddenControl);
                sliderElementControl.Controls.Add(valueDisplayControl);
                valueDisplayControl.Attributes.CssStyle.Add("display", "none");
            }
            else
            {
                // Outside runtime the input stays in the markup but is hidden.
                sliderElementControl.Controls.Add(hiddenControl);
                hiddenControl.Attributes.CssStyle.Add("display", "none");
            }

            sliderContainerControl.Controls.Add(sliderElementControl);

            // the value icon displayed in the bottom of the slider control.
            if (this.State == ControlState.Runtime)
            {
                sliderContainerControl.Controls.Add(valueDisplayControl);
                valueDisplayControl.Attributes.CssStyle.Add("display", "none");
            }

            // Add controller control, only the controller control get Controls collection.
            // all the child controls get added in the controller.
            this.Controls.Add(sliderContainerControl);

            base.CreateChildControls();
        }
    }
}
