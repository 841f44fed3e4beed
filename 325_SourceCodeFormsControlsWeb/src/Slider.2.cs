/*
 * Renders a horizontal slider as a tree of nested div elements with a rail, a draggable handle, a
 * text input and a value span, styled for the control's enabled, read-only and visibility state.
 * The numeric range, indicator visibility and serialized styles are held as options through
 * GetOption and SetOption with fixed defaults. RenderChildren first writes the merged styles and
 * values back into those options. It then sets attributes on the control itself, and finally
 * builds and writes the inner tree. A single style builder is kept in a static field and shared by
 * every instance.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Web.UI.HtmlControls;


namespace SourceCode.Forms.Controls.Web
{
    [ClientScript("SourceCode.Forms.Controls.Web.Slider.Behavior.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.Slider.Resources.dragdealer.js")]
    [ClientResources("SourceCode.Forms.Controls.Web.Properties.Slider")]
    public class Slider : BaseControl
    {
        /// <summary>
        /// Shared by all Slider instances; it is created and configured by the first constructor
        /// call and reused by every later one.
        /// </summary>
        private static SourceCode.Forms.Controls.Web.Shared.Base.Common.WebStyleBuilder _outerStyleBuilder;
        private bool? _noWrapper;

        /// <summary>
        /// The base is constructed with "div", and the shared style builder is filled in only when
        /// it does not exist yet.
        /// </summary>
        public Slider()
            : base("div")
        {
            Name = "Slider";
            if (_outerStyleBuilder == null)
            {
                _outerStyleBuilder = new SourceCode.Forms.Controls.Web.Shared.Base.Common.WebStyleBuilder();
                // The shared builder handles borders, padding and background but not margins.
                _outerStyleBuilder.DoBorders = true;
                _outerStyleBuilder.DoMargins = false;
                _outerStyleBuilder.DoPadding = true;
                _outerStyleBuilder.DoBackground = true;
            }

        }

        public Unit Width { get; set; }

        private static bool IsNullOrEmpty(SourceCode.Forms.Client.Styling.Unit unit)
        {
            return unit == null || unit.IsEmpty;
        }

        #region client
        /// <summary>
        /// Serialized style XML stored under the "style" option, empty when unset.
        /// </summary>
        public string ClientStyle
        {
            get { return GetOption<string>("style", string.Empty); }
            set { SetOption("style", value, string.Empty); }
        }
        #endregion client

        public string Tooltip { get; set; }

        public string Text { get; set; }

        public short TabIndex { get; set; }

        public int DeviceOrientation { get; set; }

        /// <summary>
        /// Sets and gets the maximum value of the slider.
        /// </summary>
        public int MaxValue
        {
            // Falls back to 100 when no "maxValue" option has been set.
            get { return GetOption<int>("maxValue", 100); }
            set { SetOption("maxValue", value, 100); }
        }

        public int MinValue
        {
            // Falls back to 0, so a slider with neither bound set covers 0 to 100.
            get { return GetOption<int>("minValue", 0); }
            set { SetOption("minValue", value, 0); }
        }

        public bool IsValueIndicatorVisible
        {
            // Defaults to true, so the value indicator is on unless turned off.
            get { return GetOption<bool>("isValueIndicatorVisible", true); }
            set { SetOption("isValueIndicatorVisible", value, true); }
        }

        private bool NoWrapper
        {
            get
            {
                if (!_noWrapper.HasValue)
                {
                    var result = false;
                    if (!Width.IsEmpty && Styles != null && Styles.DefaultStyle != null)
                    {
                        var margin = Styles.DefaultStyle.Margin;
                        result = margin != null && !IsNullOrEmpty(margin.Bottom) && !IsNullOrEmpty(margin.Default) && !IsNullOrEmpty(margin.Left) && !IsNullOrEmpty(margin.Right) && !IsNullOrEmpty(margin.Top);
                    }
                    _noWrapper = !result;
                }
                return _noWrapper.Value;
            }
        }

        protected override void RenderChildren(HtmlTextWriter writer)
        {
            // Setting the final values based on the merge of the stylepropertyconfigs
            ClientStyle = base.Styles.ToXml();
            // Each option-backed property is read, getting its default when unset, and written
            // back through its setter with that same default; Width is a plain auto-property.
            MinValue = MinValue;
            MaxValue = MaxValue;
            Width = Width;
            IsValueIndicatorVisible = IsValueIndicatorVisible;

            // Inner element IDs all derive from the control ID; for ID "Slider1" this gives
            // "Slider1_SliderBound", "Slider1_railElement", "Slider1_handlewrapper",
            // "Slider1_handle" and "Slider1_Slider".
            var valueIndicatorId = ID + "_SliderBound";
            var cssSliderContainer = "sliderContainer";
            var cssRail = "sliderWrapper dragdealer slider-bar ajax__slider_h_rail";
            var cssRailStart = "ajax_slider_rail_start";
            var cssRailInner = "ajax_slider_rail_inner";
            var cssRailEnd = "ajax_slider_rail_end";
            var cssHandle = "handle handle-bar";
            var cssHandleIcon = "handle-icon ajax__slider_h_handle";
            var cssValueIndicator = " slider_value_display";
            var cssTextbox = "ajax__slider_textbox ";

            // Disabled and read-only are checked separately, so both suffixes can apply; a
            // disabled read-only slider gets a rail class ending in "ajax__slider_h_rail disabled
            // read-only".
            if (Enabled && IsParentEnabled)
            {
                //do nothing
            }
            else
            {
                cssRail += " disabled";
                cssHandleIcon += " disabled";
            }
            if (ReadOnly || IsParentReadOnly)
            {
                cssRail += " read-only";
                cssHandleIcon += " read-only";
            }

            // An empty Width adds no inline width.
            if (!Width.IsEmpty)
            {
                Attributes.CssStyle.Add("width", Width.ToString());
            }


            // At runtime the outer element is taken out of the tab order with -1, while the handle
            // and handle icon carry the configured TabIndex.
            if (State == SourceCode.Forms.Controls.Web.Shared.ControlState.Runtime)
            {
                Attributes.Add("tabindex", "-1");
            }

            Attributes.Add("title", Tooltip);

            // The shared builder writes no style attributes in Preview state.
            if (State != SourceCode.Forms.Controls.Web.Shared.ControlState.Preview)
            {
                _outerStyleBuilder.SetStyles(Styles, Attributes);
            }

            // A hidden slider is still rendered, only with display:none.
            if (!Visible)
            {
                Attributes.CssStyle.Add("display", "none");
            }

            if (!IsValueIndicatorVisible)
            {
                valueIndicatorId += " hidden";
            }

            // Resulting structure: sliderContainer holds sliderWrapper (the rail), which holds the
            // rail start, inner and end divs, the handle with its icon, and the text input.
            HtmlGenericControl sliderContainer = new HtmlGenericControl("div");
            HtmlGenericControl sliderWrapper = new HtmlGenericControl("div");
            HtmlGenericControl railStart = new HtmlGenericControl("div");
            HtmlGenericControl railInner = new HtmlGenericControl("div");
            HtmlGenericControl railEnd = new HtmlGenericControl("div");
            HtmlGenericControl handle = new HtmlGenericControl("div");
            HtmlGenericControl handleIcon = new HtmlGenericControl("div");

            sliderContainer.Attributes.Add("class", cssSliderContainer);
            sliderWrapper.Attributes.Add("class", cssRail);
            sliderWrapper.Attributes.Add("id", ID + "_railElement");
            railStart.Attributes.Add("class", cssRailStart);
            railInner.Attributes.Add("class", cssRailInner);
            railEnd.Attributes.Add("class", cssRailEnd);
            handle.Attributes.Add("class", cssHandle);
            handle.Attributes.Add("id", ID + "_handlewrapper");
            handle.Attributes.Add("tabindex", TabIndex.ToString());

            handleIcon.Attributes.Add("class", cssHandleIcon);
            handleIcon.Attributes.Add("id", ID + "_handle");
            handleIcon.Attributes.Add("tabindex", TabIndex.ToString());

            //Textbox added to the Slider, which displays the value of the Slider's position.
            HtmlGenericControl txtbox = new HtmlGenericControl("input");

            txtbox.Attributes.Add("class", cssTextbox);
            txtbox.Attributes.Add("id", ID + "_Slider");
            txtbox.Attributes.Add("type", "text");
            txtbox.Attributes.Add("size", "0");
            txtbox.Attributes.Add("tabindex", "-1");
            // The input starts at MinValue, for example "0" with the default range.
            txtbox.Attributes.Add("value", MinValue.ToString());

            HtmlGenericControl valueIndicator = new HtmlGenericControl("span");
            valueIndicator.Attributes.Add("class", valueIndicatorId + cssValueIndicator);
            valueIndicator.Attributes.Add("id", valueIndicatorId);

            sliderWrapper.Controls.Add(railStart);
            sliderWrapper.Controls.Add(railInner);
            sliderWrapper.Controls.Add(railEnd);
            handle.Controls.Add(handleIcon);
            sliderWrapper.Controls.Add(handle);
            // At runtime the input is visible and the value indicator is added with display:none;
            // in other states the input stays in the markup but is hidden.
            if (State == SourceCode.Forms.Controls.Web.Shared.ControlState.Runtime)
            {
                sliderWrapper.Controls.Add(txtbox);
                sliderWrapper.Controls.Add(valueIndicator);
                valueIndicator.Attributes.CssStyle.Add("display", "none");
            }
            else
            {
                sliderWrapper.Controls.Add(txtbox);
                txtbox.Attributes.CssStyle.Add("display", "none");
            }

            sliderContainer.Controls.Add(sliderWrapper);

            if (State == SourceCode.Forms.Controls.Web.Shared.ControlState.Runtime)
            {
                sliderContainer.Controls.Add(valueIndicator);
                valueIndicator.Attributes.CssStyle.Add("display", "none");
            }
            // Only the inner tree is written here; the width, tabindex, title, style and display
            // settings above went onto this control's own Attributes.
            sliderContainer.RenderControl(writer);

        }
    }
}
