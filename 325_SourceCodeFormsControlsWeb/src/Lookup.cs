/*
 * Builds a lookup input for a form from three parts: a LookupBox with a button, a hidden text box
 * for the value, and a LookupExtender. The extender passes the display template, value property,
 * association value, width, tab index and the own and parent flags to the behaviour script
 * registered in the constructor. CreateChildControls adds all three as children. Their ids come
 * from ControlID with fixed suffixes that must agree between the box and the extender. In the
 * Design and DesignReadOnly states, RenderControl writes one more LookupBox straight to the writer
 * after the base output, without the hidden value box or the extender.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Utilities;

namespace SourceCode.Forms.Controls.Web
{
    public class Lookup : BaseControl
    {
        private string _displayTemplate;
        private string _valueProperty;
        private string _associationSO;
        private Unit _width;
        private WebStyleBuilder _webStyleBuilder;

        private bool _isVisible = true;
        /// <summary>
        /// Both fallback widths are 100 percent. The design-time renderer picks between them by
        /// state, and the runtime path uses only _defaultRuntimeWidth.
        /// </summary>
        Unit _defaultWidth = Unit.Percentage(100);
        Unit _defaultRuntimeWidth = new Unit(100, UnitType.Percentage);


        private string _waterMarkText = "";
        private string _toolTip = "";

        /// <summary>
        /// Registers the behaviour script and prepares a style builder that applies only fonts and
        /// background.
        /// </summary>
        public Lookup()
        {
            ControlHelper.HandleExtraPaths(this, null, new List<string>()
                {
                    "LookupBehaviour:SourceCode.Forms.Controls.Web.Lookup.JS.LookupBehavior.js"
                }, null, null);

            _webStyleBuilder = new WebStyleBuilder();
            _webStyleBuilder.DoBorders = false;
            _webStyleBuilder.DoColumnSpacing = false;
            _webStyleBuilder.DoFonts = true;
            _webStyleBuilder.DoMargins = false;
            _webStyleBuilder.DoPadding = false;
            _webStyleBuilder.DoTextAlign = false;
            _webStyleBuilder.DoVerticalAlign = false;
            _webStyleBuilder.DoBackground = true;
        }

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

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public Unit Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public string WaterMarkText
        {
            get { return _waterMarkText; }
            set { _waterMarkText = value; }
        }

        public string Tooltip
        {
            get { return _toolTip; }
            set { _toolTip = value; }
        }

        public short TabIndex { get; set; }

        protected override void CreateChildControls()
        {
            var lookupBox = new SourceCode.Forms.Web.Controls.LookupBox();
            // Ids: the box is ControlID plus "_LookupTextBox", its button "_LookupLink", and the
            // hidden value box "_LookupTextBoxValue". The extender targets the box id, so renaming
            // one means changing the others.
            lookupBox.ID = ControlID + "_LookupTextBox";
            lookupBox.ButtonID = ControlID + "_LookupLink";
            lookupBox.Name = ControlName;
            // The runtime width is _width when set, otherwise 100%.
            lookupBox.Width = !(_width.IsEmpty) ? _width : _defaultRuntimeWidth;
            lookupBox.Watermark = _waterMarkText;
            lookupBox.Description = Tooltip;
            lookupBox.IsVisible = _isVisible;
            // Read-only when the control or its parent is read-only; disabled when either one is
            // disabled.
            lookupBox.ReadOnly = IsReadOnly || IsParentReadOnly;
            lookupBox.Disabled = IsParentEnabled == false || IsEnabled == false;
            lookupBox.TabIndex = (short)TabIndex;

            // Applies only the fonts and background from Styles to the box.
            _webStyleBuilder.SetStyles(Styles, lookupBox);

            Controls.Add(lookupBox);

            // The hidden value box gets no styles or flags and sits in Controls beside the lookup
            // box.
            TextBoxInternal lookupTextBoxValue = new TextBoxInternal();
            lookupTextBoxValue.Style.Add("display", "none");
            lookupTextBoxValue.ControlID = ControlID + "_LookupTextBoxValue";
            Controls.Add(lookupTextBoxValue);

            LookupExtender lookupExtender = new LookupExtender();
            lookupExtender.IsVisible = IsVisible;
            lookupExtender.IsParentVisible = IsParentVisible;
            lookupExtender.ControlID = ControlID;
            lookupExtender.TargetControlID = ControlID + "_LookupTextBox";
            lookupExtender.DisplayTemplate = _displayTemplate;
            lookupExtender.ValueProperty = _valueProperty;
            // The association value set through AssociationSO reaches the extender as
            // SmartObjectGuid.
            lookupExtender.SmartObjectGuid = _associationSO;
            lookupExtender.IsEnabled = IsEnabled;
            lookupExtender.IsParentEnabled = IsParentEnabled;
            lookupExtender.IsParentReadOnly = IsParentReadOnly;
            lookupExtender.IsReadOnly = IsReadOnly;
            // Same fallback as the box, but sent as text: 250px becomes "250px" and an empty Width
            // becomes "100%".
            lookupExtender.Width = !(Width.IsEmpty) ? Width.ToString() : "100%";
            lookupExtender.TabIndex = TabIndex;

            Controls.Add(lookupExtender);

            // Base child creation runs after the box, the value box and the extender have been
            // added.
            base.CreateChildControls();
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            base.RenderControl(writer);

            if ((State == ControlState.Design) || (State == ControlState.DesignReadOnly))
            {
                var lookupBox = new SourceCode.Forms.Web.Controls.LookupBox();
                lookupBox.ID = ControlID + "_LookupTextBox";
                lookupBox.Name = ControlName;
                lookupBox.ButtonID = ControlID + "_LookupLink";
                // With no width set, Design uses _defaultWidth and DesignReadOnly uses
                // _defaultRuntimeWidth, so either way the box is 100% wide.
                lookupBox.Width = !(_width.IsEmpty) ? _width : (State == ControlState.Design) ? _defaultWidth : _defaultRuntimeWidth;
                lookupBox.Watermark = _waterMarkText;
                lookupBox.ReadOnly = IsReadOnly || IsParentReadOnly;
                // DesignReadOnly always disables the box. Design follows the control's and
                // parent's enabled flags.
                if (State == ControlState.DesignReadOnly)
                {
                    lookupBox.Disabled = true;
                }
                else
                {
                    lookupBox.Disabled = IsParentEnabled == false || IsEnabled == false;
                }

                // DesignReadOnly skips style application, so that box renders without the
                // configured fonts or background.
                if (!(State == ControlState.DesignReadOnly))
                {
                    _webStyleBuilder.SetStyles(Styles, lookupBox);
                }

                // Rendered directly, without joining Controls, and without tooltip, visibility or
                // tab index.
                lookupBox.RenderControl(writer);
            }
        }
    }
}
