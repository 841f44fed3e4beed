using System;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.Services;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using SourceCode.WebDesigner.General;
using Sourcecode.WebDesigner.Designer;
using C1.Silverlight.RichTextBox;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
	public partial class ObjectListBoxControl : UserControl, IDisposable, IDragDrop, IObjectListBoxControl
	{
		public event EventHandler<C1TextChangedEventArgs> TextChanged;

		private Brush _highlightColor;
		private Brush _selectedColor;
		private bool isRequired;
		private ObjectListBox _container;
		private bool CheckBoxState;
		private bool _isDisposed;
		public bool TextBoxShown;
		public bool CollapseOndragLeave = true;

		/// <summary>
		/// OOB Constructor
		/// </summary>
		/// <param name="displayName"></param>
		/// <param name="obj"></param>
		/// <param name="id"></param>
		/// <param name="type"></param>
		/// <param name="CreateWiz"></param>
		/// <param name="enableCheckBox"></param>
		public ObjectListBoxControl(string displayName, UIElement obj, string id, string type, bool CreateWiz, bool enableCheckBox)
		{
			InitializeComponent();

			CreateControl(displayName, obj, id, type, CreateWiz, enableCheckBox);
		}

		/// <summary>
		/// Standard consructor for new objectlistboxcontrols that contains extra necessary fields for trigger generation
		/// </summary>
		/// <param name="displayName"></param>
		/// <param name="obj"></param>
		/// <param name="id"></param>
		/// <param name="type"></param>
		/// <param name="CreateWiz"></param>
		/// <param name="enableCheckBox"></param>
		/// <param name="crmType"></param>
		/// <param name="internalName"></param>
		public ObjectListBoxControl(string displayName, UIElement obj, string id, string type, bool CreateWiz, string crmType, string internalName, bool enableCheckBox, string isRequired)
		{
			InitializeComponent();

			CRMType = crmType;
			InternalName = internalName;
			DisplayName = displayName;
			// Boolean.Parse accepts only "True" or "False", ignoring case and surrounding white
			// space. A null value throws ArgumentNullException, and any other text throws
			// FormatException.
			IsRequired = Boolean.Parse(isRequired);
			MaxLength = 0;

			CreateControl(displayName, obj, id, type, CreateWiz, enableCheckBox);
		}

		/// <summary>
		/// Shows or hides the checkbox column and resizes the title column accordingly
		/// </summary>
		internal void UpdateCheckboxVisibility( bool hideCheckbox )
		{
			// The title column absorbs the checkbox column's space. Example: hidden gives 160 + 3
			// = 163, visible gives 149 + 3 = 152, an 11-pixel difference.
			if ( hideCheckbox )
			{
				grdEdit.Visibility = Visibility.Collapsed;
				grdText.MinWidth = 163;
				grdText.Width = 160 + 3;
			}
			else
			{
				grdEdit.Visibility = Visibility.Visible;
				grdText.MinWidth = 152;
				grdText.Width = 149 + 3;
			}
		}
	
		/// <summary>
		/// Will uppercase a string's first letter
		/// </summary>
		/// <param name="stringToUpper">The string to be uppercased</param>
		/// <returns>An uppercased string</returns>
		private static string UppercaseFirst(string stringToUpper)
		{
			// Null and empty both give an empty string. Only the first character is changed, so
			// "date" becomes "Date" and the rest of the string is untouched.
			if (string.IsNullOrEmpty(stringToUpper))
			{
				return string.Empty;
			}

			char[] letters = stringToUpper.ToCharArray();
			letters[0] = char.ToUpper(letters[0]);
			
			return new string(letters);
		}
		
		/// <summary>
		/// Initializes all non-designer events for the object
		/// </summary>
		/// <param name="displayName"></param>
		/// <param name="obj"></param>
		/// <param name="id"></param>
		/// <param name="type"></param>
		/// <param name="CreateWiz"></param>
		/// <param name="enableCheckBox"></param>
		private void CreateControl(string displayName, UIElement obj, string id, string type, bool CreateWiz, bool enableCheckBox)
		{
			// The CreateWiz flag is kept as isRequired. It stops chkEdit_Unchecked from hiding the
			// required-field marker, and it is separate from the IsRequired property that is
			// parsed from text.
			isRequired = CreateWiz;
			Type = type;

			// MaxWidth equals MinWidth, so the editor column is fixed at 314 pixels.
			grdControl.MinWidth = 314;
			grdControl.MaxWidth = this.grdControl.MinWidth;

			_highlightColor = new SolidColorBrush(Color.FromArgb(255, 235, 245, 215));
			_selectedColor = new SolidColorBrush(Color.FromArgb(255, 216, 237, 154));


			//sets the properties for the labels at the start of the control
			ToolTipService.SetToolTip(txtTitle, displayName + " (" + UppercaseFirst(type) + ")");
			txtTitle.Text = displayName;
			// Layout is forced so that ActualWidth reflects the new text before it is measured for
			// truncation.
			this.txtTitle.UpdateLayout();

			bool changed = false;
			// Trimming starts only at 152 pixels or more, and then cuts down to 140 or less, which
			// leaves room for the "..." added afterwards. A title between 141 and 151 pixels is
			// left untouched.
			if ( txtTitle.ActualWidth >= 144 + 8 )
			{
				while ( txtTitle.Text.Length > 0 && txtTitle.ActualWidth > 140 )
				{
					txtTitle.Text = txtTitle.Text.Substring( 0, txtTitle.Text.Length - 1 ); //chop off the last character
					changed = true;
					// Each pass needs a fresh layout, or else ActualWidth keeps the old width and
					// the loop would strip the whole string.
					this.UpdateLayout();
				}
			}

			if ( changed )
				txtTitle.Text += "...";

			#region sets the actual object
			if (obj != null)
			{
				//and sets the actual actual object
				grdControl.Children.Add(obj);
				#region Designer Events
				if ((obj is DateTimePickerControl) ||
										(obj is Sourcecode.WebDesigner.Designer.DropDownCombo) ||
										(obj is BooleanControl) ||
										(obj is CheckBoxListControl) ||
										(obj is TimePickerControl))
				{
					// Setup ToggleButton
					btnToggle.Visibility = Visibility.Visible;
					btnToggle.IsTabStop = true;
					btnToggle.ShowExpression = false;

					// The editor gives up 26 pixels for the toggle button: 314 - 26 = 288.
					grdControl.MinWidth = grdControl.MinWidth - 26;
					grdControl.MaxWidth = this.MinWidth;

					WatermarkExpressionBuilder watermarkControl = new WatermarkExpressionBuilder();

					// NOTE: In event system.lookup needs to be changed to system.string
					watermarkControl.VerticalAlignment = VerticalAlignment.Stretch;

					// Lookup and choice fields are edited as strings in the expression builder.
					if (type == "lookup" || type == "choice" || type == "multichoice")
					{
						watermarkControl.ExpressionType = "system.string";
						watermarkControl.SetParentType("system.string", true);
					}
					else
					{
						watermarkControl.ExpressionType = type;
						watermarkControl.SetParentType(type, false);
					}

					watermarkControl.LostFocus += new RoutedEventHandler(HideExpresionControlLostFocus);
					watermarkControl.MouseEnter += new MouseEventHandler(this.SetCheckBoxState);
					watermarkControl.MouseLeave += new MouseEventHandler(HideExpresionControlMouseLeave);
					watermarkControl.Visibility = Visibility.Collapsed;
					watermarkControl.KeyUp += new KeyEventHandler(HideExpresionControlKeyUp);
					// The builder is named after the field id.
					watermarkControl.Name = id;
					watermarkControl.VerticalAlignment = VerticalAlignment.Stretch;
					grdControl.Children.Add(watermarkControl);

					if (obj is DropDownCombo)
					{
						((DropDownCombo) obj).Selected += new EventHandler(HideEdit_DropDownSelectionChanged);
					}

					if (obj is BooleanControl)
					{
						((BooleanControl) obj).ValueChanged += new RoutedEventHandler(HideEdit_CheckboxCheckedChanged);
					}

					if (obj is CheckBoxListControl)
					{
						((CheckBoxListControl) obj).ValueChanged += new RoutedEventHandler(HideEdit_CheckboxCheckedChanged);
						((CheckBoxListControl) obj).LayoutRoot.Width = grdControl.MinWidth - 20 + 2;
					}

					if (obj is DateTimePickerControl)
					{
						// Date and time rows are given a fixed height of 24 + 3 = 27.
						this.Height = 24 + 3;
						((DateTimePickerControl) obj).layoutRoot.ColumnDefinitions[0].MinWidth = 118;
						((DateTimePickerControl) obj).layoutRoot.ColumnDefinitions[0].Width = new GridLength( 118 );

						((DateTimePickerControl) obj).DatePicker.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(HideEdit_DateChanged);		
						((DateTimePickerControl) obj).DatePicker.KeyDown += new KeyEventHandler(HideEdit_DateKeyDown);
					}

					if (obj is TimePickerControl)
					{
						this.Height = 24 + 3;
						((TimePickerControl) obj).TimeChanged += ObjectListBoxControl_TimeChanged;
					}
				}
				#endregion

				#region Non Designer Events
				else if (obj is WatermarkExpressionBuilder)
				{
					WatermarkExpressionBuilder textBuilder = (WatermarkExpressionBuilder) obj;
					textBuilder.KeyUp += new KeyEventHandler(HideEdit_KeyUp);
					textBuilder.TextChanged += new EventHandler<C1.Silverlight.RichTextBox.C1TextChangedEventArgs>(HideEdit_TextChanged);
					textBuilder.LostFocus += new RoutedEventHandler(HideEdit_RouteEvent);
					textBuilder.MouseLeave += new MouseEventHandler(HideEdit_RouteEvent);
					textBuilder.MouseEnter += new MouseEventHandler(this.SetCheckBoxState);

					// Makes the rich text box multiline for memo controls
					if (type.Equals("memo"))
					{
						textBuilder.txtValue.EnableMultilineExpressions(true);
						textBuilder.Height = 72;
					}
				}
				else if (obj is FriendlyUrlControl)
				{
					FriendlyUrlControl furlControl = (FriendlyUrlControl)obj;
					furlControl.txtDescription.KeyUp += new KeyEventHandler(FriendlyUrlControl_KeyUp);
					furlControl.txtUrl.KeyUp += new KeyEventHandler(FriendlyUrlControl_KeyUp);
					furlControl.LostFocus += new RoutedEventHandler(FriendlyUrlDescriptionControl_RouteEvent);
					furlControl.MouseLeave += new MouseEventHandler(FriendlyUrlDescriptionControl_RouteEvent);
					furlControl.MouseEnter += new MouseEventHandler(this.SetCheckBoxState);
				}
				#endregion
			}
			#endregion
		}

		#region General Event Handlers

		void ObjectListBoxControl_TimeChanged(object sender, EventArgs e)
		{
			// This handler is attached only when the first child is a TimePickerControl, so the
			// cast is expected to hold. Clearing the checkbox is skipped while it is disabled, so
			// a disabled checkbox keeps the state it was given.
			TimePickerControl obj = (TimePickerControl)grdControl.Children[0];
			
			if (obj.IsValid == true)
			{
				CheckBoxState = true;
				chkEdit.IsChecked = true;
			}
			else
			{
				CheckBoxState = false;
				if (chkEdit.IsEnabled == true)
				{
					chkEdit.IsChecked = false;
				}
			}
		}

		/// <summary>
		/// Handling the event when a key is pressed in the date field.
		/// </summary>
		public void HideEdit_DateKeyDown(object sender, KeyEventArgs e)
		{
			//^This had to be added because if the control was unchecked and a key was pressed the control
			//would be checked and the value set
			DateTimePickerControl obj = (DateTimePickerControl) (grdControl.Children[0]);

			if (obj.DatePicker.SelectedDate.HasValue)
			{
				CheckBoxState = true;
				chkEdit.IsChecked = true;
			}
			else
			{
				CheckBoxState = false;
				if (chkEdit.IsEnabled == true)
				{
					chkEdit.IsChecked = false;
				}
			}
		}

		/// <summary>
		/// This is used to check the control when the date is changed.
		/// </summary>
		public void HideEdit_DateChanged(object sender, SelectionChangedEventArgs e)
		{
			if (grdControl.Children[0] is DateTimePickerControl)
			{
				DateTimePickerControl obj = (DateTimePickerControl) (grdControl.Children[0]);

				if (obj.DatePicker.SelectedDate.HasValue)
				{
					chkEdit.IsChecked = true;
					CheckBoxState = true;
				}
				else
				{
					CheckBoxState = false;
					if (chkEdit.IsEnabled == true)
					{
						chkEdit.IsChecked = false;
					}
				}
			}
		}

		/// <summary>
		/// Checks the checkbox when something gets checked
		/// </summary>
		public void HideEdit_CheckboxCheckedChanged(object sender, RoutedEventArgs e)
		{
			if (grdControl.Children[0] is BooleanControl || grdControl.Children[0] is CheckBoxListControl)
			{
				chkEdit.IsChecked = true;
				CheckBoxState = true;
			}
		}

		/// <summary>
		/// Used to see if something gets checked in hte dropdown
		/// </summary>
		public void HideEdit_DropDownSelectionChanged(object sender, EventArgs e)
		{
			//this is to uncheck the checkbox when nothing is checked on the dropdown
			if (grdControl.Children[0] is DropDownCombo)
			{
				if (((DropDownCombo) grdControl.Children[0]).SelectedItemData == null)
				{
					if (chkEdit.IsEnabled == true)
					{
						chkEdit.IsChecked = false;
					}
					CheckBoxState = false;
				}
				else
				{
					CheckBoxState = true;
					chkEdit.IsChecked = true;
				}
			}
		}

		///<summary>
		///Collapses the control if nothing was entered. This changes the collape if the focus was last.
		///</summary>
		public void HideEdit_RouteEvent(Object sender, RoutedEventArgs e)
		{
			// The editor is cleared only when it is empty and was not checked when the mouse
			// entered it.
			if (((grdControl.Children[0] is WatermarkExpressionBuilder && ((WatermarkExpressionBuilder)grdControl.Children[0]).IsEmpty() ) && CheckBoxState == false) && chkEdit.IsEnabled == true )
			{
				chkEdit.IsChecked = false;
			}
		}

		/// <summary>
		/// Each time something is typed uncheck/check the checkbox if text is empty or not.
		/// </summary>
		public void HideEdit_KeyUp(object sender, KeyEventArgs e)
		{
			// Tab is ignored, so that moving focus through the row does not change the checkbox.
			if (e.Key != Key.Tab && grdControl.Children[0] is WatermarkExpressionBuilder)
			{
				if (((WatermarkExpressionBuilder)grdControl.Children[0]).IsEmpty())
				{
					if (chkEdit.IsEnabled == true)
					{
						chkEdit.IsChecked = false;
					}
				}
				else
				{
					chkEdit.IsChecked = true;
				}
			}
		}

		private void HideEdit_TextChanged(object sender, C1TextChangedEventArgs e)
		{
			EventHandler<C1TextChangedEventArgs> handler = this.TextChanged;

			if (handler != null)
			{
				// The event is raised with this row as sender rather than the inner editor.
				handler(this, e); // Hosted class's event.
			}
		}

		//*Each time expression data is changed and the control is not manually collapsed it will hide the text box again
		/// <summary>
		/// When changing anything in the control it checks to make sure something is there. 
		/// It then collaspes the control when nothing is there and the checkbox is clicked or if nothing is checked it will not expand. 
		/// </summary>
		public void HideExpresionControlKeyUp(object sender, KeyEventArgs e)
		{
			// Children[1] exists here because this handler is attached only to the expression
			// builder that CreateControl adds as the second child.
			if (grdControl.Children[1] is WatermarkExpressionBuilder)
			{
				//if nothing is in the control it collapses the control
				if (((WatermarkExpressionBuilder)grdControl.Children[1]).IsEmpty() && CollapseOndragLeave == true)
				{
					grdControl.Children[1].Visibility = Visibility.Collapsed;
					grdControl.Children[0].Visibility = Visibility.Visible;
					if (chkEdit.IsEnabled == true)
					{
						chkEdit.IsChecked = false;
					}
					btnToggle.ShowExpression = false;
				}
			
				//Checks the check box indiciting the control has something in it
				if (((WatermarkExpressionBuilder)grdControl.Children[1]).IsEmpty())
				{
					if (chkEdit.IsEnabled == true)
					{
						chkEdit.IsChecked = false;
					}
				}
				else
				{
					chkEdit.IsChecked = true;
				}
			}
		}

		/// <summary>
		/// Used to check to see if the checkbox is checked instead of using the isChecked property. 
		/// The property caused issues with indicating the checkbox was unchecked when something was checked.
		/// </summary>
		public void SetCheckBoxState(object sender, MouseEventArgs e)
		{
			if ((chkEdit.IsChecked == true))
			{
				CheckBoxState = true;
			}
			else
			{
				CheckBoxState = false;
			}
		}

		//*Everytime the mouse moves out of range of the control it will collapse the control again if nothing there
		/// <summary>
		/// Will collapse the control if the control is checked and the mouse leaves
		/// </summary>
		public void HideExpresionControlMouseLeave(object sender, MouseEventArgs e)
		{
			// The cast is unchecked. This handler is attached only to the expression builder at
			// index 1, so index 1 is that builder whenever it fires.
			if (((WatermarkExpressionBuilder)grdControl.Children[1]).IsEmpty() && CollapseOndragLeave == true)
			{
				btnToggle.ShowExpression = false;
				grdControl.Children[0].Visibility = Visibility.Visible;
				grdControl.Children[1].Visibility = Visibility.Collapsed;

				// CheckBoxState holds the checkbox value as it was when the mouse last entered the
				// editor, so a box the user checked by hand stays checked even when the editor is
				// left empty.
				if (CheckBoxState == false)
				{
					if (chkEdit.IsEnabled == true)
					{
						chkEdit.IsChecked = false;
					}
					CheckBoxState = false;
				}
			}
		}

		//*Each time expression data is changed and the control is not manually collapsed it will hide the text box again
		/// <summary>
		/// On focus lost the control will collapse if nothing checked or supposed to be expanded 
		/// </summary>
		public void HideExpresionControlLostFocus(object sender, RoutedEventArgs e)
		{
			// With CollapseOndragLeave false, set when the user opens the expression editor with
			// the toggle button, an empty editor stays open on focus loss instead of reverting to
			// the value editor.
			if ((((WatermarkExpressionBuilder)grdControl.Children[1]).IsEmpty()) && CollapseOndragLeave == true)
			{
				btnToggle.ShowExpression = false;
				grdControl.Children[0].Visibility = Visibility.Visible;
				grdControl.Children[1].Visibility = Visibility.Collapsed;

				if (CheckBoxState == false)
				{
					if (chkEdit.IsEnabled == true)
					{
						chkEdit.IsChecked = false;
					}
					CheckBoxState = false;
				}
			}
		}

		/// <summary>
		/// Will check the friendly URL for content. If there is content in any of the fields 
		/// it checks the checkbox. If not the checkbox is unchecked.
		/// </summary>
		public void FriendlyUrlControl_KeyUp(object sender, KeyEventArgs e)
		{
			if (grdControl.Children[0] is FriendlyUrlControl)
			{
				if ((((FriendlyUrlControl)grdControl.Children[0]).txtDescription.IsEmpty()) && (((FriendlyUrlControl)grdControl.Children[0]).txtUrl.IsEmpty()))
				{
					if (chkEdit.IsEnabled == true)
					{
						chkEdit.IsChecked = false;
					}
				}
				else
				{
					chkEdit.IsChecked = true;
				}
			}
		}

		/// <summary>
		/// This event will uncheck the checkbox when the control loses focus or the mouse leaves the control and 
		/// the control is empty and the checkbox is not checked.
		/// </summary>
		public void FriendlyUrlDescriptionControl_RouteEvent(Object sender, RoutedEventArgs e)
		{
			if (grdControl.Children[0] is FriendlyUrlControl)
			{
				if ((((FriendlyUrlControl)grdControl.Children[0]).txtDescription.IsEmpty()) && (((FriendlyUrlControl)grdControl.Children[0]).txtUrl.IsEmpty())
							&& CheckBoxState == false)
				{
					chkEdit.IsChecked = false;
				}
			}
		}

		public bool IsChecked()
		{
			// IsChecked is a nullable bool, and .Value throws if the checkbox is ever put in the
			// indeterminate state.
			return chkEdit.IsChecked.Value;
		}

		public string ID { get; set; }

		public object GetDefaultControl()
		{
			// The main element is always the first child 
			return this.grdControl.Children[0] as UIElement;
		}

		public object GetExpressionControl()
		{
			// The expression element is always the second child
			return this.grdControl.Children[1] as UIElement;
		}

		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}

		/// <summary>
		/// Dispose unhooks the handlers that CreateControl attached, so that the children no longer
		/// hold references back to this row. Only the DateTimePicker, DropDownCombo and expression
		/// builder children are disposed. The flag is set first, so IsDisposed reads true even if a
		/// child throws during disposal.
		/// </summary>
		public void Dispose()
		{
			_isDisposed = true;

			// Run through all the children to manually destroy each one and release them from memory
			for (int i = 0; i < grdControl.Children.Count; i++)
			{
				if (this.grdControl.Children[i] is DateTimePickerControl)
				{
					DateTimePickerControl dateTimePickerControlFound = (DateTimePickerControl)grdControl.Children[i];

					dateTimePickerControlFound.DatePicker.SelectedDateChanged -= new EventHandler<SelectionChangedEventArgs>(HideEdit_DateChanged);
					dateTimePickerControlFound.DatePicker.KeyDown -= new KeyEventHandler(HideEdit_DateKeyDown);
					dateTimePickerControlFound.Dispose();
				}
				else if (this.grdControl.Children[i] is BooleanControl)
				{
					BooleanControl booleanControlFound = (BooleanControl)grdControl.Children[i];
					booleanControlFound.ValueChanged -= new RoutedEventHandler(HideEdit_CheckboxCheckedChanged);
				}
				else if (this.grdControl.Children[i] is CheckBoxListControl)
				{
					CheckBoxListControl checkboxListControlFound = (CheckBoxListControl)grdControl.Children[i];
					checkboxListControlFound.ValueChanged -= new RoutedEventHandler(HideEdit_CheckboxCheckedChanged);
				}

				else if (this.grdControl.Children[i] is DropDownCombo)
				{
					DropDownCombo dropdownControlFound = (DropDownCombo)grdControl.Children[i];
					dropdownControlFound.Selected -= new EventHandler(HideEdit_DropDownSelectionChanged);
					dropdownControlFound.Dispose();
				}
				else if (this.grdControl.Children[i] is WatermarkExpressionBuilder)
				{
					WatermarkExpressionBuilder expControl = (WatermarkExpressionBuilder)grdControl.Children[i];
					expControl.KeyUp -= new KeyEventHandler(HideEdit_KeyUp);
					expControl.LostFocus -= new RoutedEventHandler(HideEdit_RouteEvent);
					expControl.MouseLeave -= new MouseEventHandler(HideEdit_RouteEvent);
					expControl.MouseEnter -= new MouseEventHandler(this.SetCheckBoxState);

					expControl.LostFocus -= new RoutedEventHandler(HideExpresionControlLostFocus);
					expControl.MouseLeave -= new MouseEventHandler(HideExpresionControlMouseLeave);
					expControl.KeyUp -= new KeyEventHandler(HideExpresionControlKeyUp);

					expControl.Dispose();
				}
				else if (this.grdControl.Children[i] is FriendlyUrlControl)
				{
					FriendlyUrlControl furlControl = (FriendlyUrlControl)grdControl.Children[i];
					furlControl.txtDescription.KeyUp -= new KeyEventHandler(FriendlyUrlControl_KeyUp);
					furlControl.txtUrl.KeyUp -= new KeyEventHandler(FriendlyUrlControl_KeyUp);
					furlControl.LostFocus -= new RoutedEventHandler(FriendlyUrlDescriptionControl_RouteEvent);
					furlControl.MouseLeave -= new MouseEventHandler(FriendlyUrlDescriptionControl_RouteEvent);
					furlControl.MouseEnter -= new MouseEventHandler(this.SetCheckBoxState);
				}
			}
		}

		/// <summary>
		/// Drag-over dispatches to the first child whose editor accepts the dragged data. For typed
		/// editors, a compatible context value switches the row into expression mode and forwards
		/// the drag to the builder at index 1. If required, the literal "EmptyString" rule is
		/// refused, so that a required field cannot be filled with an empty value.
		/// </summary>
		public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
			IDragDrop handled = null;

			// Run through all the children
			foreach (UIElement child in this.grdControl.Children)
			{
				if (child is WatermarkExpressionBuilder)
				{
					if (((WatermarkExpressionBuilder)child).Visibility == Visibility.Visible)
					{
						handled = ((WatermarkExpressionBuilder)child).OnDragOver(dragData, e);

						if (handled != null)
						{
							// Don't allow an empty string when required
							if (IsRequired && (dragData as ContextRuleTemplate).Name.Equals("EmptyString"))
							{
								handled = null;
								return handled;
							}

							this.chkEdit.IsChecked = true;
							return handled;
						}
					}

				}
				if (child is FriendlyUrlControl)
				{
					FriendlyUrlControl objRef = child as FriendlyUrlControl;

					//fix because the control was expanding when the user was dragging the attribute on to it
					handled = objRef.OnDragOver(dragData, e);

					if (handled != null)
					{
						if (IsRequired && (dragData as ContextRuleTemplate).Name.Equals("EmptyString"))
						{
							handled = null;
							return handled;
						}

						this.chkEdit.IsChecked = true;
						return handled;
					}
				}
				if (child is DateTimePickerControl)
				{
					DateTimePickerControl objRef = child as DateTimePickerControl;

					handled = objRef.OnDragOver(dragData, e);

					if (handled != null)
					{
						ContextRuleTemplate templateData = dragData as ContextRuleTemplate;
						//if same types or no type but datetime - change to expression
						if (string.Equals(templateData.Type, "system.datetime", StringComparison.OrdinalIgnoreCase)
							|| (!objRef.IsDateOnly
									&& string.Equals(templateData.Type, "system.timespan", StringComparison.OrdinalIgnoreCase))
							|| string.IsNullOrEmpty(templateData.Type))
						{
							this.btnToggle.ShowExpression = true;
							this.chkEdit.IsChecked = true;
							this.grdControl.Children[0].Visibility = Visibility.Collapsed;
							this.grdControl.Children[1].Visibility = Visibility.Visible;

							return ((WatermarkExpressionBuilder)(this.grdControl.Children[1])).OnDragOver(dragData, e);
						}
					}
				}
				if (child is TimePickerControl)
				{
					TimePickerControl objRef = child as TimePickerControl;

					handled = objRef.OnDragOver(dragData, e);

					ContextRuleTemplate templateData = dragData as ContextRuleTemplate;

					// ExtraData is a '|'-separated list. The seventh field, at index 6, is read
					// only when there are at least nine fields (upper bound greater than 7).
					// Otherwise timeOrDate stays empty and the drop is not treated as date-only.
					string[] DataTypeArray = templateData.ExtraData.Split('|');
					string timeOrDate = string.Empty;

					if (DataTypeArray.GetUpperBound(0) > 7)
					{
						timeOrDate = DataTypeArray[6];
					}

					// Date-only context values are refused for a time editor even when the type is
					// system.datetime.
					if (handled != null && !(timeOrDate.ToLower().Equals("date")))
					{
						if (string.Equals(templateData.Type.ToLower(), "system.timespan", StringComparison.OrdinalIgnoreCase) 
							|| string.Equals(templateData.Type.ToLower(), "system.datetime", StringComparison.OrdinalIgnoreCase)
							|| string.IsNullOrEmpty(templateData.Type.ToLower()))
						{
							this.btnToggle.ShowExpression = true;
							this.chkEdit.IsChecked = true;
							this.grdControl.Children[0].Visibility = Visibility.Collapsed;
							this.grdControl.Children[1].Visibility = Visibility.Visible;

							return ((WatermarkExpressionBuilder) (this.grdControl.Children[1])).OnDragOver(dragData, e);
						}
					}
				}
				if (child is BooleanControl)
				{
					BooleanControl objRef = child as BooleanControl;

					handled = objRef.OnDragOver(dragData, e);

					if (handled != null)
					{
						//^ADDED THE MORE CHECK BOXES TO MAKE SURE THIS DOES NOT CHANGE ONLY IF IT CAN BE CHANGED TO EXP CTRL
						if (((ContextRuleTemplate)dragData).Type.ToLower() == "system.boolean" ||
						   ((ContextRuleTemplate)dragData).Type.ToLower() == "" ||
						   ((ContextRuleTemplate)dragData).Type.ToLower() == "system.bool")
						{
							this.btnToggle.ShowExpression = true;
							this.chkEdit.IsChecked = true;
							this.grdControl.Children[0].Visibility = Visibility.Collapsed;
							this.grdControl.Children[1].Visibility = Visibility.Visible;

							return ((WatermarkExpressionBuilder) (this.grdControl.Children[1])).OnDragOver(dragData, e);
						}
					}
				}
				if (child is CheckBoxListControl)
				{
					CheckBoxListControl objRef = child as CheckBoxListControl;

					handled = objRef.OnDragOver(dragData, e);
					if (handled != null)
					{
						//^ADDED THE MORE CHECK BOXES TO MAKE SURE THIS DOES NOT CHANGE ONLY IF IT CAN BE CHANGED TO EXP CTRL
						if (((ContextRuleTemplate)dragData).Type.ToLower() == "system.string" ||
						   ((ContextRuleTemplate)dragData).Type.ToLower() == "" ||
						   child is CheckBoxListControl)
						{
							this.btnToggle.ShowExpression = true;
							this.chkEdit.IsChecked = true;
							this.grdControl.Children[0].Visibility = Visibility.Collapsed;
							this.grdControl.Children[1].Visibility = Visibility.Visible;

							return ((WatermarkExpressionBuilder) (this.grdControl.Children[1])).OnDragOver(dragData, e);
						}
					}
				}
				if (child is DropDownCombo || child is CheckBox)
				{
					// For these children, acceptance depends only on the pointer being inside this
					// row's bounds. The expression builder then receives the drag even when the
					// type test below does not switch the view.
					Point point = e.GetPosition(this);
					//If the point is within the bounds of the row then allow the drag to occur.
					if (point.X > 0 && point.X < this.ActualWidth && point.Y > 0 && point.Y <= this.ActualHeight)
					{
						handled = this;
						if (handled != null)
						{
							//^ADDED THE MORE CHECK BOXES TO MAKE SURE THIS DOES NOT CHANGE ONLY IF IT CAN BE CHANGED TO EXP CTRL
							if (((ContextRuleTemplate)dragData).Type.ToLower() == "system.boolean" ||
							   ((ContextRuleTemplate)dragData).Type.ToLower() == "" ||
							   child is DropDownCombo)
							{
								this.btnToggle.ShowExpression = true;
								this.chkEdit.IsChecked = true;
								this.grdControl.Children[0].Visibility = Visibility.Collapsed;
								this.grdControl.Children[1].Visibility = Visibility.Visible;


							}
						}
						return ((WatermarkExpressionBuilder)(this.grdControl.Children[1])).OnDragOver(dragData, e);
					}
				}
			}

			return null;
		}

		public void OnDragLeave(object dragData, MouseEventArgs e)
		{
			// Run through all the children
			foreach (UIElement child in this.grdControl.Children)
			{
				if (child is WatermarkExpressionBuilder)
				{
					((WatermarkExpressionBuilder)child).OnDragLeave(dragData, e);
					// When a drag leaves, an automatic check made in OnDragOver is undone if
					// nothing was actually placed in the builder.
					if (chkEdit.IsChecked == true)
					{
						if (((WatermarkExpressionBuilder)child).txtValue.IsEmpty())
						{
							this.chkEdit.IsChecked = false;
						}
					}
				}
			}
		}

		public void OnDrop(object dragData, MouseEventArgs e)
		{

		}
		#endregion

		#region ContextMenu Methods
		private void chkEdit_Checked(object sender, RoutedEventArgs e)
		{
			if (requiredFieldGrid.Children.Count > 0)
			{
				requiredFieldGrid.Children[0].Visibility = Visibility.Visible;
			}
		}

		private void chkEdit_Unchecked(object sender, RoutedEventArgs e)
		{
			// The required marker stays visible while the field is required. Unchecking also wipes
			// the first editor's value, so the reported value matches the checked state.
			if (requiredFieldGrid.Children.Count > 0 && !isRequired)
			{
				requiredFieldGrid.Children[0].Visibility = Visibility.Collapsed;
			}

			//When the user unchecks the control remove any text value from the control

			if (grdControl.Children[0] is WatermarkExpressionBuilder)
			{
				(grdControl.Children[0] as WatermarkExpressionBuilder).Clear();
			}

			if (grdControl.Children[0] is DateTimePickerControl)
			{
				(grdControl.Children[0] as DateTimePickerControl).ClearDate();
			}

			if (grdControl.Children[0] is CheckBoxListControl)
			{
				(grdControl.Children[0] as CheckBoxListControl).ClearValues();
			}
		}
		#endregion

		#region Controls for expression selection
		/// <summary>
		/// Opening the expression editor by hand pins it open (CollapseOndragLeave false) and marks
		/// the field as set. Closing it allows automatic collapse again, but the checkbox is left
		/// as it is.
		/// </summary>
		public void ToggleButton_Click(Object sender, RoutedEventArgs e)
		{
			if (grdControl.Children[0].Visibility == Visibility.Visible)
			{
				CollapseOndragLeave = false;
				grdControl.Children[0].Visibility = Visibility.Collapsed;
				grdControl.Children[1].Visibility = Visibility.Visible;
				chkEdit.IsChecked = true;
				TextBoxShown = true;
			}
			else
			{
				CollapseOndragLeave = true;
				grdControl.Children[0].Visibility = Visibility.Visible;
				grdControl.Children[1].Visibility = Visibility.Collapsed;
				TextBoxShown = false;
			}
		}
		#endregion

		#region Instance Properties
		private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
		{
			// The hover highlight is skipped on a selected row, so that it does not overwrite the
			// selected colour.
			if (this.Container.IsSelectable && !this.IsSelected)
			{
				rectHighlight.Fill = _highlightColor;
			}
		}

		private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
		{
			if (this.Container.IsSelectable && !this.IsSelected)
			{
				rectHighlight.Fill = new SolidColorBrush(Colors.Transparent);
			}
		}

		private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (this.Container.IsSelectable)
			{
				this.IsSelected = true;
				this.Container.Select(this);
			}
		}

		/// <summary>
		/// The owning list box is found by walking up Parent links and is then cached. Until the
		/// row is in the tree, this returns null, and the mouse handlers that use it would throw.
		/// </summary>
		public ObjectListBox Container
		{
			get
			{
				if (_container == null)
				{
					DependencyObject obj = this.Parent;

					while (obj is FrameworkElement)
					{
						if (obj is ObjectListBox)
						{
							_container = (ObjectListBox)obj;
							break;
						}

						obj = ((FrameworkElement)obj).Parent;
					}
				}

				return _container;
			}
		}

		public string CRMType { get; set; }

		public string Type { get; set; }

		public string InternalName { get; set; }

		public string DisplayName { get; set; }

		public bool IsRequired { get; set; }

		public int MaxLength { get; set; }

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;

				if (value)
				{
					rectHighlight.Fill = _selectedColor;
				}
				else
				{
					rectHighlight.Fill = new SolidColorBrush(Colors.Transparent);
				}
			}
		}
		private bool _isSelected;

		/// <summary>
		/// Retrieves the value from the text box as well as if the checkbox has been checked or not.
		/// This will only work with control objects, no looking at more complex systems.
		/// </summary>
		/// <returns>ValueAndChecked which includes the value and if it has been checked or not</returns>
		public ValueAndChecked Value
		{
			get
			{
				ValueAndChecked returnValue = new ValueAndChecked();

				if (GetDefaultControl() != null)
				{
					object controlTypeToCheck = GetDefaultControl();

					if ((controlTypeToCheck is BooleanControl))
					{
						BooleanControl tempBool = (BooleanControl)controlTypeToCheck;

						if (chkEdit.IsChecked == true)
						{
							returnValue.Checked = true;
						}
						else
						{
							returnValue.Checked = false;
						}

						if (((WatermarkExpressionBuilder)this.GetExpressionControl()).Visibility == Visibility.Visible)
						{
							returnValue.Value = ((WatermarkExpressionBuilder)this.GetExpressionControl()).GetXml();
						}
						else
						{
							returnValue.Value = tempBool.Value.ToString();
						}
					}

					#region returns the control's Value
					else if (controlTypeToCheck is DropDownCombo)
					{
						DropDownCombo tempDrop = (DropDownCombo)controlTypeToCheck;

						if (chkEdit.IsChecked == true)
						{
							returnValue.Checked = true;
						}
						else
						{
							returnValue.Checked = false;
						}

						if (((WatermarkExpressionBuilder)this.GetExpressionControl()).Visibility == Visibility.Visible)
						{
							returnValue.Value = ((WatermarkExpressionBuilder)this.GetExpressionControl()).GetXml();
						}
						else
						{
							if (tempDrop.SelectedItemData != null)
							{
								returnValue.Value = tempDrop.SelectedItemData.ToString();
							}
						}
					}
					else if (controlTypeToCheck is DateTimePickerControl)
					{
						if (chkEdit.IsChecked == true)
						{
							returnValue.Checked = true;
						}
						else
						{
							returnValue.Checked = false;
						}

						DateTimePickerControl tempDateTimePicker = (DateTimePickerControl)controlTypeToCheck;

						if (((WatermarkExpressionBuilder)this.GetExpressionControl()).Visibility == Visibility.Visible)
						{
							returnValue.Value = ((WatermarkExpressionBuilder)this.GetExpressionControl()).GetXml();
						}
						else
						{
							// DateTime.MinValue is treated as "no date" and is reported as an
							// empty string.
							if (tempDateTimePicker.SelectedDate == DateTime.MinValue)
							{
								returnValue.Value = string.Empty;
							}
							else
							{
								returnValue.Value = tempDateTimePicker.SelectedDate.ToString();
							}
						}
					}
					else if (controlTypeToCheck is TimePickerControl)
					{
						if (chkEdit.IsChecked == true)
						{
							returnValue.Checked = true;
						}
						else
						{
							returnValue.Checked = false;
						}

						TimePickerControl tempTimePicker = (TimePickerControl)controlTypeToCheck;

						if (((WatermarkExpressionBuilder)this.GetExpressionControl()).Visibility == Visibility.Visible)
						{
							returnValue.Value = ((WatermarkExpressionBuilder)this.GetExpressionControl()).GetXml();
						}
						else
						{
							returnValue.Value = tempTimePicker.SelectedTime.ToString();
						}
					}
					else if (controlTypeToCheck is WatermarkExpressionBuilder)
					{
						if (chkEdit.IsChecked == true)
						{
							returnValue.Checked = true;
						}
						else
						{
							returnValue.Checked = false;
						}

						WatermarkExpressionBuilder tempControl = (WatermarkExpressionBuilder)controlTypeToCheck;

						if (tempControl.IsEmpty() == false)
						{
							returnValue.Value = tempControl.GetXml();
						}
						else
						{
							returnValue.Value = string.Empty;
						}
					}
					else if (controlTypeToCheck is FriendlyUrlControl)
					{
						if (chkEdit.IsChecked == true)
						{
							returnValue.Checked = true;
						}
						else
						{
							returnValue.Checked = false;
						}

						FriendlyUrlControl tempControl = (FriendlyUrlControl)controlTypeToCheck;

						// Only the URL field decides emptiness here. A description entered without
						// a URL is reported as empty.
						if (tempControl.txtUrl.IsEmpty() == false)
						{
							returnValue.Value = tempControl.GetFriendlyUrl();
						}
						else
						{
							returnValue.Value = string.Empty;
						}
					}
					#endregion
				}

				return returnValue;
			}
		}
		#endregion
	}
}
