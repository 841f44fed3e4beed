/*
 * Provides a multi-line text input. Its runtime markup is a child text area plus an extender
 * control pointing at it. In design and preview states it also writes an extra text area of its
 * own after the base rendering. Text, max length, width, rows, watermark and tooltip live in
 * private fields with fixed defaults, and each instance configures its own style builder in the
 * constructor. Width falls back to 100 percent and rows to 3 when left unset.
 */
using System;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.Shared;
using System.Web.UI.WebControls;
using SourceCode.Forms.Web.Controls.Input;
using System.Web.UI.Design;
using SourceCode.Forms.Controls.Web.Utilities;
using TextAreaInput = SourceCode.Forms.Web.Controls.Input.TextArea;

namespace SourceCode.Forms.Controls.Web
{
    public class TextArea : BaseControl
    {
        private Unit _width;
        private int _rows;
        private string _text = "";
        private bool _isVisible = true;
        private long _maxLength = 0;
        /// <summary>
        /// Both width defaults are 100 percent; this one is used only by RenderControl in Design
        /// state.
        /// </summary>
        private Unit _defaultWidth = new Unit(100, UnitType.Percentage);
        private Unit _defaultRuntimeWidth = new Unit(100, UnitType.Percentage);
        /// <summary>
        /// Used whenever Rows is 0, which is also its value when never set.
        /// </summary>
        private int _defaultRows = 3;

        private string _waterMarkText = "";
        private string _toolTip = "";
        private Shared.Base.Common.WebStyleBuilder _webStyleBuilder;

        public TextArea()
        {
            // AJAX Extender requirement, needs to generate not just a TextArea control but also a bahavior which generates JS

            ControlHelper.HandleExtraPaths(this, null, new string[] { "TextAreaBehaviour:SourceCode.Forms.Controls.Web.TextArea.JS.TexAreaBehavior.js" }, null, null);

            Name = "TextArea";
            FriendlyName = "TextBox";
            StyleSheetName = "TextArea";
            // Fonts, margins, text alignment, borders, padding and background are applied by this
            // builder, while column spacing and vertical alignment are switched off.
            _webStyleBuilder = new SourceCode.Forms.Controls.Web.Shared.Base.Common.WebStyleBuilder();
            _webStyleBuilder.DoBorders = true;
            _webStyleBuilder.DoColumnSpacing = false;
            _webStyleBuilder.DoFonts = true;
            _webStyleBuilder.DoMargins = true;
            _webStyleBuilder.DoPadding = true;
            _webStyleBuilder.DoTextAlign = true;
            _webStyleBuilder.DoVerticalAlign = false;
            _webStyleBuilder.DoBackground = true;


        }
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        public long MaxLength
        {
            get
            {
                return _maxLength;
            }
            set
            {
                _maxLength = value;
            }
        }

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
        public Unit Width
        {
            get { return _width; }
            set { _width = value; }
        }
        public int Rows
        {
            get { return _rows; }
            set { _rows = value; }
        }

        public string WaterMarkText
        {
            get
            {
                return _waterMarkText;
            }
            set
            {
                _waterMarkText = value;
            }
        }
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

        public short TabIndex { get; set; }

        public string DataType { get; set; }

        public string TimeZone { get; set; }


        protected override void CreateChildControls()
        {
            //1. WMD Behavior

            TextBoxWatermarkExtender textExtnder = null;

            // The input's ID is ControlID plus "_TextArea", the same string the extender below
            // uses as TargetControlID, so the two must stay in step.
            TextAreaInput txtArea = new TextAreaInput();
            txtArea.ID = ControlID + "_TextArea";
            txtArea.Name = ControlName;
            // Text seeds both the default value and the current value.
            txtArea.DefaultValue = this._text;
            txtArea.Value = this._text;
            txtArea.Watermark = this._waterMarkText;
            txtArea.Description = _toolTip;
            txtArea.MaxLength = _maxLength;
            txtArea.Width = !this.Width.IsEmpty ? this.Width : _defaultRuntimeWidth;
            txtArea.Rows = Rows != 0 ? Rows : _defaultRows;
            txtArea.TabIndex = TabIndex;
            txtArea.IsVisible = _isVisible;
            // Disabled if either this control or its parent is disabled; read-only if either is
            // read-only.
            txtArea.Disabled = !IsParentEnabled || !IsEnabled;
            txtArea.ReadOnly = IsParentReadOnly || IsReadOnly;

            // The builder applies styles directly to the input before it is added.
            _webStyleBuilder.SetStyles(Styles, txtArea);
            this.Controls.Add(txtArea);

            TextAreaExtender txtAreaExtnder = new TextAreaExtender();
            txtAreaExtnder.ControlID = ControlID;
            txtAreaExtnder.TargetControlID = ControlID + "_TextArea";
            txtAreaExtnder.IsVisible = IsVisible;
            txtAreaExtnder.IsParentVisible = IsParentVisible;
            txtAreaExtnder.IsEnabled = IsEnabled;
            txtAreaExtnder.IsParentEnabled = IsParentEnabled;
            txtAreaExtnder.IsParentReadOnly = IsParentReadOnly;
            txtAreaExtnder.IsReadOnly = IsReadOnly;
            txtAreaExtnder.TabIndex = TabIndex;
            // The extender gets width as a string: "100%" when empty, otherwise the Unit's text
            // such as "200px".
            txtAreaExtnder.Width = this.Width.IsEmpty ? "100%" : this.Width.ToString();
            txtAreaExtnder.TimeZone = TimeZone;
            txtAreaExtnder.DataType = DataType;

            // Format XML is sent only when Styles, its default style and that style's format all
            // exist.
            if (this.Styles != null && this.Styles.DefaultStyle != null && this.Styles.DefaultStyle.Format != null)
                txtAreaExtnder.Format = this.Styles.DefaultStyle.Format.ToXml();

            this.Controls.Add(txtAreaExtnder);

            //2. Set Wartermark extender
            if (_waterMarkText != "" && textExtnder != null)
            {
                textExtnder = new TextBoxWatermarkExtender();
                textExtnder.ControlID = this.ControlID + "_Watermark";
                textExtnder.TargetControlID = this.ControlID + "_TextArea";
                textExtnder.WatermarkText = _waterMarkText;
                textExtnder.WatermarkCssClass = "watermarked";
                this.Controls.Add(textExtnder);

            }
            // The base call runs after all children have been added.
            base.CreateChildControls();

        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            // Base rendering comes first, and the extra input is written afterwards only in Design
            // or Preview.
            base.RenderControl(writer);
            if (State == ControlState.Design || State == ControlState.Preview)
            {
                TextAreaInput txtArea = new TextAreaInput();
                txtArea.ID = ControlID + "_TextArea";
                txtArea.Name = ControlName;
                txtArea.Value = this._text;
                txtArea.MaxLength = _maxLength;
                txtArea.Watermark = this.WaterMarkText;
                // Design state falls back to _defaultWidth and Preview to _defaultRuntimeWidth.
                txtArea.Width = !this.Width.IsEmpty ? this.Width : State == ControlState.Design ? _defaultWidth : _defaultRuntimeWidth;
                txtArea.Rows = Rows != 0 ? Rows : _defaultRows;
                // Preview always disables the input regardless of the enabled flags.
                if (State == ControlState.Preview)
                    txtArea.Disabled = true;
                else
                    txtArea.Disabled = !IsEnabled || !IsParentEnabled;
                if (IsReadOnly || IsParentReadOnly)
                    txtArea.CssClass += " read-only";

                // The watermark class is appended only when Text is empty and a watermark exists;
                // for example, empty Text with watermark "Notes" in Design appends " watermark"
                // and then " designtime".
                if (!string.IsNullOrEmpty(this._text))
                {
                    txtArea.Value = this._text;
                }
                else if (!string.IsNullOrEmpty(this.WaterMarkText))
                {
                    txtArea.CssClass += " watermark";
                }

                if (State == ControlState.Design)
                    txtArea.CssClass += " designtime";

                // Styles are not applied in Preview.
                if (State != ControlState.Preview)
                {
                    _webStyleBuilder.SetStyles(Styles, txtArea);
                }

                txtArea.RenderControl(writer);
                
            }
        }
    }
}
