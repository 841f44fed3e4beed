/*
 * Shows a list value as a label. CreateChildControls adds that label, a hidden drop-down list and
 * a ListDisplayExtender that carries the association and display settings together with
 * visibility, enabled state, wrapping and width. In Design and View states RenderControl writes
 * the base output and then a separate label showing Text, or the control name in brackets when
 * Text is empty. Label classes follow the same rules in both paths: "Label" or "LabelWrap" by
 * WrapText, plus "disabled" when the control or its parent is disabled.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.Shared.RenderSupportControls;
using System.Collections.Generic;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web
{
    public class ListDisplay : BaseControl
    {
        #region Member Variables

        /// <summary>
        /// These string settings are only passed to the extender; this class does not read them
        /// otherwise.
        /// </summary>
        private string _displayTemplate;
        private string _valueProperty;
        private string _associationSO;
        private string _associationMethod;
        private string _associatedJoinProperty;
        private string _displaySO;
        private string _displayMethod;
        private string _displayJoinProperty;
        private WebStyleBuilder _webStyleBuilder;
        private Unit _width;
        private string _text = "";
        private bool _isVisible = true;
        private bool _wrapText = false;
        /// <summary>
        /// When false, the design and view preview HTML-encodes Text before showing it.
        /// </summary>
        private bool _literalVal = true;
        private string _toolTip = "";
        #endregion

        #region Constructors

        public ListDisplay()
            : base()
        {
            // Registers the client behaviour script under the "ListDisplayBehaviour" key.
            ControlHelper.HandleExtraPaths(this, null, new List<string>() { "ListDisplayBehaviour:SourceCode.Forms.Controls.Web.ListDisplay.JS.ListDisplayBehaviour.js" });
            
            // "DataLabel" becomes the label's base class only when ApplyStyle is set.
            StyleSheetName = "DataLabel";

            _webStyleBuilder = new WebStyleBuilder();
            _webStyleBuilder.DoBorders = true;
            _webStyleBuilder.DoColumnSpacing = false;
            _webStyleBuilder.DoFonts = true;
            _webStyleBuilder.DoMargins = false;
            _webStyleBuilder.DoPadding = true;
            _webStyleBuilder.DoTextAlign = true;
            _webStyleBuilder.DoVerticalAlign = false;
            _webStyleBuilder.DoBackground = true;
        }

        #endregion
        #region Public Properties

        public string DisplayTemplate
        {
            get { return _displayTemplate; }
            set { _displayTemplate = value; }
        }

        public string ValueProperty
        {
            get { return _valueProperty; }
            set { _valueProperty = value; }
        }

        public string AssociationSO
        {
            get { return _associationSO; }
            set { _associationSO = value; }
        }

        public string AssociationMethod
        {
            get { return _associationMethod; }
            set { _associationMethod = value; }
        }

        public string AssociatedJoinProperty
        {
            get { return _associatedJoinProperty; }
            set { _associatedJoinProperty = value; }
        }

        public string DisplaySO
        {
            get { return _displaySO; }
            set { _displaySO = value; }
        }

        public string DisplayMethod
        {
            get { return _displayMethod; }
            set { _displayMethod = value; }
        }

        public string DisplayJoinProperty
        {
            get { return _displayJoinProperty; }
            set { _displayJoinProperty = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public bool WrapText
        {
            get { return _wrapText; }
            set { _wrapText = value; }
        }

        public bool LiteralVal
        {
            get { return _literalVal; }
            set { _literalVal = value; }
        }

        public Unit Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public string Tooltip
        {
            get { return _toolTip; }
            set { _toolTip = value; }
        }
        #endregion

        #region Protected Methods
        protected override void CreateChildControls()
        {
            LabelInternal labelinternalhidden = new LabelInternal();
            labelinternalhidden.ControlID = this.ControlID + "_ListDisplay";
            // Without ApplyStyle the class starts null, and appending below gives, for example, "
            // Label".
            labelinternalhidden.CssClass = this.ApplyStyle ? this.StyleSheetName : null;
            labelinternalhidden.ToolTip = this._toolTip;
            LiteralVal = LiteralVal;
            if (!Width.IsEmpty)
                labelinternalhidden.Width = Width;
            if (!WrapText)
                labelinternalhidden.CssClass += " Label";
            else
                labelinternalhidden.CssClass += " LabelWrap";

            _webStyleBuilder.SetStyles(Styles, labelinternalhidden);

            // A hidden label still gets added to Controls, only with display:none.
            if (!this.IsEnabled || !this.IsParentEnabled)
                labelinternalhidden.CssClass += " disabled";
            if (!this.IsVisible)
                labelinternalhidden.Style.Add("display", "none");

            this.Controls.Add(labelinternalhidden);

            // The drop-down is always hidden; the extender is configured alongside it.
            DropDownListInternal dropdownlistinternalhidden = new DropDownListInternal();
            dropdownlistinternalhidden.ControlID = this.ControlID + "_ListDisplayHiddenDropDown";
            dropdownlistinternalhidden.Style.Add("display", "none");
            dropdownlistinternalhidden.CssClass += " list-display";

            this.Controls.Add(dropdownlistinternalhidden);

            ListDisplayExtender listDisplayExtender = new ListDisplayExtender();
            listDisplayExtender.ControlID = this.ControlID;
            // Targets the label through the same "_ListDisplay" suffix used for its ControlID.
            listDisplayExtender.TargetControlID = this.ControlID + "_ListDisplay";
            listDisplayExtender.ValueProperty = _valueProperty;
            listDisplayExtender.DisplayTemplate = _displayTemplate;
            listDisplayExtender.AssociationSO = _associationSO;
            listDisplayExtender.AssociationMethod = _associationMethod;
            listDisplayExtender.AssociatedJoinProperty = _associatedJoinProperty;
            listDisplayExtender.DisplaySO = _displaySO;
            listDisplayExtender.DisplayMethod = _displayMethod;
            listDisplayExtender.DisplayJoinProperty = _displayJoinProperty;
            listDisplayExtender.IsVisible = this.IsVisible;
            listDisplayExtender.IsParentVisible = this.IsParentVisible;
            listDisplayExtender.IsEnabled = this.IsEnabled;
            listDisplayExtender.IsParentEnabled = this.IsParentEnabled;
            listDisplayExtender.WrapText = this.WrapText;
            // An empty Width becomes an empty string here.
            listDisplayExtender.Width = this.Width.ToString();
            // True exactly when the label has no tooltip text.
            listDisplayExtender.ValueToolTip = string.IsNullOrEmpty(labelinternalhidden.ToolTip);
            listDisplayExtender.LiteralVal = LiteralVal;

            this.Controls.Add(listDisplayExtender);

            base.CreateChildControls();
        }

        #endregion
        #region Protected Methods

        public override void RenderControl(HtmlTextWriter writer)
        {
            base.RenderControl(writer);

            if (State == ControlState.Design || State == ControlState.View)
            {
                LabelInternal labelinternalhidden = new LabelInternal();
                labelinternalhidden.ControlID = this.ControlID + "_ListDisplay";
                
                // The encoded value is stored back into _text, so Text returns the encoded form
                // afterwards.
                if (!LiteralVal)
                    _text = this.Context.Server.HtmlEncode(_text);

                // Empty text shows a bracketed placeholder, so a control named "List1" previews as
                // "[List1]".
                labelinternalhidden.Text = (_text == "" ? "[" + ControlName + "]" : _text);

                // View state always adds the disabled class; other states add it only when the
                // control or its parent is disabled.
                if (State == ControlState.View || (!this.IsEnabled || !this.IsParentEnabled))
                    labelinternalhidden.CssClass += " disabled";

                if (!WrapText)
                    labelinternalhidden.CssClass += " Label";
                else
                    labelinternalhidden.CssClass += " LabelWrap";

                // Style settings are not applied to the preview in View state.
                if (State != ControlState.View)
                    _webStyleBuilder.SetStyles(Styles, labelinternalhidden);


                labelinternalhidden.RenderControl(writer);
            }
        }
        #endregion

    }
}
