/*
 * Renders a styled check box as hand-written HTML. A label wrapper carries state classes, Angular
 * hooks and data attributes. Inside it come the native input, an empty image span, an SVG
 * template, an optional icon span and the label text. Every setting is a plain property that is
 * read only when Render runs, so properties can be set in any order beforehand. Extra input
 * attributes come from AdditionalAttributes child controls, and CheckboxGroup renders its Checkbox
 * children as list items through their own Render.
 */
using System.Web;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls.Input
{
    [DefaultProperty("Label"), ToolboxData("<{0}:Checkbox runat=server></{0}:Checkbox>")]
    public class Checkbox : Control
    {
        #region Variables
        /// <summary>
        /// Backing fields start as empty strings or false, except _isVisible and
        /// _isVisibleDesignTime, which start true. An unconfigured check box therefore renders
        /// visible, with only the always-written data-defaultValue and value attributes.
        /// </summary>
        private bool _disabled = false;
        private bool _checked = false;
        private bool _readOnly = false;
        private string _label = "";
        private string _value = "";
        private string _defaultValue = "";
        private string _name = "";
        private string _description = "";
        private string _icon = "";
        private bool _isVisible = true;
        private string _additionalCssClass = "";
        private bool _isVisibleDesignTime = true;

        /// <summary>
        /// Empty means the template has not been supplied or loaded yet; the SvgTemplate getter
        /// fills it from the embedded resource when it is first read.
        /// </summary>
        private string _svgTemplate = "";
        #endregion

        #region Constructors
        public Checkbox() { }

        /// <summary>
        /// Each overload assigns through the public setters, so constructing with arguments gives
        /// the same result as setting those properties after the parameterless constructor.
        /// </summary>
        public Checkbox(string id)
        {
            this.ID = id;
        }

        public Checkbox(string id, string label)
        {
            this.ID = id;
            this.Label = label;
        }

        public Checkbox(string id, string label, string value)
        {
            this.ID = id;
            this.Label = label;
            this.Value = value;
        }

        public Checkbox(string id, string label, string value, bool isChecked)
        {
            this.ID = id;
            this.Label = label;
            this.Value = value;
            this.Checked = isChecked;
        }

        public Checkbox(string id, string label, string value, bool isChecked, bool disabled)
        {
            this.ID = id;
            this.Label = label;
            this.Value = value;
            this.Checked = isChecked;
            this.Disabled = disabled;
        }
        #endregion

        #region Properties

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Label {
            get {
                return this._label;
            }
            set {
                this._label = value;
            }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Value {
            get {
                return this._value;
            }
            set {
                this._value = value;
            }
        }

        /// <summary>
        /// Written only as the data-defaultValue attribute on the label wrapper; it does not change
        /// Value or Checked.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string DefaultValue {
            get {
                return this._defaultValue;
            }
            set {
                this._defaultValue = value;
            }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Name {
            get {
                return this._name;
            }
            set {
                this._name = value;
            }
        }

        /// <summary>
        /// The text a screen reader gives for the check box (the form check box, 325), written as data-accessibilitytext.
        /// </summary>
        public string AccessibilityText { get; set; }

        [Bindable(true), DefaultValue(""), Localizable(true)]
        public string Description {
            get {
                return this._description;
            }
            set {
                this._description = value;
            }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Disabled {
            get {
                return this._disabled;
            }
            set {
                this._disabled = value;
            }
        }

        /// <summary>
        /// Rendered two ways: as a read-only class on the label and as disabled="disabled" on the
        /// input, the same input attribute that Disabled produces.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool ReadOnly {
            get {
                return this._readOnly;
            }
            set {
                this._readOnly = value;
            }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Checked {
            get {
                return this._checked;
            }
            set {
                this._checked = value;
            }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Icon {
            get {
                return this._icon;
            }
            set {
                this._icon = value;
            }
        }

        /// <summary>
        /// False adds an inline display:none to the label. IsVisibleDesignTime false instead adds
        /// an invisible class, and the two are independent.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool IsVisible {
            get {
                return this._isVisible;
            }
            set {
                this._isVisible = value;
            }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool IsVisibleDesignTime {
            get {
                return this._isVisibleDesignTime;
            }
            set {
                this._isVisibleDesignTime = value;
            }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string AdditionalCssClass {
            get {
                return this._additionalCssClass;
            }
            set {
                this._additionalCssClass = value;
            }
        }

        /// <summary>
        /// Returns the raw ID with no naming-container prefix, matching the id that Render writes
        /// on the input.
        /// </summary>
        public override string ClientID {
            get {
                return this.ID;
            }
        }

        /// <summary>
        /// Zero, the default for short, means Render writes no tabindex attribute at all.
        /// </summary>
        public short TabIndex {
            get;
            set;
        }

        /// <summary>
        /// When set, this is written as data-ng-model on the input, and also drives the label's
        /// data-ng-class unless AngularClass is set.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string AngularModel {
            get;
            set;
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string AngularClass {
            get;
            set;
        }

        [Bindable(true), Category("Appearance"), DefaultValue(false)]
        public bool AddAngularWidgetInitDirective {
            get;
            set;
        }

        /// <summary>
        /// True only adds an extra sc class to the input's class list.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(false)]
        public bool SkipCreateChecks
        {
            get;
            set;
        }

        public string SvgTemplate
        {
            get
            {
                // The resource is read whenever the field is null or empty. A non-empty value
                // assigned through the setter is therefore kept, while assigning empty makes the
                // next read load the resource again.
                if (string.IsNullOrEmpty(_svgTemplate))
                    _svgTemplate = Utilities.ReadResource("SourceCode.Forms.Web.Controls.Resources.checkbox.svg");

                return _svgTemplate;
            }
            set
            {
                _svgTemplate = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the whole control as one string stream instead of using child controls. The only
        /// children consulted are AdditionalAttributes containers, whose entries become extra
        /// attributes on the input.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // State classes are appended in a fixed order. For example, Disabled and Checked with
            // AdditionalCssClass "wide" give class="input-control checkbox style-aware disabled
            // checked wide".
            writer.Write("<label class=\"input-control checkbox style-aware");
            if (this.Icon != "") writer.Write(" icon-control " + this.Icon);
            if (this.Disabled == true) writer.Write(" disabled");
            if (this.Checked == true) writer.Write(" checked");
            if (this.ReadOnly == true) writer.Write(" read-only");
            if (this.AdditionalCssClass != "") writer.Write(" " + this.AdditionalCssClass);
            if (IsVisibleDesignTime == false) writer.Write(" invisible");
            writer.Write("\"");
            // AngularClass takes precedence. Only when it is null or empty does AngularModel
            // produce a generated expression: for AngularModel "vm.ok" the output is
            // data-ng-class="{ checked :vm.ok }".
            if (!string.IsNullOrEmpty(this.AngularClass))
                writer.Write(" data-ng-class=\"" + HttpUtility.HtmlAttributeEncode(this.AngularClass) + "\"");
            else if (!string.IsNullOrEmpty(this.AngularModel))
                writer.Write(" data-ng-class=\"{ checked :" + HttpUtility.HtmlAttributeEncode(this.AngularModel) + " }\"");
            if (AddAngularWidgetInitDirective)
                writer.Write(" data-init-sf-checkbox=\"\"");
            if (this.IsVisible == false) writer.Write(" style=\"display:none;\"");
            if (this.Description != "") writer.Write(" title=\"" + HttpUtility.HtmlAttributeEncode(this.Description) + "\"");
            if (!string.IsNullOrEmpty(this.AccessibilityText)) writer.Write(" data-accessibilitytext=\"" + HttpUtility.HtmlAttributeEncode(this.AccessibilityText) + "\"");
            // Always written, even when DefaultValue is empty, and it closes the label's opening
            // tag.
            writer.Write(" data-defaultValue=\"" + HttpUtility.HtmlAttributeEncode(this.DefaultValue) + "\">");

            // The input's id is the encoded ID, not a naming-container-prefixed id, consistent
            // with the ClientID override.
            writer.Write("<input type=\"checkbox\" id=\"" + HttpUtility.HtmlAttributeEncode(this.ID) + "\"");
            writer.Write(" class=\"input-control");
            if (SkipCreateChecks == true) writer.Write(" sc");
            writer.Write("\"");
            if (this.TabIndex != 0) writer.Write(" tabindex=\"" + this.TabIndex + "\"");
            if (!string.IsNullOrEmpty(this.AngularModel))
                writer.Write(" data-ng-model=\"" + HttpUtility.HtmlAttributeEncode(this.AngularModel) + "\"");

            // Only direct children of type AdditionalAttributes are searched, and within them only
            // AdditionalAttribute controls. Any other child controls are skipped and never
            // rendered. Names and values are attribute-encoded and written before the disabled,
            // checked, name and value attributes.
            foreach (Control c in Controls)
            {
                if (c is AdditionalAttributes)
                {
                    foreach (Control aa in c.Controls)
                    {
                        if (aa is AdditionalAttribute)
                        {
                            AdditionalAttribute r = (AdditionalAttribute)aa;
                            writer.Write(" ");
                            writer.Write(HttpUtility.HtmlAttributeEncode(r.Name));
                            writer.Write("=\"");
                            writer.Write(HttpUtility.HtmlAttributeEncode(r.Value));
                            writer.Write("\"");
                        }
                    }
                }
            }

            // Disabled and ReadOnly both disable the native input. The label classes written
            // earlier are what distinguish the two states.
            if (this.Disabled == true || this.ReadOnly == true) writer.Write(" disabled=\"disabled\"");
            if (this.Checked == true) writer.Write(" checked=\"checked\"");
            // Name is compared with empty rather than checked for null, so only an empty Name
            // suppresses the name attribute.
            if (this.Name != "") writer.Write(" name=\"" + HttpUtility.HtmlAttributeEncode(this.Name) + "\"");
            // The value attribute is always written, encoded, and self-closes the input.
            writer.Write(" value=\"" + HttpUtility.HtmlAttributeEncode(this.Value) + "\" />");

            writer.Write("<span class=\"input-control-img\"></span>");

            // The SVG markup is written as is, without encoding, directly after the image span.
            writer.Write(this.SvgTemplate);
            
            if (this.Icon != "") writer.Write("<span class=\"input-control-icon\"></span>");
            // Only a null Label skips the text span; an empty Label still writes an empty
            // input-control-text span. The text is HTML-encoded.
            if (this.Label != null) writer.Write("<span class=\"input-control-text\">" + HttpUtility.HtmlEncode(this.Label)  + "</span>");
            writer.Write("</label>");
        }
        #endregion
    }

    [DefaultProperty("Label"), ToolboxData("<{0}:CheckboxGroup runat=server></{0}:CheckboxGroup>")]
    public class CheckboxGroup : Control
    {
        #region Variables
        /// <summary>
        /// Backs Collapsed; true adds a collapsed class to the list.
        /// </summary>
        private bool _collapsedList = false;
        private string _label = "";
        #endregion

        #region Constructors
        public CheckboxGroup() { }

        public CheckboxGroup(string id)
        {
            this.ID = id;
        }

        public CheckboxGroup(string id, string label)
        {
            this.ID = id;
            this.Label = label;
        }

        public CheckboxGroup(string id, string label, bool isCollapsed)
        {
            this.ID = id;
            this.Label = label;
            this.Collapsed = isCollapsed;
        }
        #endregion

        #region Properties

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Label {
            get {
                return this._label;
            }
            set {
                this._label = value;
            }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Collapsed {
            get {
                return this._collapsedList;
            }
            set {
                this._collapsedList = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Renders a ul whose class adds collapsed when set. Each child that is a Checkbox is
        /// wrapped in its own li and rendered through RenderControl. Children of any other type are
        /// not output.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<ul class=\"input-control-group checkbox");
            if (this.Collapsed == true) writer.Write(" collapsed");
            writer.Write("\"");
            // The ID is written without encoding and without any naming-container prefix.
            if (this.ID != "") writer.Write(" id=\"" + this.ID + "\"");
            writer.Write(">");

            foreach (Control c in this.Controls)
            {
                if (c is Checkbox)
                {
                    writer.Write("<li>");
                    c.RenderControl(writer);
                    writer.Write("</li>");
                }
            }

            writer.Write("</ul>");
        }
        #endregion
    }
}
