/*
 * Renders a multi-select list of checkboxes. In design-time and preview states, RenderControl
 * draws a static panel of checkboxes and arranges them into stacks of StackCapacity. Those
 * checkboxes come from FixedListItems (a JSON array or XML text) when DataSourceType is "static",
 * and are three placeholder options otherwise. In other states RenderControl only writes a hidden
 * div holding the checkbox SVG. CreateChildControls adds a TextArea panel and a
 * MultiSelectCheckBoxExtender that receives nearly every configuration property; the behaviour
 * script is registered in the constructor. The checkbox list is built on first access and cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Web.Controls.Input;
using SourceCode.Forms.Web.Controls.Static;
using SourceCode.Forms.Controls.Web.Properties;
using SourceCode.Forms.Utilities;
using SourceCode.Xml;

namespace SourceCode.Forms.Controls.Web
{
    public class MultiSelectCheckBox : BaseControl
    {
        /// <summary>
        /// Shared style builder. The constructor enables only fonts, background and height.
        /// RenderControl turns more flags on before styling the design-time inner panel, and those
        /// flag changes stay on this instance for any later call, including CreateChildControls.
        /// </summary>
        private readonly WebStyleBuilder _webStyleBuilder;

        private string _associatedJoinProperty;
        private string _associationMethod;
        private string _associationSO;
        /// <summary>
        /// Cache filled on the first read of Checkboxes; null until then.
        /// </summary>
        private IList<Checkbox> _checkboxes;

        /// <summary>
        /// The empty default is not "static", so GetCheckboxes takes the placeholder path. Setting
        /// this to null would make the Equals call in GetCheckboxes throw.
        /// </summary>
        private string _dataSourceType = "";
        private string _displayJoinProperty;
        private string _displayMethod;
        private string _displaySO;
        private string _displayTemplate;
        private string _fixedListItems = "";
        private Unit _height;
        private bool _isBorderless = false;
        private bool _isComposite = false;
        private bool _isVisible = true;
        private string _toolTip = "";
        private string _valueProperty;
        private string _waterMarkText = "";
        private Unit _width;

        /// <summary>
        /// Fallback width used whenever Width has not been set.
        /// </summary>
        private Unit _defaultWidth = Unit.Percentage(100);

        public MultiSelectCheckBox()
        {
            // Registers the client behaviour script by its embedded resource name.
            ControlHelper.HandleExtraPaths(this, null, new[]
            {
                "MultiSelectCheckBoxBehaviour:SourceCode.Forms.Controls.Web.MultiSelectCheckBox.JS.MultiSelectCheckBoxBehaviour.js"
            }, null, null);

            _webStyleBuilder = new WebStyleBuilder
            {
                // All the skin-able things.
                DoBorders = false,
                DoColumnSpacing = false,
                DoFonts = true,
                DoMargins = false,
                DoPadding = false,
                DoTextAlign = false,
                DoVerticalAlign = false,
                DoBackground = true,
                DoHeight = true
            };

            // StackCapacity must stay at least 1, because CreateLayout divides by it and zero
            // throws DivideByZeroException.
            StackCapacity = 1;
        }

        /// <summary>
        /// Built once on first access. Later changes to DataSourceType, FixedListItems, State or
        /// the enabled flags do not rebuild the list.
        /// </summary>
        public IList<Checkbox> Checkboxes
        {
            get
            {
                if (_checkboxes == null)
                {
                    _checkboxes = GetCheckboxes();
                }

                return _checkboxes;
            }
        }

        public string AssociatedJoinProperty
        {
            get { return _associatedJoinProperty; }
            set { _associatedJoinProperty = value; }
        }

        public string AssociationMethod
        {
            get { return _associationMethod; }
            set { _associationMethod = value; }
        }

        public string AssociationSO
        {
            get { return _associationSO; }
            set { _associationSO = value; }
        }

        public string DataSourceType
        {
            get { return _dataSourceType; }
            set { _dataSourceType = value; }
        }

        public string DefaultSOProperty { get; set; }

        public string DisplayJoinProperty
        {
            get { return _displayJoinProperty; }
            set { _displayJoinProperty = value; }
        }

        public string DisplayMethod
        {
            get { return _displayMethod; }
            set { _displayMethod = value; }
        }

        public string DisplaySO
        {
            get { return _displaySO; }
            set { _displaySO = value; }
        }

        public string DisplayTemplate
        {
            get { return _displayTemplate; }
            set { _displayTemplate = value; }
        }

        public string FixedListItems
        {
            get { return _fixedListItems; }
            set { _fixedListItems = value; }
        }

        public short TabIndex { get; set; }

        public Unit Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public bool IsBorderless
        {
            get { return _isBorderless; }
            set { _isBorderless = value; }
        }

        public bool IsComposite
        {
            get { return _isComposite; }
            set { _isComposite = value; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public string Tooltip
        {
            get { return _toolTip; }
            set { _toolTip = value; }
        }

        public string ValueProperty
        {
            get { return _valueProperty; }
            set { _valueProperty = value; }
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

        /// <summary>
        /// Chooses between the two arrangements in CreateLayout. True groups consecutive checkboxes
        /// into each stack; false interleaves them across stacks.
        /// </summary>
        public bool IsHorizontal { get; set; } = false;

        public int StackCapacity { get; set; } = 1;

        /// <summary>
        /// The ID is the given name plus "_checkBoxItem". The checkbox is disabled in preview, or
        /// when the control or its parent is disabled, or when IsVisible is false. The SVG resource
        /// is read again for every checkbox created.
        /// </summary>
        private Checkbox CreateCheckbox(string name, string displayName, bool isChecked = false)
        {
            var svg = ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.CheckBox.Resources.checkbox.svg");
            
            return new Checkbox
            {
                ID = $"{name}_checkBoxItem",
                Label = displayName,
                Checked = isChecked,
                Disabled = this.State == ControlState.Preview || !this.IsParentEnabled || !this.IsEnabled || !this.IsVisible,
                SvgTemplate = svg
            };
        }

        private IList<Checkbox> GetCheckboxes()
        {
            var checkboxes = new List<Checkbox>();

            // The comparison with "static" ignores case, so "Static" and "STATIC" also use the
            // design-time item list.
            if (DataSourceType.Equals("static", StringComparison.InvariantCultureIgnoreCase))
            {
                // Use design time values.
                if (!string.IsNullOrEmpty(FixedListItems))
                {
                    var parsed = true;
                    List<StaticItem> staticItems = null;
                    // Only text that begins with "[" is tried as JSON; anything else goes straight
                    // to XML reading.
                    if (FixedListItems.StartsWith("["))
                    {
                        var serializer = new JavaScriptSerializer();
                        // Only ArgumentException from malformed JSON is caught, and it switches to
                        // the XML path below; other exceptions propagate.
                        try
                        {
                            staticItems = serializer.Deserialize<List<StaticItem>>(this.FixedListItems);
                        }
                        catch (ArgumentException)
                        {
                            parsed = false;
                        }

                        if (parsed)
                        {
                            foreach (var staticItem in staticItems)
                            {
                                // A new GUID per item keeps checkbox IDs unique. Only Display is
                                // used, and every item starts unchecked.
                                checkboxes.Add(CreateCheckbox(Guid.NewGuid().ToString(), staticItem.Display));
                            }
                        }
                    }
                    else
                    {
                        parsed = false;
                    }

                    if (!parsed)
                    {
                        // Every text node becomes a checkbox, whatever element holds it. For
                        // example, "<items><item>A</item><item>B</item></items>" yields two
                        // checkboxes labelled A and B.
                        using (var strReader = new StringReader(FixedListItems))
                        using (var reader = strReader.CreateXmlReader())
                        {
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Text)
                                {
                                    checkboxes.Add(CreateCheckbox(Guid.NewGuid().ToString(), reader.Value));
                                }
                            }
                        }
                    }
                }

            }
            else
            {

                // Use dummy values.
                checkboxes = Enumerable.Range(1, 3)
                    .Select((i) => CreateCheckbox($"option{i}", Properties.MultiSelectCheckBox.ResourceManager.GetString($"DummyOption{i}PreviewText") ?? $"Option {i}"))
                    .ToList();
            }

            return checkboxes;
        }

        private void CreateLayout(PanelInternal panel)
        {
            // Ceiling division. With 7 checkboxes and capacity 3, 7/3 = 2 and the remainder 1 adds
            // one more set, giving 3 sets.
            int totalSets = Checkboxes.Count / StackCapacity + (Checkboxes.Count % StackCapacity == 0 ? 0 : 1);

            var layout = new Panel
            {
                CssClass = "stack-container",
            };

            // Should each new set of checkboxes appear in a horizontal line
            Func<IEnumerable<IEnumerable<Checkbox>>> horizontalLayoutFunction = () =>
            {
                // Produces StackCapacity groups, each taking the item at the same position from
                // every set. For 7 items at capacity 3, group 0 holds items 0, 3, 6, group 1 holds
                // 1, 4, and group 2 holds 2, 5. ElementAtOrDefault returns null past the end, and
                // the Where drops those nulls.
                return Enumerable.Range(0, StackCapacity) // Loop count of capacity.
                    .Select(index => Enumerable.Range(0, totalSets) // Loop total sets
                        .Select(set => Checkboxes.ElementAtOrDefault(set * StackCapacity + index))
                        .Where(item => item != null));
            };

            // Should each new set of checkboxes appear in a vertical line
            Func<IEnumerable<IEnumerable<Checkbox>>> verticalLayoutFunction = () =>
            {
                // Produces totalSets consecutive chunks. For 7 items at capacity 3, these are
                // [0,1,2], [3,4,5] and [6].
                return Enumerable.Range(0, totalSets) // Loop total sets
                    .Select(set => Checkboxes.Skip(set * StackCapacity).Take(StackCapacity));
            };

            // True selects the consecutive-chunk function and false the interleaving one. Both
            // read the cached Checkboxes list.
            Func<IEnumerable<IEnumerable<Checkbox>>> func = IsHorizontal
                ? verticalLayoutFunction
                : horizontalLayoutFunction;

            // Create stacked checkbox groups
            func()
                .Select((set) =>
                {
                    // Create set and push checkboxes
                    Panel stack = new Panel
                    {
                        CssClass = "stack"
                    };
                    // Each checkbox is wrapped in its own list-item panel whose tooltip is the
                    // checkbox label.
                    foreach (Checkbox checkbox in set)
                    {
                        Panel item = new Panel
                        {
                            CssClass = "multi-select-box-list-item",
                            ToolTip = checkbox.Label
                        };
                        item.Controls.Add(checkbox);
                        stack.Controls.Add(item);
                    }
                    return stack;
                })
                .ToList()
                .ForEach(layout.Controls.Add);

            // Push layout on panel
            panel.Controls.Add(layout);
        }

        /// <summary>
        /// Base output is written first. Then either the design-time or preview panel is rendered,
        /// or, in other states, only the hidden SVG holder is written.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            base.RenderControl(writer);

            if (State == ControlState.DesignTime || State == ControlState.Preview)
            {
                var panel = new PanelInternal();
                panel.ControlID = ControlID + "_MultiSelectPanel";
                panel.CssClass = "multi-select-outer-panel designtime";
                // An unset width falls back to 100%.
                panel.Width = !_width.IsEmpty ? _width : _defaultWidth;
                panel.HorizontalAlign = HorizontalAlign.Left;

                var innerPanel = new PanelInternal();
                innerPanel.CssClass = "multi-select-inner-panel designtime";
                panel.Controls.Add(innerPanel);

                if (!_height.IsEmpty)
                {
                    panel.Height = Height;
                }

                // Preview skips skin styling entirely, so the inner panel gets no builder styles
                // in that state.
                if (State != ControlState.Preview)
                {
                    // Enables borders, margins, padding and text alignment on top of the
                    // constructor settings.
                    _webStyleBuilder.DoBorders = true;
                    _webStyleBuilder.DoBackground = true;
                    _webStyleBuilder.DoMargins = true;
                    _webStyleBuilder.DoPadding = true;
                    _webStyleBuilder.DoTextAlign = true;
                    _webStyleBuilder.DoColumnSpacing = false;
                    _webStyleBuilder.DoFonts = true;
                    _webStyleBuilder.DoVerticalAlign = false;
                    _webStyleBuilder.DoHeight = true;

                    _webStyleBuilder.SetStyles(Styles, innerPanel);
                }

                if (_isBorderless)
                {
                    panel.CssClass += " borderless";
                }

                // Read-only on the control or on its parent adds the same marker class.
                if (this.IsReadOnly || this.IsParentReadOnly)
                {
                    panel.CssClass += " read-only";
                }

                // Runs after styling. This is usually the first read of Checkboxes, so it builds
                // the checkbox list.
                this.CreateLayout(innerPanel);

                // Uses the same preview and enabled tests as CreateCheckbox, minus visibility, so
                // the panel marker matches the disabled checkboxes.
                if (this.State == ControlState.Preview || !this.IsParentEnabled || !this.IsEnabled)
                {
                    panel.CssClass += " disabled-attachment";
                }

                panel.RenderControl(writer);
            }
            else
            {
                // Write User SVG Icon to DOM
                var svg = ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.CheckBox.Resources.checkbox.svg");
                // A zero-size hidden div carries the SVG markup under a class name, so the markup
                // is in the page without being visible.
                var script = $"<div style=\"display:none;width:0px;height:0px;\" class=\"style-aware-checkbox-svg\">{svg}</div>";
                writer.Write(script);
            }
        }

        /// <summary>
        /// Builds the input panel and the extender, which carries this control's configuration.
        /// </summary>
        protected override void CreateChildControls()
        {
            var panel = new SourceCode.Forms.Web.Controls.Input.TextArea();

            panel.ID = ControlID + "_MultiSelectPanel";
            panel.IsBorderless = _isBorderless;
            panel.CssClass += " control-group-container";
            panel.TabIndex = this.TabIndex;

            // Writes the default into _width itself, so the Width property reports 100% after this
            // call.
            if (_width.IsEmpty)
            {
                _width = _defaultWidth;
            }

            if (!_height.IsEmpty)
            {
                panel.Height = _height;
            }

            panel.Width = _width;
            panel.IsVisible = _isVisible;
            // The panel is disabled if either this control or its parent is disabled.
            panel.Disabled = !IsParentEnabled || !IsEnabled;
            panel.Description = _toolTip;
            panel.Watermark = _waterMarkText;


            Controls.Add(panel);

            // Applies the builder using the styles stored under the null key.
            _webStyleBuilder.SetStyleAndDimensions(Styles[null]);

            // TargetControlID must match the panel ID assigned above, or the extender will not
            // find its target. The "100%" width fallback here does not apply once _width has been
            // defaulted above.
            var extender = new MultiSelectCheckBoxExtender
            {
                IsVisible = this.IsVisible,
                IsParentVisible = this.IsParentVisible,
                ControlID = ControlID,
                TargetControlID = ControlID + "_MultiSelectPanel",
                DisplayTemplate = _displayTemplate,
                ValueProperty = _valueProperty,
                AssociationSO = _associationSO,
                IsComposite = _isComposite,
                AssociationMethod = _associationMethod,
                AssociatedJoinProperty = _associatedJoinProperty,
                DisplaySO = _displaySO,
                DisplayMethod = _displayMethod,
                DisplayJoinProperty = _displayJoinProperty,
                IsReadOnly = IsReadOnly,
                IsParentReadOnly = IsParentReadOnly,
                DefaultSOProperty = DefaultSOProperty,
                Height = Height.ToString(),
                Width = !Width.IsEmpty ? Width.ToString() : "100%",
                IsEnabled = IsEnabled,
                IsParentEnabled = this.IsParentEnabled,
                IsBorderless = _isBorderless,
                WaterMarkText = _waterMarkText,
                DataSourceType = _dataSourceType,
                FixedListItems = _fixedListItems,
                TabIndex = this.TabIndex,
                Tooltip = _toolTip,
                IsHorizontal = this.IsHorizontal,
                StackCapacity = this.StackCapacity
            };

            // The extender is added after the panel, so it follows its target in the child
            // controls.
            Controls.Add(extender);

            // The base implementation runs last, after both children have been added.
            base.CreateChildControls();
        }
    }
}
