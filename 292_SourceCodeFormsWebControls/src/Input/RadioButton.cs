/*
 * Renders one styled radio button as a label element wrapping a native radio input, an empty image
 * span, an SVG graphic, and optional icon and text spans. Disabled, ReadOnly and Checked are
 * echoed both as CSS classes on the label and as attributes on the input, so the label can be
 * styled from the same state the input carries. The SVG markup is read through
 * Utilities.ReadResource on first access and cached in a field. RadioButtonGroup wraps each
 * instance in its own list item.
 */
#region "Using Directives"

using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;

#endregion

namespace SourceCode.Forms.Web.Controls.Input
{
    /// <remarks />
    [DefaultProperty("Label"), ToolboxData("<{0}:RadioButton runat=server></{0}:RadioButton>")]
    public class RadioButton : Control
    {
        #region "Fields"

        private bool _disabled;
        private bool _readOnly;
        private bool _checked;
        /// <summary>
        /// Matters only when Label is empty: it then forces an empty text span to be written.
        /// </summary>
        private bool _renderLabelIfEmpty;
        /// <summary>
        /// The string fields start empty, so the checks against "" in Render skip their attributes
        /// and spans until a value is assigned.
        /// </summary>
        private String _name = String.Empty;
        private String _description = String.Empty;
        private String _value = String.Empty;
        private String _label = String.Empty;
        private String _icon = String.Empty;
        /// <summary>
        /// Empty means not yet loaded; SvgTemplate fills it on first read.
        /// </summary>
        private String _svgTemplate = String.Empty;

        #endregion

        #region "Constructors"

        /// <remarks />
        public RadioButton() { }
        /// <remarks />
        public RadioButton(string id)
        {
            ID = id;
        }
        /// <remarks />
        public RadioButton(string id, string label)
        {
            ID = id;
            Label = label;
        }
        /// <remarks />
        public RadioButton(string id, string label, string value)
        {
            ID = id;
            Label = label;
            Value = value;
        }
        /// <remarks />
        public RadioButton(string id, string label, string value, string name)
        {
            ID = id;
            Label = label;
            Value = value;
            Name = name;
        }
        /// <remarks />
        public RadioButton(string id, string label, string value, string name, bool isChecked)
        {
            ID = id;
            Label = label;
            Value = value;
            Name = name;
            Checked = isChecked;
        }
        /// <remarks />
        public RadioButton(string id, string label, string value, string name, bool isChecked, bool disabled)
        {
            ID = id;
            Label = label;
            Value = value;
            Name = name;
            Checked = isChecked;
            Disabled = disabled;
        }
        /// <remarks />
        public RadioButton(string id, string label, string value, string name, bool isChecked, bool disabled, string icon)
        {
            ID = id;
            Label = label;
            Value = value;
            Name = name;
            Checked = isChecked;
            Disabled = disabled;
            Icon = icon;
        }
        /// <remarks />
        public RadioButton(string id, string label, string value, string name, string icon)
        {
            ID = id;
            Label = label;
            Value = value;
            Name = name;
            Icon = icon;
        }

        #endregion

        #region "Properties"

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <remarks />
        [Bindable(true), DefaultValue(""), Localizable(true)]
        public String Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public String Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public String Label
        {
            get { return _label; }
            set { _label = value; }
        }

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Disabled
        {
            get { return _disabled; }
            set { _disabled = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; }
        }

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool RenderLabelIfEmpty
        {
            get { return _renderLabelIfEmpty; }
            set { _renderLabelIfEmpty = value; }
        }

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public String Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        /// <summary>
        /// Zero, the default, means no tabindex attribute is written.
        /// </summary>
        public short TabIndex { get; set; }
        /// <summary>
        /// Appended as-is, without encoding, inside the input's class attribute after the fixed
        /// classes.
        /// </summary>
        public string AdditionalInputCtrlClasses { get; set; }

        /// <summary>
        /// Loads and caches the SVG markup on first read. Because the check is IsNullOrEmpty,
        /// assigning null or "" makes the next read load the resource again. If the resource itself
        /// reads back empty, it is read again on every access.
        /// </summary>
        public string SvgTemplate
        {
            get
            {
                if (string.IsNullOrEmpty(_svgTemplate))
                {
                    _svgTemplate = Utilities.ReadResource("SourceCode.Forms.Web.Controls.Resources.radiobutton.svg");
                }

                return _svgTemplate;
            }
            set { _svgTemplate = value; }
        }

        #endregion

        #region "Render"

        /// <summary>
        /// Both Disabled and ReadOnly produce the input's disabled attribute, so a read-only button
        /// cannot be changed in the browser and, like any disabled control, is not submitted with
        /// the form. The label still gets a distinct disabled or read-only class, so the two states
        /// can be styled apart.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<label class=\"input-control radio style-aware");
            if (Icon != "")
                writer.Write(" icon-control " + HttpUtility.HtmlAttributeEncode(Icon));
            if (Disabled)
                writer.Write(" disabled");
            if (ReadOnly)
                writer.Write(" read-only");
            if (Checked)
                writer.Write(" checked");
            writer.Write("\"");
            if (Description != "")
                writer.Write(" title=\"" + HttpUtility.HtmlAttributeEncode(Description) + "\"");
            writer.Write(">");

            writer.Write("<input type=\"radio\" id=\"" + ID + "\"");

            writer.Write(" class=\"input-control sc ");
            writer.Write(AdditionalInputCtrlClasses);
            writer.Write("\"");

            if (TabIndex != 0)
                writer.Write(" tabindex=\"" + TabIndex + "\"");
            if (Disabled || ReadOnly)
                writer.Write(" disabled=\"disabled\"");
            if (Checked)
                writer.Write(" checked=\"checked\"");
            // The browser lets only one button per name be checked. When Name is empty, the name
            // attribute is left out.
            if (Name != "")
                writer.Write(" name=\"" + HttpUtility.HtmlAttributeEncode(Name) + "\"");
            writer.Write(" value=\"" + HttpUtility.HtmlAttributeEncode(Value) + "\" />");
            writer.Write("<span class=\"input-control-img\"></span>");

            // The SVG markup is written raw, unencoded, straight after the image span, so the
            // resource must be a well-formed markup fragment.
            writer.Write(SvgTemplate);

            if (Icon != "")
                writer.Write("<span class=\"input-control-icon\"></span>");
            // A non-empty Label is encoded into the text span. Otherwise an empty span is written
            // only when Label is null or RenderLabelIfEmpty is set. Example: Label "" with
            // RenderLabelIfEmpty false writes no text span at all.
            if (!String.IsNullOrEmpty(Label))
                writer.Write("<span class=\"input-control-text\">" + HttpUtility.HtmlEncode(Label) + "</span>");
            else if (Label == null || RenderLabelIfEmpty)
                writer.Write("<span class=\"input-control-text\"></span>");

            writer.Write("</label>");
        }

        #endregion
    }
}
