/*
 * Renders a search input as nested divs: an outer container carrying state classes, a body built
 * as a three-by-three grid of top, middle and bottom rows with left, centre and right cells, and a
 * strip of link buttons after it. The middle centre cell holds the text input and an optional
 * watermark overlay. Properties only store values; RenderControl reads them in one pass and writes
 * through HtmlTextWriter, where attributes queued with AddAttribute and AddStyleAttribute attach
 * to the next RenderBeginTag and each RenderEndTag closes the most recently opened tag.
 * RenderButtons and RenderButton write the criteria, clear and search links.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.ComponentModel;
using System.Web.Script.Serialization;

namespace SourceCode.Forms.Web.Controls
{
    [ToolboxData(@"<{0}:SearchBox runat=server></{0}:SearchBox>")]
    public class SearchBox : WebControl
    {
        public enum Sizes
        {
            Normal,
            Small
        }

        private bool _readOnly = false;
        private bool _disabled = false;
        private bool _clearButton = false;
        private Sizes _size = Sizes.Normal;
        private bool _display = false;
        private bool _showCriteriaOptions = false;

        private string _name = "";
        /// <summary>
        /// The search link's CSS class comes from here, so by default it renders as "search
        /// border-left-only".
        /// </summary>
        private string _icon = "search";
        private string _watermark = "";
        private string _value = "";
        private string _searchButtonId = "";
        private string _clearButtonId = "";
        /// <summary>
        /// On by default, which adds the "required" class to the input.
        /// </summary>
        private bool _required = true;
        private bool _isVisible = true;
        private string _searchButtonTooltip = "";
        private string _clearButtonTooltip = "";
        private string _criteriaButtonToolTip = "";
        private string _criteriaButtonID = "";

        public SearchBox()
        {
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Required
        {
            get { return this._required; }
            set { this._required = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(false), Localizable(true)]
        public bool Display
        {
            get { return this._display; }
            set { this._display = value; }
        }

        /// <summary>
        /// Only adds the "read-only" class to the outer div; no readonly attribute is written on
        /// the input.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool ReadOnly
        {
            get { return this._readOnly; }
            set { this._readOnly = value; }
        }

        /// <summary>
        /// Adds the "disabled" class to the outer div and a disabled attribute to the input; the
        /// links get neither.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Disabled
        {
            get { return this._disabled; }
            set { this._disabled = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Icon
        {
            get { return this._icon; }
            set { this._icon = value; }
        }

        /// <summary>
        /// Non-empty text goes to the client in the input's data-options JSON and is also rendered
        /// as an overlay div.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Watermark
        {
            get { return this._watermark; }
            set { this._watermark = value; }
        }

        /// <summary>
        /// Written as the input's value only when not empty; a non-empty value also starts the
        /// watermark overlay hidden.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Value
        {
            get { return this._value; }
            set { this._value = value; }
        }

        /// <summary>
        /// The search, clear and criteria ids are each written on their own anchor by RenderButton.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string SearchButtonID
        {
            get { return this._searchButtonId; }
            set { this._searchButtonId = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string SearchButtonToolTip
        {
            get { return this._searchButtonTooltip; }
            set { this._searchButtonTooltip = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string ClearButtonToolTip
        {
            get { return this._clearButtonTooltip; }
            set { this._clearButtonTooltip = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool ClearButton
        {
            get { return this._clearButton; }
            set { this._clearButton = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string ClearButtonID
        {
            get { return this._clearButtonId; }
            set { this._clearButtonId = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string CriteriaButtonToolTip
        {
            get { return this._criteriaButtonToolTip; }
            set { this._criteriaButtonToolTip = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool ShowCriteriaOptions
        {
            get { return this._showCriteriaOptions; }
            set { this._showCriteriaOptions = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string CriteriaButtonID
        {
            get { return this._criteriaButtonID; }
            set { this._criteriaButtonID = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public Sizes Size
        {
            get { return this._size; }
            set { this._size = value; }
        }

        /// <summary>
        /// False hides the whole control with display:none while still writing all of its markup.
        /// </summary>
        public bool IsVisible
        {
            get { return this._isVisible; }
            set { this._isVisible = value; }
        }

        private string getButtonHTML(string id, string tooltip, string cssClass)
        {
            return string.Format("<a {0} class=\"{1}\" {2} href=\"javascript:;\"><span><span>...</span></span></a>",
                string.IsNullOrEmpty(id) ? "" : "id=\"" + id + "\"",
                string.IsNullOrEmpty(cssClass) ? "" : cssClass,
                string.IsNullOrEmpty(tooltip) ? "" : "title=\"" + tooltip + "\"");
        }

        /// <summary>
        /// Overrides RenderControl rather than Render, so this method alone decides the markup.
        /// Every RenderBeginTag below is matched by a RenderEndTag; adding or removing a tag means
        /// keeping that balance, or later tags nest in the wrong parent.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // Base classes are fixed; state classes and CssClass follow. For example, Disabled
            // plus CssClass "wide" gives "input-control select-box lookup-box search-box disabled
            // wide".
            List<string> bodyclasses = new List<string>();

            bodyclasses.Add("input-control");
            bodyclasses.Add("select-box");
            bodyclasses.Add("lookup-box");
            bodyclasses.Add("search-box");

            if (this.Disabled)
                bodyclasses.Add("disabled");

            if (this.ReadOnly)
                bodyclasses.Add("read-only");

            if (!string.IsNullOrEmpty(this.CssClass))
                bodyclasses.Add(this.CssClass);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, string.Join(" ", bodyclasses.ToArray()));

            if (!string.IsNullOrEmpty(this.ToolTip))
                writer.AddAttribute(HtmlTextWriterAttribute.Title, this.ToolTip);

            if (!this.IsVisible)
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");

            // Width goes on the outer div only when set, written as a unit string such as "200px".
            if (this.Width != Unit.Empty)
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, this.Width.ToString());

            // Opens the outer container; everything below nests inside it until the final
            // RenderEndTag.
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "styling-outer-wrapper");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-body styling-left");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // Top row of three empty cells that serve only as styling hooks, like the bottom row
            // further down.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-t");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-t-l");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-t-c");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-t-r");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-m");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-m-l");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            // Middle centre cell; the input and watermark live in its inner wrapper div.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-m-c styling-inner-wrapper");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-wrapper");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            // The input takes the control ID; the outer div gets no id.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ID);

            List<string> inputClasses = new List<string>();
            inputClasses.Add("input-control");
            inputClasses.Add("styling-font");
            if (this.Required)
                inputClasses.Add("required");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, string.Join(" ", inputClasses.ToArray()));

            // Serialises a one-entry dictionary, so a watermark of "Search" gives data-options
            // {"watermark":"Search"}. The serializer handles JSON quoting and AddAttribute encodes
            // the result for HTML.
            if (!string.IsNullOrEmpty(this.Watermark))
            {
                Dictionary<string, object> options = new Dictionary<string, object>();
                options["watermark"] = this.Watermark;

                JavaScriptSerializer jss = new JavaScriptSerializer();
                writer.AddAttribute("data-options", jss.Serialize(options));
            }

            if (this.Disabled)
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");

            if (!string.IsNullOrEmpty(this.Value))
                writer.AddAttribute(HtmlTextWriterAttribute.Value, this.Value);

            // Add styling from the WebControl Style
            if (!string.IsNullOrEmpty(this.Style["font-family"]))
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontFamily, this.Style["font-family"]);

            // Only these six font and text entries are copied from Style, and they go onto the
            // input rather than the outer div.
            if (!string.IsNullOrEmpty(this.Style["font-size"]))
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, this.Style["font-size"]);

            if (!string.IsNullOrEmpty(this.Style["font-weight"]))
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, this.Style["font-weight"]);

            if (!string.IsNullOrEmpty(this.Style["color"]))
                writer.AddStyleAttribute(HtmlTextWriterStyle.Color, this.Style["color"]);

            if (!string.IsNullOrEmpty(this.Style["font-style"]))
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontStyle, this.Style["font-style"]);

            if (!string.IsNullOrEmpty(this.Style["text-decoration"]))
                writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, this.Style["text-decoration"]);

            // Tab index is written even at its default, so the input renders tabindex="0" unless
            // TabIndex is set; each link gets the same value.
            writer.AddAttribute(HtmlTextWriterAttribute.Tabindex, this.TabIndex.ToString());

            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();

            // Watermark
            if (!string.IsNullOrEmpty(this.Watermark))
            {
                // The overlay div shows the watermark text encoded and starts hidden when Value is
                // non-empty.
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-watermark");
                if (!string.IsNullOrEmpty(this.Value))
                {
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(this.Watermark);
                writer.RenderEndTag();
            }

            // Closes the input wrapper, then the middle centre cell.
            writer.RenderEndTag();

            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-m-r");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            // Closes the middle row after its right cell.
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-b");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-b-l");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-b-c");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-b-r");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            writer.RenderEndTag();

            // Closes the grid body; the link strip then renders as its sibling inside the
            // styling-outer-wrapper div.
            writer.RenderEndTag();



            this.RenderButtons(writer);

            // Closes the styling-outer-wrapper div, then the outer container.
            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        /// <summary>
        /// Writes a right-hand strip holding up to three links in fixed order: the criteria
        /// dropdown only when ShowCriteriaOptions is set, then clear, then search. The clear and
        /// search links are always written.
        /// </summary>
        private void RenderButtons(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-buttons styling-right styling-inner-wrapper");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);


            if(ShowCriteriaOptions)
                this.RenderButton(writer, CriteriaButtonToolTip, "javascript:;", "criteria-button icon icon-size16 ic-dropdown", CriteriaButtonID);
            this.RenderButton(writer, ClearButtonToolTip, "javascript:;", "clear-search", ClearButtonID);

            // The search link's class is the Icon value, so Icon picks its look through CSS.
            this.RenderButton(writer, SearchButtonToolTip, "javascript:;", Icon, SearchButtonID);

            writer.RenderEndTag();
        }

        /// <summary>
        /// Builds one anchor with two nested spans around an encoded "...". Attributes are queued
        /// first because they attach to the next tag opened, which must be the anchor.
        /// </summary>
        private void RenderButton(HtmlTextWriter writer, string Tooltip, string Href, string IconClass, string ID)
        {
            List<string> cssClasses = new List<string>();

            writer.AddAttribute(HtmlTextWriterAttribute.Id, ID);

            // An empty class falls back to "ellipsis"; every link also gets "border-left-only", so
            // the clear link becomes "clear-search border-left-only".
            if (!string.IsNullOrEmpty(IconClass))
            {
                cssClasses.Add(IconClass);
            }

            else
            {
                cssClasses.Add("ellipsis");
            }

            cssClasses.Add("border-left-only");

            writer.AddAttribute(HtmlTextWriterAttribute.Class, string.Join(" ", cssClasses.ToArray()));
            writer.AddAttribute(HtmlTextWriterAttribute.Href, Href);
            // All links share the control's TabIndex with the input.
            writer.AddAttribute(HtmlTextWriterAttribute.Tabindex, this.TabIndex.ToString());


            if (!string.IsNullOrEmpty(Tooltip))
                writer.AddAttribute(HtmlTextWriterAttribute.Title, Tooltip);

            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.WriteEncodedText("...");
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }
}
