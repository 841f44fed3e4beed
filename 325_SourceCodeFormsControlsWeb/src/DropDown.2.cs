/*
 * Produces a drop-down list for a form whose item source settings are only forwarded by this
 * class. CreateChildControls builds a hidden DropDownListInternal that carries state as data-
 * attributes and CSS classes. It then builds a DropDownExtender holding the value and display
 * templates, the association and display settings, fixed list items, watermark, width and the own
 * and parent flags, for the behaviour script registered in the constructor. In the Design and
 * DesignReadOnly states, RenderControl writes a separate watermarked list straight to the writer
 * after the base output. In each path the width falls back to 100% when none is set.
 */
using System;
using System.Collections.Generic;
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
    public class DropDown : BaseControl
    {
        /// <summary>
        /// Stays an empty Unit until Width is set. Every width choice below tests IsEmpty on it.
        /// </summary>
        private Unit _width;
        /// <summary>
        /// Both fallback widths are 100 percent. The design-time renderer picks between them by
        /// state.
        /// </summary>
        private Unit _defaultWidth = new Unit(100, UnitType.Percentage);
        private Unit _defaultRuntimeWidth = new Unit(100, UnitType.Percentage);
        private string _displayTemplate;
        private string _valueProperty;
        private string _associationSO;
        private string _associationMethod;
        private string _associatedJoinProperty;
        private string _displaySO;
        private string _displayMethod;
        private string _displayJoinProperty;
        private bool _isVisible = true;
        private string _toolTip = "";
        private bool _allowEmptySelection = true;
        private string _waterMarkText = "";
        private string _dataSourceType = "";
        private string _fixedListItems = "";
        private WebStyleBuilder _webStyleBuilder;

        /// <summary>
        /// Registers the behaviour script, sets the names and stylesheet, and prepares a style
        /// builder that applies only fonts and background.
        /// </summary>
        public DropDown()
        {
            //register client script
            ControlHelper.HandleExtraPaths(this, null, new List<string>()
                {
                    "DropDownBehaviour:SourceCode.Forms.Controls.Web.DropDown.JS.DropDownBehavior.js"
                }, null, null);

            Name = "DropDown";
            StyleSheetName = "DropDown";
            FriendlyName = "DropDown";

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

        public int FormLevelTabIndex { get; set; }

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
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public bool AllowEmptySelection
        {
            get { return _allowEmptySelection; }
            set { _allowEmptySelection = value; }
        }

        public string WaterMarkText
        {
            get { return _waterMarkText; }
            set { _waterMarkText = value; }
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

        public string DataSourceType
        {
            get { return _dataSourceType; }
            set { _dataSourceType = value; }
        }

        public string FixedListItems
        {
            get { return _fixedListItems; }
            set { _fixedListItems = value; }
        }

        public short TabIndex { get; set; }

        public string DefaultSOProperty { get; set; }

        protected override void CreateChildControls()
        {
            var _dropDownList = new DropDownListInternal();
            // The list id is ControlID plus "_DropDown".
            _dropDownList.ControlID = ControlID + "_DropDown";

            _dropDownList.CssClass = "input-control";
            // Only the Runtime state adds the "runtime" class, giving "input-control runtime";
            // other states keep "input-control".
            if (State == ControlState.Runtime)
            {
                _dropDownList.CssClass += " runtime";
            }
            _dropDownList.ToolTip = _toolTip;
            _dropDownList.Enabled = IsParentEnabled && IsEnabled;
            _dropDownList.TabIndex = TabIndex;

            // Read-only and visibility are not enforced on the server. They are written as
            // data-readonly and data-isvisible attributes, and each is added only when its
            // condition holds, so a visible, editable list carries neither.
            if (IsReadOnly || IsParentReadOnly)
            {
                _dropDownList.Attributes.Add("data-readonly", "readonly");
            }
            if (!IsVisible)
            {
                _dropDownList.Attributes.Add("data-isvisible", "false");
            }

            // The list is always emitted with display:none, whatever IsVisible is.
            _dropDownList.Style.Add("display", "none");
            //Set option to allow or not empty selection
            if (_allowEmptySelection)
            {
                _dropDownList.Attributes.Add("data-allowemptyselection", "allowemptyselection");
            }

            // Applies only the fonts and background from Styles, as set up in the constructor.
            _webStyleBuilder.SetStyles(Styles, _dropDownList);

            // Styles must hold at least one entry here. An explicit Width is written only when the
            // first style has no width. For example, 250px gives "250px" and 50% gives "50%"; any
            // unit type other than Percentage is suffixed "px". If the first style has a width, or
            // Width is empty, the inline width is "100%".
            if (string.IsNullOrEmpty(Styles[0].Width) && !Width.IsEmpty)
            {
                _dropDownList.Style.Add("width", Width.Value.ToString() + (Width.Type == UnitType.Percentage ? "%" : "px"));
            }
            else
            {
                _dropDownList.Style.Add("width", "100%");
            }
            Controls.Add(_dropDownList);

            // The extender carries the configuration and the raw own and parent flags, not the
            // combined enabled value given to the list.
            DropDownExtender extender = new DropDownExtender();
            extender.ControlID = ControlID;
            extender.TargetControlID = ControlID + "_Dropdown";
            extender.ValueProperty = _valueProperty;
            extender.DisplayTemplate = _displayTemplate;
            extender.AssociationSO = _associationSO;
            extender.AssociationMethod = _associationMethod;
            extender.AssociatedJoinProperty = _associatedJoinProperty;
            extender.DisplaySO = _displaySO;
            extender.DisplayMethod = _displayMethod;
            extender.DisplayJoinProperty = _displayJoinProperty;
            extender.IsVisible = IsVisible;
            extender.IsParentVisible = IsParentVisible;
            extender.IsEnabled = IsEnabled;
            extender.IsParentEnabled = IsParentEnabled;
            extender.AllowEmptySelection = _allowEmptySelection;
            extender.DataSourceType = _dataSourceType;
            extender.FixedListItems = _fixedListItems;
            extender.IsParentReadOnly = IsParentReadOnly;
            extender.IsReadOnly = IsReadOnly;
            extender.WaterMarkText = _waterMarkText;
            // Unit.ToString keeps the unit, so 250px is sent as "250px" and 50% as "50%". An empty
            // Width sends "100%".
            extender.Width = !(Width.IsEmpty) ? Width.ToString() : "100%";
            extender.TabIndex = TabIndex;

            extender.DefaultSOProperty = DefaultSOProperty;
            Controls.Add(extender);
            // Base child creation runs after the list and extender have been added.
            base.CreateChildControls();
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            base.RenderControl(writer);
            // Only the design states add markup. At runtime, the base call renders the list and
            // extender built in CreateChildControls.
            if ((State == ControlState.Design) || (State == ControlState.DesignReadOnly))
            {
                // The design list is built with the watermark text and rendered directly, without
                // joining Controls and without an extender.
                var _dropDownList = new DropDownListInternal(true, _waterMarkText);
                _dropDownList.ControlID = ControlID + "_Dropdown";
                // Uses _width when set. Otherwise Design takes _defaultWidth and DesignReadOnly
                // takes _defaultRuntimeWidth, and both give 100%.
                _dropDownList.Width = !(_width.IsEmpty) ? _width : (State == ControlState.Design) ? _defaultWidth : _defaultRuntimeWidth;
                // In the design view, read-only shows only as the " read-only" class, with its
                // leading space. Otherwise the class is empty.
                _dropDownList.CssClass = ((IsReadOnly == true) || (IsParentReadOnly == true)) ? " read-only" : "";
                // DesignReadOnly always disables the list. Design disables it when the control or
                // its parent is disabled.
                if (State == ControlState.DesignReadOnly)
                {
                    _dropDownList.Enabled = false;
                }
                else
                {
                    _dropDownList.Enabled = IsEnabled && IsParentEnabled;
                }

                // DesignReadOnly skips style application, so that list renders without the
                // configured fonts or background.
                if (!(State == ControlState.DesignReadOnly))
                {
                    _webStyleBuilder.SetStyles(Styles, _dropDownList);
                }
                _dropDownList.RenderControl(writer);
            }
        }
    }
}
