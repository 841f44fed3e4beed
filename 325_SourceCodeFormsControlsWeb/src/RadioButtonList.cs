/*
 * Renders a group of radio buttons for a form. Its items come from a static list string or, for
 * any other data source type, from three placeholder options. The static string is read as a JSON
 * array of items with a Display field, or as XML whose text nodes are the labels. In design time
 * or read-only state RenderControl draws the buttons itself inside nested panels, in stacks of
 * StackCapacity items; in any other state it writes only a hidden SVG template.
 * CreateChildControls adds a TextArea and a RadioButtonListExtender that targets it through the
 * shared "_MultiSelectPanel" ID, copying the control's settings onto the extender.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using SourceCode.Forms.Controls.Web.DataContext;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;
using Panel = System.Web.UI.WebControls.Panel;
// The input radio button under its own name: this namespace holds the form's RadioButton control.
using InputRadioButton = SourceCode.Forms.Web.Controls.Input.RadioButton;

namespace SourceCode.Forms.Controls.Web
{
	public class RadioButtonList : BaseControl
	{
		#region Constructors

		public RadioButtonList()
		{
			// Names the client behaviour script resource; the same script is declared on
			// RadioButtonListExtender.
			ControlHelper.HandleExtraPaths(this, null, new[]
			{
				"RadioButtonListBehaviour:SourceCode.Forms.Controls.Web.RadioButtonList.JS.RadioButtonListBehaviour.js"
			});
			// Starts with only fonts, background and height enabled; RenderControl turns more
			// flags on in design time, and this instance keeps those changes.
			_webStyleBuilder = new WebStyleBuilder()
			{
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
			// One item per stack by default; CreateLayout divides by this value, so it must stay
			// above zero.
			StackCapacity = 1;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Built from the current DataSourceType and FixedListItems on first read and cached in
		/// _radioButtons, so changing those properties afterwards does not rebuild the list.
		/// </summary>
		public IList<InputRadioButton> RadioButtons
		{
			get
			{
				if (_radioButtons == null)
				{
					_radioButtons = GetRadioButtons();
				}
				return _radioButtons;
			}
		}

		public string AssociatedJoinProperty
		{
			get
			{
				return _associatedJoinProperty;
			}
			set
			{
				_associatedJoinProperty = value;
			}
		}


		public string AssociationMethod
		{
			get
			{
				return _associationMethod;
			}
			set
			{
				_associationMethod = value;
			}
		}


		public string AssociationSO
		{
			get
			{
				return _associationSO;
			}
			set
			{
				_associationSO = value;
			}
		}

		public string DataSourceType
		{
			get
			{
				return _dataSourceType;
			}
			set
			{
				_dataSourceType = value;
			}
		}

		public string DisplayJoinProperty
		{
			get
			{
				return _displayJoinProperty;
			}
			set
			{
				_displayJoinProperty = value;
			}
		}

		public string DisplayMethod
		{
			get
			{
				return _displayMethod;
			}
			set
			{
				_displayMethod = value;
			}
		}

		public string DisplaySO
		{
			get
			{
				return _displaySO;
			}
			set
			{
				_displaySO = value;
			}
		}

		public string DisplayTemplate
		{
			get
			{
				return _displayTemplate;
			}
			set
			{
				_displayTemplate = value;
			}
		}

		public string FixedListItems
		{
			get
			{
				return _fixedListItems;
			}
			set
			{
				_fixedListItems = value;
			}
		}

		public Unit Height
		{
			get
			{
				return _height;
			}
			set
			{
				_height = value;
			}
		}

		public bool IsBorderless
		{
			get
			{
				return _isBorderless;
			}
			set
			{
				_isBorderless = value;
			}
		}

		public bool IsHorizontal
		{
			get
			{
				return _isHorizontal;
			}
			set
			{
				_isHorizontal = value;
			}
		}


		public bool IsComposite
		{
			get
			{
				return _isComposite;
			}
			set
			{
				_isComposite = value;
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

		public string ValueProperty
		{
			get
			{
				return _valueProperty;
			}
			set
			{
				_valueProperty = value;
			}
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

		public Unit Width
		{
			get
			{
				return _width;
			}
			set
			{
				_width = value;
			}
		}

		public short TabIndex
		{
			get;
			set;
		}


		public string DefaultSOProperty
		{
			get;
			set;
		}

		/// <summary>
		/// Items per stack in CreateLayout; also copied to the extender, where it is sent as
		/// _stackCapacity.
		/// </summary>
		public int StackCapacity { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Splits RadioButtons into stacks inside a "stack-container radio" panel, wrapping each
		/// button in its own item panel whose tooltip is the button label. totalSets is the count
		/// divided by StackCapacity, rounded up: 5 buttons with capacity 2 give 5 / 2 = 2, plus 1
		/// for the remainder, so 3.
		/// </summary>
		private void CreateLayout(PanelInternal panel)
		{
			var totalSets = RadioButtons.Count / StackCapacity + (RadioButtons.Count % StackCapacity == 0 ? 0 : 1);
			var container = new Panel {CssClass = "stack-container radio"};
			// Vertical layout: StackCapacity stacks, where stack i holds items i, i +
			// StackCapacity, i + 2 * StackCapacity and so on. ElementAtOrDefault yields null past
			// the end, and those nulls are dropped. With 5 items and capacity 2 this gives stacks
			// {0, 2, 4} and {1, 3}.
			Func<IEnumerable<IEnumerable<InputRadioButton>>> layout1 = () => Enumerable.Range(0, StackCapacity).Select(index => Enumerable.Range(0, totalSets).Select(set => RadioButtons.ElementAtOrDefault(set * StackCapacity + index)).Where(item => item != null));
			// Horizontal layout: totalSets stacks of consecutive items, so 5 items with capacity 2
			// give {0, 1}, {2, 3} and {4}.
			Func<IEnumerable<IEnumerable<InputRadioButton>>> layout2 = () => Enumerable.Range(0, totalSets).Select(set => RadioButtons.Skip(set * StackCapacity).Take(StackCapacity));
			(IsHorizontal ? layout2.Invoke() : layout1.Invoke()).Select(set =>
			{
				// Each set becomes one "stack" panel; the chain is turned into a list before
				// ForEach adds the stacks to the container.
				var stack = new Panel { CssClass = "stack" };
				foreach (var item in set)
				{
					var itemAsColumn = new Panel { CssClass = "multi-select-box-list-item", ToolTip = item.Label };
					itemAsColumn.Controls.Add(item);
					stack.Controls.Add(itemAsColumn);
				}
				return stack;
			}).ToList().ForEach(container.Controls.Add);

			panel.Controls.Add(container);
		}

		/// <summary>
		/// Every button of this control gets the same Name, built from ControlID, so the browser
		/// treats them as one group where only one can be checked. A button is disabled when the
		/// state is ReadOnly, or when the control or its parent is disabled, or when the control is
		/// not visible. The SVG template resource is read again for each button.
		/// </summary>
		private InputRadioButton CreateRadioButton(string name, string displayName, bool isChecked = false)
		{
			var radioButtonSVG = ControlHelper.ReadResource($"{typeof(RadioButtonList).Namespace}.RadioButton.Resources.radiobutton.svg");

			var rd = new InputRadioButton()
			{
				ID = $"{name}_radioButtonItem",
				Name = $"{ControlID}_radioButtonGroup",
				Label = displayName,
				Checked = isChecked,
				RenderLabelIfEmpty = true,
				Disabled = !(State != ControlState.ReadOnly && IsParentEnabled && IsEnabled && IsVisible) || !IsParentEnabled,
				SvgTemplate = radioButtonSVG
			};
			return rd;
		}

		/// <summary>
		/// A static data source is matched case-insensitively. A value starting with "[" is first
		/// read as a JSON list of StaticItem; if that parse throws ArgumentException, or the value
		/// does not start with "[", it is read as XML. Any other data source type, including the
		/// default empty string, gives three placeholder options labelled from resources, falling
		/// back to "Option 1" to "Option 3". A static source with an empty FixedListItems yields an
		/// empty list.
		/// </summary>
		private IList<InputRadioButton> GetRadioButtons()
		{
			var list = new List<InputRadioButton>();
			if (DataSourceType.Equals("static", StringComparison.InvariantCultureIgnoreCase))
			{
				if (!string.IsNullOrEmpty(FixedListItems))
				{
					// Stays true only when the JSON parse succeeds; false sends the value to the
					// XML reader below.
					var xmlNode = true;
					List<StaticItem> items = null;
					if (FixedListItems.StartsWith("["))
					{
						var serializer = new JavaScriptSerializer();
						try

						{
							items = serializer.Deserialize<List<StaticItem>>(FixedListItems);

						}
						catch (ArgumentException)
						{
							xmlNode = false;
						}
						if (xmlNode)
						{
							foreach (var item in items)
							{
								// A new GUID per item keeps the button IDs distinct; only the
								// Display text of each item is used.
								list.Add(CreateRadioButton(Guid.NewGuid().ToString(), item.Display));
							}
						}
					}
					else
					{
						xmlNode = false;
					}
					if (!xmlNode)
					{
						using (var stringReader = new StringReader(FixedListItems))
						{
							using (var reader = XmlHelper.CreateXmlReader(stringReader))
							{
								while (reader.Read())
								{
									// Every text node, at any depth and under any element name,
									// becomes one button, in document order.
									if (reader.NodeType == XmlNodeType.Text)
									{
										list.Add(CreateRadioButton(Guid.NewGuid().ToString(), reader.Value));
									}
								}
							}
						}
					}
				}
			}
			else
			{
				//Design time experience
				list = new[] { 1, 2, 3 }.Select(i => CreateRadioButton($"option{i}", Properties.MultiSelectCheckBox.ResourceManager.GetString($"DummyOption{i}PreviewText") ?? $"Option {i}")).ToList();
			}

			return list;
		}

		/// <summary>
		/// Base output is written first. Design time and read-only state build an outer and an
		/// inner panel and fill the inner one through CreateLayout, where RadioButtons is first
		/// built if nothing read it earlier. Any other state writes only the radio SVG inside a
		/// hidden div with class "style-aware-radio-svg", and no buttons are rendered on the
		/// server.
		/// </summary>
		public override void RenderControl(HtmlTextWriter writer)
		{
			base.RenderControl(writer);
			if (State == ControlState.DesignTime || State == ControlState.ReadOnly)
			{
				var panel = new PanelInternal();
				panel.ControlID = $"{ControlID}_MultiSelectPanel";
				panel.CssClass = $"multi-select-outer-panel designtime";
				// Falls back to 100% width when none was set.
				panel.Width = !_width.IsEmpty ? _width : _defaultWidth;
				panel.HorizontalAlign = HorizontalAlign.Left;

				var innerPanel = new PanelInternal();
				innerPanel.CssClass = $"multi-select-inner-panel designtime";

				panel.Controls.Add(innerPanel);

				if (!_height.IsEmpty)
				{
					panel.Height = Height;
				}


				// Only design time reaches here; read-only state applies no styles to the inner
				// panel.
				if (State != ControlState.ReadOnly)
				{
					// These flags change the shared builder, so they stay set for any later use of
					// it.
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
					panel.CssClass = $"{panel.CssClass} borderless";
				}

				if (IsReadOnly || IsParentReadOnly)
				{
					panel.CssClass = $"{panel.CssClass} read-only";
				}

				CreateLayout(innerPanel);

				// Class names accumulate on the outer panel, e.g. "multi-select-outer-panel
				// designtime borderless read-only disabled-attachment" when every condition holds.
				if (State == ControlState.ReadOnly || !IsEnabled)
				{
					panel.CssClass = $"{panel.CssClass} disabled-attachment";
				}

				panel.RenderControl(writer);
			}
			else
			{
				var svgStatic = ControlHelper.ReadResource($"{typeof(RadioButtonList).Namespace}.RadioButton.Resources.radiobutton.svg");
				var svgStatic2 =
					$"<div style=\"display:none;width:0px;height:0px;\" class=\"style-aware-radio-svg\">{svgStatic}</div>";
				writer.Write(svgStatic2);
			}
		}

		/// <summary>
		/// Adds the TextArea first and the extender second; the extender's TargetControlID must
		/// equal the TextArea ID "{ControlID}_MultiSelectPanel" for the two to match.
		/// </summary>
		protected override void CreateChildControls()
		{
			var textBox = new SourceCode.Forms.Web.Controls.Input.TextArea();
			textBox.ID = $"{ControlID}_MultiSelectPanel";
			textBox.IsBorderless = _isBorderless;
			textBox.CssClass = $"{textBox.CssClass} control-group-container";
			textBox.TabIndex = TabIndex;


			// Stores the 100% default back into _width, so the Width handed to the extender below
			// is not empty after this point.
			if (_width.IsEmpty)
			{
				_width = _defaultWidth;

			}


			if (!_height.IsEmpty)
			{
				textBox.Height = _height;
			}

			textBox.Width = _width;
			textBox.IsVisible = _isVisible;

			// Disabled when either this control or its parent is disabled; unlike the buttons,
			// visibility and read-only state do not count here.
			textBox.Disabled = !IsParentEnabled || !IsEnabled;
			textBox.Description = _toolTip;
			textBox.Watermark = _waterMarkText;

			Controls.Add(textBox);

			_webStyleBuilder.SetStyleAndDimensions(Styles[null]);

			// Every setting is copied as it stands now; changes made to this control after this
			// call do not reach the extender.
			var radioButtonListExtender = new RadioButtonListExtender();
			radioButtonListExtender.IsVisible = IsVisible;
			radioButtonListExtender.IsParentVisible = IsParentVisible;

			radioButtonListExtender.ControlID = ControlID;
			radioButtonListExtender.TargetControlID = $"{ControlID}_MultiSelectPanel";
			radioButtonListExtender.DisplayTemplate = _displayTemplate;
			radioButtonListExtender.ValueProperty = _valueProperty;
			radioButtonListExtender.AssociationSO = _associationSO;
			radioButtonListExtender.IsComposite = _isComposite;
			radioButtonListExtender.AssociationMethod = _associationMethod;
			radioButtonListExtender.AssociatedJoinProperty = _associatedJoinProperty;
			radioButtonListExtender.DisplaySO = _displaySO;
			radioButtonListExtender.DisplayMethod = _displayMethod;
			radioButtonListExtender.DisplayJoinProperty = _displayJoinProperty;
			radioButtonListExtender.IsParentReadOnly = IsParentReadOnly;
			radioButtonListExtender.IsReadOnly = IsReadOnly;
			radioButtonListExtender.DefaultSOProperty = DefaultSOProperty;
			radioButtonListExtender.Height = Height.ToString();
			radioButtonListExtender.Width = !Width.IsEmpty ? Width.ToString() : "100%";
			radioButtonListExtender.IsEnabled = IsEnabled;
			radioButtonListExtender.IsParentEnabled = IsParentEnabled;
			radioButtonListExtender.IsBorderless = _isBorderless;
			radioButtonListExtender.WaterMarkText = _waterMarkText;
			radioButtonListExtender.DataSourceType = _dataSourceType;
			radioButtonListExtender.FixedListItems = _fixedListItems;
			radioButtonListExtender.TabIndex = TabIndex;
			radioButtonListExtender.Tooltip = _toolTip;
			radioButtonListExtender.IsHorizontal = _isHorizontal;
			radioButtonListExtender.StackCapacity = StackCapacity;

			Controls.Add(radioButtonListExtender);

			// Base handling runs after both child controls are added.
			base.CreateChildControls();
		}

		#endregion

		/// <summary>
		/// Empty means non-static, so GetRadioButtons produces the placeholder options until this
		/// is set to "static".
		/// </summary>
		private string _dataSourceType = "";

		private Unit _defaultWidth = Unit.Percentage(100D);

		private string _fixedListItems = "";

		private bool _isBorderless = false;

		private bool _isHorizontal = false;

		private bool _isComposite = false;

		private bool _isVisible = true;

		/// <summary>
		/// Cache behind RadioButtons; null until first read.
		/// </summary>
		private IList<InputRadioButton> _radioButtons;

		private string _toolTip = "";

		private string _waterMarkText = "";
		private string _associatedJoinProperty;

		private string _associationMethod;

		private string _associationSO;

		private string _displayJoinProperty;

		private string _displayMethod;

		private string _displaySO;

		private string _displayTemplate;

		private Unit _height;

		private string _valueProperty;

		private WebStyleBuilder _webStyleBuilder;

		private Unit _width;
	}
}
