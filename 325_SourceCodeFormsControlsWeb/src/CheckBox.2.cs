/*
 * Renders a styled checkbox inside an outer panel on a form, in one of two ways depending on the
 * control's state. At runtime, CreateChildControls builds the panel, the input checkbox and a
 * CheckBoxExtender. The extender carries the control's own and parent enabled, read-only and
 * visibility flags to the behaviour script registered in the constructor. In the Design and
 * DesignReadOnly states, RenderControl writes a separate design-time panel with a new checkbox
 * straight to the writer, after the base output. Both paths load the same SVG template resource.
 */
using System;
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
    public class CheckBox : BaseControl
    {
        /// <summary>
        /// Defaults to visible. When false, the runtime panel is hidden with display:none, but the
        /// checkbox and extender are still built and the extender is told the flag.
        /// </summary>
        private bool _isVisible = true;
        /// <summary>
        /// Label text. It can only be set from outside and is read when the children are built or
        /// the design markup is written.
        /// </summary>
        private string _text = "";
        private string _toolTip = "";
        private bool _isChecked = false;
        private WebStyleBuilder _webStyleBuilder;

        /// <summary>
        /// Registers the behaviour script as a named entry, sets the control's names, and prepares
        /// a style builder with only fonts and background switched on.
        /// </summary>
        public CheckBox()
        {
            //register client script
            ControlHelper.HandleExtraPaths(this, null, new List<string>()
                {
                    "CheckBoxBehaviour:SourceCode.Forms.Controls.Web.CheckBox.JS.CheckBoxBehavior.js"
                }, null, null);

            Name = "CheckBox";
            FriendlyName = "CheckBox";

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

        public string Text
        {
            set { _text = value; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; }
        }

        public string Tooltip
        {
            get { return _toolTip; }
            set { _toolTip = value; }
        }

        public short TabIndex { get; set; }

        protected override void CreateChildControls()
        {
            var panel = new PanelInternal();
            panel.CssClass = "checkbox-outer-panel";
            if (!IsVisible)
            {
                panel.Style.Add("display", "none");
            }
            Controls.Add(panel);

            var chk = new SourceCode.Forms.Web.Controls.Input.Checkbox();
            // The checkbox id is ControlID plus "_CheckBox", the same string the extender targets
            // below, so the two must change together.
            chk.ID = ControlID + "_CheckBox";
            chk.Name = ControlName;
            chk.Label = _text;
            chk.Description = _toolTip;
            // bool.ToString gives "True" or "False", so lowering it yields "true" or "false" as
            // the default value.
            chk.DefaultValue = IsChecked.ToString().ToLower();
            chk.Checked = IsChecked;
            // Either flag is enough: a read-only or disabled parent makes the checkbox read-only
            // or disabled even when the control's own flag is clear.
            chk.ReadOnly = IsReadOnly || IsParentReadOnly;
            chk.Disabled = IsParentEnabled == false || IsEnabled == false;
            chk.TabIndex = TabIndex;
            chk.SvgTemplate = ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.CheckBox.Resources.checkbox.svg");

            Controls.Add(chk);
            panel.Controls.Add(chk);
            // The extender gets the own and parent flags separately rather than the combined
            // values, plus the same tab index as the checkbox.
            CheckBoxExtender extender = new CheckBoxExtender();
            extender.ControlID = ControlID;
            extender.TargetControlID = ControlID + "_CheckBox";
            extender.IsVisible = IsVisible;
            extender.IsParentVisible = IsParentVisible;
            extender.IsEnabled = IsEnabled;
            extender.IsParentEnabled = IsParentEnabled;
            extender.IsParentReadOnly = IsParentReadOnly;
            extender.IsReadOnly = IsReadOnly;
            extender.TabIndex = this.TabIndex;
            Controls.Add(extender);
            // Base child creation runs only after this control's own children have been added.
            base.CreateChildControls();
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            base.RenderControl(writer);

            // Only the design states produce extra markup here. At runtime, the base call above
            // renders the children built in CreateChildControls.
            if ((State == ControlState.Design) || (State == ControlState.DesignReadOnly))
            {
                var panel = new PanelInternal();
                panel.CssClass = "checkbox-outer-panel designtime";
                Controls.Add(panel);

                var chk = new SourceCode.Forms.Web.Controls.Input.Checkbox();
                chk.Name = ControlName;
                chk.Label = _text;
                // The design-time checkbox is always shown, whatever IsVisible says, and gets no
                // id, tooltip or tab index.
                chk.IsVisible = true;
                chk.Checked = IsChecked;
                chk.ReadOnly = IsReadOnly || IsParentReadOnly;
                chk.SvgTemplate = ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.CheckBox.Resources.checkbox.svg");

                // DesignReadOnly disables the checkbox whatever its flags say. Plain Design
                // disables it only when the control or its parent is disabled.
                if (State == ControlState.DesignReadOnly)
                {
                    chk.Disabled = true;
                }
                else
                {
                    chk.Disabled = !IsEnabled || !IsParentEnabled;
                }

                panel.Controls.Add(chk);
                panel.RenderControl(writer);
            }
        }
    }
}
