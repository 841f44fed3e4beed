/*
 * Edits a single ContextRule as a row with three parts: a left field slot, an operator combo and a
 * right compare value. The compare value can be typed text, a date, a lookup option or a dropped
 * template. Templates arrive by drag and drop. OnDragOver hit-tests and type-checks the drag, then
 * stores the accepted slot in _dropTarget, and OnDrop reads that slot to fill the rule. Typed
 * text, combo picks and date picks are written straight into the shared rule, and the rule's
 * PropertyChanged for Value is fed back into the text box. Templates that carry plugin XML open a
 * plugin through MainApplicationControl.ShowPlugin, and OnPluginFinished applies or undoes the
 * result using the _isLeft and _isPluginNew flags. After almost every change, CheckForDate and
 * CheckWatermarks run to keep the date picker and hint texts consistent with the rule.
 */
using static Sourcecode.WebDesigner.Designer.MainApplication;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Collections.Generic;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using System.Windows.Browser;
using Sourcecode.WebDesigner.Designer.OperatorIcons;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Markup;

namespace Sourcecode.WebDesigner.Designer
{
  public partial class NewContextRuleControl : UserControl, IDisposable, IDragDrop
  {
    /// <summary>
    /// The rule being edited, passed in by the owner. Every edit writes straight into it. It is set
    /// to null by Dispose, so no handler may run after that.
    /// </summary>
    private ContextRule _contextRule;
    /// <summary>
    /// Maps the operator label shown in the combo to its OperatorClass. SetOperators clears and
    /// rebuilds it for each field type.
    /// </summary>
    private Dictionary<String, OperatorClass> _operators;
    /// <summary>
    /// The compare box's original foreground, captured before any drop turns it white. It is used
    /// to restore the colour when a dropped value is removed.
    /// </summary>
    private Color _oldColor;
    /// <summary>
    /// The owning control. It is only used when it is a NewOutcomeRulesWizardControl, for delayed
    /// focus and for refreshing buttons.
    /// </summary>
    private object _parent;
    private bool _isDisposed = false;
    /// <summary>
    /// Set by OnDragOver to FieldNameGrid or CompareValueGrid, and read by the following OnDrop. It
    /// is reset to null on every drag-over so a stale target is never reused.
    /// </summary>
    private FrameworkElement _dropTarget = null;
    /// <summary>
    /// _isPluginNew is true when the plugin opened right after a drop, so a cancel undoes that
    /// drop. _isLeft records which slot the open plugin edits. _isShowingPlugin is true while a
    /// plugin is open.
    /// </summary>
    private bool _isPluginNew = false, _isLeft = false, _isShowingPlugin = false;
    private bool _isSelected;

    public NewContextRuleControl(object parent, ContextRule contextRule)
    {
      _parent = parent;

      _contextRule = contextRule;
      InitializeComponent();

      // This must follow InitializeComponent because the brush comes from the markup. Later code
      // replaces the brush with white, so it is captured now.
      _oldColor = ((SolidColorBrush)this.CompareValue.Foreground).Color;
      DragOrTypeValueLeft.Text = Sourcecode.WebDesigner.Designer.Resources.ContextRule_DragValue;
      DragOrTypeValueRight.Text = Sourcecode.WebDesigner.Designer.Resources.ContextRule_DragDropValue;

      // Keeps the text box in step when Value is changed by code rather than by typing. Dispose
      // removes this subscription.
      _contextRule.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_contextRule_PropertyChanged);

      //fill list
      _operators = new Dictionary<String, OperatorClass>();

      this.OperatorCombo.Selected += new EventHandler(OperatorCombo_Selected);
      this.OperatorCombo.SelectionText.GotFocus += new RoutedEventHandler(SelectionText_GotFocus);
      this.OperatorCombo.SetDefaultText(Sourcecode.WebDesigner.Designer.Resources.ContextRule_SelectOperator);

      this.OptionsCombo.Selected += new EventHandler(OptionsCombo_Selected);
      this.OptionsCombo.KeyDown += new EventHandler<KeyEventArgs>(OptionsCombo_KeyDown);
      this.OptionsCombo.SelectionText.GotFocus += new RoutedEventHandler(SelectionText_GotFocus);

      // SetOperators also reselects the rule's stored Operator, so an existing rule reopens with
      // its operator chosen. With no field, the list stays empty.
      SetOperators(_contextRule.FieldTemplate);

      // The rest of the constructor rebuilds the UI from a rule that may already be filled in,
      // starting with the left slot.
      FieldName.Text = _contextRule.FieldTemplate != null ? _contextRule.FieldTemplate.Title : "";
      if (_contextRule.FieldTemplate != null)
      {
        FieldNameDropped.Visibility = System.Windows.Visibility.Visible;
        FieldDropGrid.Visibility = System.Windows.Visibility.Visible;

        // Must run after FieldName.Text is set, because the width is measured from that text.
        CalculateFieldDropzoneSize();

        FieldName.Foreground = new SolidColorBrush(Colors.White);

        // CheckForOptionList fills the options combo first. The loop then shows the label whose
        // key matches the stored Value, e.g. Lookups {"1":"Yes"} with Value "1" selects "Yes".
        CheckForOptionList(_contextRule.FieldTemplate);
        if (_contextRule.FieldTemplate.Lookups.Count > 0)
        {
          foreach (KeyValuePair<String, String> pair in _contextRule.FieldTemplate.Lookups)
          {
            if (pair.Key == _contextRule.Value)
            {
              OptionsCombo.SelectedItemText = pair.Value;
            }
          }
        }
      }

      DatePicker.CalendarStyle = (Style)Application.Current.Resources["BlackPointCalender"];
      DatePicker.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(DatePicker_SelectedDateChanged);

      // A dropped value shows its template title. Otherwise the raw typed Value is shown.
      CompareValue.Text = _contextRule.ValueTemplate != null ? _contextRule.ValueTemplate.Title : _contextRule.Value;
      if (_contextRule.ValueTemplate != null)
      {
        // A dropped value cannot be edited as text and replaces the options list. Only Back or
        // Delete removes it, through ClearCompareValue.
        CompareValue.IsReadOnly = true;
        CompareValueDropped.Visibility = System.Windows.Visibility.Visible;
        CompareValueGrid.Visibility = System.Windows.Visibility.Visible;
        CompareValueDropGrid.Visibility = System.Windows.Visibility.Visible;

        CalculateCompareValueDropzoneSize();

        CompareValue.Foreground = new SolidColorBrush(Colors.White);
        OptionsGrid.Visibility = Visibility.Collapsed;
      }
      else
      {
        CompareValueDropGrid.Visibility = System.Windows.Visibility.Collapsed;
      }

      // The date handler is already attached at this point. If CheckForDate changes SelectedDate,
      // it can rewrite Value in long-date form before the watermarks are checked.
      CheckForDate();
      CheckWatermarks();
      CheckPlugins();

      // The handlers are added with handledEventsToo set to true, so they still run when the
      // TextBox has already marked KeyUp as handled. They are added only for the browser product
      // named here.
      if (HtmlPage.BrowserInformation.ProductName == "Safari")
      {
        FieldName.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
        FieldLeftSpace.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
        FieldRightSpace.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
        CompareValue.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
        CompareValueLeftSpace.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
        CompareValueRightSpace.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
      }
    }

    /// <summary>
    /// For each slot holding a dropped template, shows the 16-pixel template icon in the edit
    /// button and widens the left padding to 27 so the text clears the icon. The hand cursor
    /// appears only when plugin data exists, which marks the slot as clickable to reopen the
    /// plugin.
    /// </summary>
    private void CheckPlugins()
    {
      if (_contextRule.FieldTemplate != null)
      {
        FieldName.Cursor = !string.IsNullOrEmpty(_contextRule.FieldPluginData) ? Cursors.Hand : Cursors.Arrow;
        EditFieldPlugin.Cursor = !string.IsNullOrEmpty(_contextRule.FieldPluginData) ? Cursors.Hand : Cursors.Arrow;
        FieldDropZone.Cursor = !string.IsNullOrEmpty(_contextRule.FieldPluginData) ? Cursors.Hand : Cursors.Arrow;
        FieldName.Padding = new Thickness(27, FieldName.Padding.Top, FieldName.Padding.Right, FieldName.Padding.Bottom);
        EditFieldPlugin.Visibility = System.Windows.Visibility.Visible;

        UserControl userControl = new ServerWizardIcon(_contextRule.FieldTemplate.ImageName, ServerWizardIconSizes.s16);
        userControl.Width = userControl.Height = 16;
        EditFieldPlugin.Content = userControl;

        // Forces layout so the new padding and icon take effect before the drop zone is measured
        // again.
        this.UpdateLayout();
        CalculateFieldDropzoneSize();
        FieldDropGrid.Visibility = System.Windows.Visibility.Visible;


      }
      if (_contextRule.ValueTemplate != null)
      {
        CompareValue.Cursor = !string.IsNullOrEmpty(_contextRule.ValuePluginData) ? Cursors.Hand : Cursors.Arrow;
        EditCompareValuePlugin.Cursor = !string.IsNullOrEmpty(_contextRule.ValuePluginData) ? Cursors.Hand : Cursors.Arrow;
        CompareValueDropZone.Cursor = !string.IsNullOrEmpty(_contextRule.ValuePluginData) ? Cursors.Hand : Cursors.Arrow;
        CompareValue.Padding = new Thickness(27, CompareValue.Padding.Top, CompareValue.Padding.Right, CompareValue.Padding.Bottom);
        EditCompareValuePlugin.Visibility = System.Windows.Visibility.Visible;

        UserControl userControl = new ServerWizardIcon(_contextRule.ValueTemplate.ImageName, ServerWizardIconSizes.s16);
        userControl.Width = userControl.Height = 16;
        EditCompareValuePlugin.Content = userControl;

        CalculateCompareValueDropzoneSize();
      }
    }

    /// <summary>
    /// Attached to both combos' selection text boxes and removed in Dispose. It does nothing.
    /// </summary>
    private void SelectionText_GotFocus(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Ignored only while a plugin for the right-hand value is open, so date changes made in the
    /// meantime do not overwrite that value. Picks made with no plugin open, or with a left-side
    /// plugin open, pass through.
    /// </summary>
    void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
    {
      if (!_isShowingPlugin || _isLeft)
      {
        if (this.DatePicker.SelectedDate.HasValue)
        {
          // Stored as a long date string. CheckForDate later reads it back with DateTime.TryParse.
          _contextRule.Value = DatePicker.SelectedDate.Value.ToLongDateString();
        }
        else
        {
          _contextRule.Value = "";
        }
        CheckForDate();
        CheckWatermarks();
      }
    }

    void OperatorCombo_Selected(object sender, EventArgs e)
    {
      // SelectedItemData is the OperatorClass.Text passed as data in SetOperators, e.g.
      // "LessThan". SelectedItemText is the label "Less Than", which becomes the tooltip.
      _contextRule.Operator = (string)this.OperatorCombo.SelectedItemData;
      global::System.Windows.Controls.ToolTipService.SetToolTip(this.OperatorCombo, this.OperatorCombo.SelectedItemText);
      CheckWatermarks();
    }

    /// <summary>
    /// Any key in the options combo drops the lookup choice and any dropped value, and switches to
    /// the free-text box. If the field has lookups, CheckForOptionList shows the list again, so the
    /// net effect is clearing the chosen value.
    /// </summary>
    void OptionsCombo_KeyDown(object sender, KeyEventArgs e)
    {
      OptionsGrid.Visibility = Visibility.Collapsed;
      _contextRule.ValueTemplate = null;
      _contextRule.Value = "";
      CompareValue.Text = "";
      CompareValueGrid.Visibility = Visibility.Visible;
      CompareValue.IsReadOnly = false;
      CompareValueDropped.Visibility = Visibility.Collapsed;
      CompareValueDropGrid.Visibility = Visibility.Collapsed;
      CheckForDate();
      if (_contextRule.FieldTemplate != null)
      {
        CheckForOptionList(_contextRule.FieldTemplate);
      }
      CheckWatermarks();
    }

    /// <summary>
    /// An empty string stands for no field. Callers pass it to the Utilities type checks.
    /// </summary>
    private string GetLeftType()
    {
      if (_contextRule == null || _contextRule.FieldTemplate == null)
      {
        return string.Empty;
      }
      return _contextRule.FieldTemplate.Type;
    }

    /// <summary>
    /// Shows the date picker only for a date/time field whose value is typed rather than dropped.
    /// The picker is seeded from the parsed Value, or from the current time when Value does not
    /// parse.
    /// </summary>
    private void CheckForDate()
    {
      if (Utilities.IsDateTime(GetLeftType()))
      {
        if (_contextRule.ValueTemplate != null)
        {
          DatePicker.Visibility = System.Windows.Visibility.Collapsed;
        }
        else
        {
          DatePicker.Visibility = System.Windows.Visibility.Visible;
          DateTime dt;
          if (DateTime.TryParse(_contextRule.Value, out dt))
          {
            // Setting SelectedDate can raise SelectedDateChanged, which writes Value back through
            // DatePicker_SelectedDateChanged.
            DatePicker.SelectedDate = dt;
          }
          else
          {
            DatePicker.SelectedDate = DateTime.Now;
          }
        }
      }
      else
      {
        DatePicker.Visibility = System.Windows.Visibility.Collapsed;
      }
      CheckWatermarks();
    }

    void OptionsCombo_Selected(object sender, EventArgs e)
    {
      // The data of each option is the lookup key (see CheckForOptionList). The rule therefore
      // stores the key while the user sees the label.
      _contextRule.Value = (string)OptionsCombo.SelectedItemData;
      CheckWatermarks();
    }

    void _contextRule_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only Value is mirrored. While a template is dropped, the box keeps showing the template
      // title instead.
      switch (e.PropertyName)
      {
        case "Value":
          if (_contextRule.ValueTemplate == null)
          {
            CompareValue.Text = (String)e.NewValue;
          }
          CheckForDate();
          CheckWatermarks();
          break;
      }
    }

    /// <summary>
    /// The left hint shows only while no field is dropped. The right hint hides as soon as any of
    /// these is present: a dropped template, a stored value or typed text.
    /// </summary>
    private void CheckWatermarks()
    {
      if (_contextRule != null)
      {
        if (_contextRule.FieldTemplate != null)
        {
          DragOrTypeValueLeft.Visibility = System.Windows.Visibility.Collapsed;
        }
        else
        {
          DragOrTypeValueLeft.Visibility = System.Windows.Visibility.Visible;
        }
        if (_contextRule.ValueTemplate != null || !String.IsNullOrEmpty(_contextRule.Value) || !String.IsNullOrEmpty(CompareValue.Text))
        {
          DragOrTypeValueRight.Visibility = System.Windows.Visibility.Collapsed;
        }
        else
        {
          DragOrTypeValueRight.Visibility = System.Windows.Visibility.Visible;
        }
      }
    }

    public bool IsDisposed
    {
      get { return _isDisposed; }
    }

    /// <summary>
    /// Resets the plugin UI first, while _contextRule is still set, then removes handlers. Each
    /// removal uses a new delegate, which matches the attached one because delegates compare by
    /// target and method.
    /// </summary>
    public void Dispose()
    {
      _isDisposed = true;
      ResetCompareValuePlugin();
      ResetFieldValuePlugin();
      this.OptionsCombo.SelectionText.GotFocus -= new RoutedEventHandler(SelectionText_GotFocus);
      this.OperatorCombo.SelectionText.GotFocus -= new RoutedEventHandler(SelectionText_GotFocus);
      DatePicker.SelectedDateChanged -= new EventHandler<SelectionChangedEventArgs>(DatePicker_SelectedDateChanged);
      _contextRule.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_contextRule_PropertyChanged);
      _contextRule = null;
      _dropTarget = null;
      _operators.Clear();
      _operators = null;
    }

    /// <summary>
    /// Accepts only ContextRuleTemplate data and returns this to accept or null to refuse. The left
    /// slot takes any template. The right slot needs a field and a compatible type. Date/time,
    /// numeric and boolean fields take the same type, an untyped template or an object. String
    /// fields take anything. For other field types, the template must be an object or have an
    /// exactly matching type. For example, a numeric field refuses a template whose type is neither
    /// numeric, empty nor object.
    /// </summary>
    public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
    {
      _dropTarget = null;

      if (dragData is ContextRuleTemplate)
      {
        Point leftPoint = e.GetPosition(FieldNameGrid);
        // GetPosition is relative to the grid, so the pointer is inside when both coordinates lie
        // between 0 and the actual size.
        if (leftPoint.X >= 0 && leftPoint.X <= FieldNameGrid.ActualWidth && leftPoint.Y >= 0 && leftPoint.Y <= FieldNameGrid.ActualHeight)
        {
          _dropTarget = FieldNameGrid;
          return this;
        }
        Point rightPoint = e.GetPosition(CompareValueBorder);

        if (rightPoint.X >= 0 && rightPoint.X <= CompareValueBorder.ActualWidth && rightPoint.Y >= 0 && rightPoint.Y <= CompareValueBorder.ActualHeight)
        {
          if (_contextRule.FieldTemplate != null)
          {
            _dropTarget = null;
            if (Utilities.IsDateTime(GetLeftType()))
            {
              if (Utilities.IsDateTime((dragData as ContextRuleTemplate).Type) || String.IsNullOrEmpty((dragData as ContextRuleTemplate).Type) || Utilities.IsObject((dragData as ContextRuleTemplate).Type))
              {
                _dropTarget = CompareValueGrid;
                return this;
              }
            }
            else if (Utilities.IsNumeric(GetLeftType()))
            {
              if (Utilities.IsNumeric((dragData as ContextRuleTemplate).Type) || String.IsNullOrEmpty((dragData as ContextRuleTemplate).Type) || Utilities.IsObject((dragData as ContextRuleTemplate).Type))
              {
                _dropTarget = CompareValueGrid;
                return this;
              }
            }
            else if (Utilities.IsBoolean(GetLeftType()))
            {
              if (Utilities.IsBoolean((dragData as ContextRuleTemplate).Type) || String.IsNullOrEmpty((dragData as ContextRuleTemplate).Type) || Utilities.IsObject((dragData as ContextRuleTemplate).Type))
              {
                _dropTarget = CompareValueGrid;
                return this;
              }
            }
            else if (Utilities.IsString(GetLeftType()))
            {
              _dropTarget = CompareValueGrid;
              return this;
            }
            else if (Utilities.IsObject(GetLeftType()) || _contextRule.FieldTemplate == null || _contextRule.FieldTemplate.Type == (dragData as ContextRuleTemplate).Type)
            {
              _dropTarget = CompareValueGrid;
              return this;
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Rebuilds the operator list. Numeric and date/time fields get six comparison operators, other
    /// field types get only Equal and NotEqual, and a null template gets none. The type is read
    /// through GetLeftType from the rule's FieldTemplate, not from the argument, so callers set
    /// FieldTemplate first, as OnDrop does.
    /// </summary>
    private void SetOperators(ContextRuleTemplate template)
    {
      _operators.Clear();
      OperatorCombo.SetDefaultText(Sourcecode.WebDesigner.Designer.Resources.ContextRule_SelectOperator);
      // A new field type resets read-only. Drop handling sets it again afterwards where a value is
      // dropped.
      this.CompareValue.IsReadOnly = false;

      if (template != null)
      {
        if (Utilities.IsNumeric(GetLeftType()) || Utilities.IsDateTime(GetLeftType()))
        {
          // The key is the label shown in the combo, and Text is the value stored in the rule's
          // Operator. Each operator gets two separate icon instances, one for the list and one for
          // the selection, because an element can have only one visual parent.
          _operators.Add("Equal To", new OperatorClass("Equal", new EqualIcon(), new EqualIcon()));
          _operators.Add("Not Equal To", new OperatorClass("NotEqual", new NotEqualIcon(), new NotEqualIcon()));
          _operators.Add("Less Than Or Equal To", new OperatorClass("LessThanOrEqual", new LessThanEqualIcon(), new LessThanEqualIcon()));
          _operators.Add("Less Than", new OperatorClass("LessThan", new LessThanIcon(), new LessThanIcon()));
          _operators.Add("Greater Than Or Equal To", new OperatorClass("GreaterThanOrEqual", new GreaterThanEqualIcon(), new GreaterThanEqualIcon()));
          _operators.Add("Greater Than", new OperatorClass("GreaterThan", new GreaterThanIcon(), new GreaterThanIcon()));
        }
        else
        {
          _operators.Add("Equal To", new OperatorClass("Equal", new EqualIcon(), new EqualIcon()));
          _operators.Add("Not Equal To", new OperatorClass("NotEqual", new NotEqualIcon(), new NotEqualIcon()));
        }
      }

      OperatorCombo.ClearItems();
      foreach (KeyValuePair<String, OperatorClass> pair in _operators)
      {
        OperatorCombo.AddItem(pair.Key, pair.Value.Text, pair.Value.ListIcon, pair.Value.SelectIcon);
        // Reselects the stored operator. After a field drop, Operator has just been emptied, so
        // nothing gets selected.
        if (pair.Value.Text == _contextRule.Operator)
        {
          OperatorCombo.SelectedItemText = pair.Key;
        }
      }
      OperatorCombo.CheckIcon();
      CheckWatermarks();
    }

    /// <summary>
    /// Uses the slot chosen by the preceding OnDragOver. A field drop clears the entire rule first,
    /// because operator and value may not fit the new field type. A value drop keeps the field and
    /// operator.
    /// </summary>
    public void OnDrop(object dragData, MouseEventArgs e)
    {
      ContextRuleTemplate template = dragData as ContextRuleTemplate;

      if (_dropTarget == FieldNameGrid)
      {
        ResetFieldValuePlugin();
        // ClearAll also empties FieldPluginData. When the new template has no plugin XML, the rule
        // therefore ends up with no left plugin data.
        ClearAll();
        FieldName.Text = template.Title;
        global::System.Windows.Controls.ToolTipService.SetToolTip(FieldName, template.Title);
        // Must be set before SetOperators, which reads the type from the rule.
        _contextRule.FieldTemplate = template;
        if (!string.IsNullOrEmpty(template.PluginXml))
        {
          _contextRule.FieldPluginData = new ContextTemplatePlugin(template.PluginXml, template.ExtraData, string.Empty, template.ImageName).GetXml();
        }
        _contextRule.Operator = string.Empty;
        _contextRule.Value = string.Empty;
        FieldNameDropped.Visibility = Visibility.Visible;
        FieldDropGrid.Visibility = Visibility.Visible;
        CalculateFieldDropzoneSize();
        FieldName.Foreground = new SolidColorBrush(Colors.White);
        SetOperators(template);
        CheckForOptionList(template);
        CheckPlugins();
      }
      else if (_dropTarget == CompareValueGrid)
      {
        ResetCompareValuePlugin();
        CompareValue.Text = template.Title;
        global::System.Windows.Controls.ToolTipService.SetToolTip(CompareValue, template.Title);
        CompareValue.IsReadOnly = true;
        _contextRule.ValueTemplate = template;
        if (!string.IsNullOrEmpty(template.PluginXml))
        {
          _contextRule.ValuePluginData = new ContextTemplatePlugin(template.PluginXml, template.ExtraData, string.Empty, template.ImageName).GetXml();
        }
        else
        {
          // Cleared explicitly here because a value drop does not go through ClearAll, so the
          // previous template's plugin data would otherwise remain.
          _contextRule.ValuePluginData = string.Empty;
        }
        _contextRule.Value = string.Empty;

        OptionsGrid.Visibility = Visibility.Collapsed;

        CompareValueGrid.Visibility = Visibility.Visible;
        CompareValueDropped.Visibility = Visibility.Visible;
        CompareValue.Foreground = new SolidColorBrush(Colors.White);
        CompareValueDropGrid.Visibility = System.Windows.Visibility.Visible;
        CalculateCompareValueDropzoneSize();
        CheckPlugins();
      }

      CheckForDate();
      CheckWatermarks();

      // A template with plugin XML opens its plugin right away and is marked as new. Cancelling
      // that plugin then undoes the drop in OnPluginFinished.
      if (!string.IsNullOrEmpty(template.PluginXml))
      {
        ShowPlugin(template, true, _dropTarget == FieldNameGrid);
      }
    }

    /// <summary>
    /// Measures the field text by briefly adding a wrapped Verdana 11 TextBlock to the layout and
    /// forcing layout to read its ActualWidth. It adds 25 for the icon and margins. For example,
    /// text measuring 80 pixels gives a width of 105 and a 105-pixel second column.
    /// </summary>
    private void CalculateFieldDropzoneSize()
    {
      TextBlock test = new TextBlock();
      test.FontFamily = new FontFamily("Verdana");
      test.FontSize = 11;
      test.Text = FieldName.Text;
      test.TextWrapping = TextWrapping.Wrap;
      LayoutRoot.Children.Add(test);
      this.UpdateLayout();
      FieldNameDropped.Width = test.ActualWidth + 25;
      LayoutRoot.Children.Remove(test);
      FieldDropGrid.ColumnDefinitions[1].Width = new GridLength(FieldNameDropped.Width, GridUnitType.Pixel);
    }

    /// <summary>
    /// Same measurement as CalculateFieldDropzoneSize, applied to the compare value text and its
    /// drop grid.
    /// </summary>
    private void CalculateCompareValueDropzoneSize()
    {
      TextBlock test = new TextBlock();
      test.FontFamily = new FontFamily("Verdana");
      test.FontSize = 11;
      test.Text = CompareValue.Text;
      test.TextWrapping = TextWrapping.Wrap;
      LayoutRoot.Children.Add(test);
      this.UpdateLayout();
      CompareValueDropped.Width = test.ActualWidth + 25;
      LayoutRoot.Children.Remove(test);
      CompareValueDropGrid.ColumnDefinitions[1].Width = new GridLength(CompareValueDropped.Width, GridUnitType.Pixel);
    }

    /// <summary>
    /// Removes the plugin edit button and restores plain padding. The field drop grid stays
    /// visible, and callers collapse it themselves when clearing.
    /// </summary>
    private void ResetFieldValuePlugin()
    {
      FieldName.Cursor = Cursors.Arrow;
      EditFieldPlugin.Visibility = System.Windows.Visibility.Collapsed;
      FieldDropGrid.Visibility = Visibility.Visible;
      FieldName.Padding = new Thickness(2, 2, 2, 2);
    }

    /// <summary>
    /// Unlike the field reset, this also collapses the compare value drop grid. Callers that keep a
    /// dropped value show it again afterwards.
    /// </summary>
    private void ResetCompareValuePlugin()
    {
      CompareValue.Cursor = Cursors.Arrow;
      CompareValueDropGrid.Visibility = Visibility.Collapsed;
      EditCompareValuePlugin.Visibility = System.Windows.Visibility.Collapsed;
      CompareValue.Padding = new Thickness(2, 2, 2, 2);
    }

    /// <summary>
    /// Marks a plugin as open before calling the host. If the host returns false, the previous flag
    /// is restored and _isLeft and _isPluginNew are left unchanged. The right side passes the
    /// field's type so the plugin knows what the value must match, and the left side passes an
    /// empty type.
    /// </summary>
    private void ShowPlugin(ContextRuleTemplate template, bool isNew, bool isLeft)
    {
      bool wasShowingPlugin = _isShowingPlugin;
      _isShowingPlugin = true;

      if (
MainApplicationControl.ShowPlugin(template,
isLeft ? _contextRule.FieldPluginData : _contextRule.ValuePluginData,
isLeft ? string.Empty : _contextRule.FieldTemplate.Type,
true,
new OnContextRulePluginFinished(OnPluginFinished),
false,
string.Empty,
string.Empty,
true))
      {
        _isLeft = isLeft;
        _isPluginNew = isNew;
      }
      else
      {
        _isShowingPlugin = wasShowingPlugin;
      }

    }
    /// <summary>
    /// On success, stores the plugin's XML on the edited side and copies any new display value into
    /// both the text box and the template title. On the left side, the first return value becomes
    /// the template type, and operators and options are rebuilt to match. On cancel, only a freshly
    /// dropped template is undone. A cancelled edit of an existing plugin leaves the rule
    /// unchanged.
    /// </summary>
    private void OnPluginFinished(ContextTemplatePlugin plugin, ContextRuleTemplate template, string updatedDisplayValue, string[] updatedReturnValues, string designTimeValue, bool isCancelled)
    {
      _isShowingPlugin = false;
      if (!isCancelled)
      {
        if (_isLeft)
        {
          _contextRule.FieldPluginData = plugin.GetXml();
          if (updatedReturnValues.Length > 0)
          {
            // For example, a return array whose first element is "X" makes the template's Type
            // "X". SetOperators and OnDragOver then judge against that type.
            template.Type = updatedReturnValues[0];
          }
          if (!string.IsNullOrEmpty(updatedDisplayValue))
          {
            FieldName.Text = updatedDisplayValue;
            _contextRule.FieldTemplate.Title = updatedDisplayValue;
          }
          SetOperators(template);
          CheckForOptionList(template);
        }
        else
        {
          _contextRule.ValuePluginData = plugin.GetXml();
          if (!string.IsNullOrEmpty(updatedDisplayValue))
          {
            CompareValue.Text = updatedDisplayValue;
            _contextRule.ValueTemplate.Title = updatedDisplayValue;
          }
        }
      }
      else
      {
        if (_isPluginNew)
        {
          if (_isLeft)
          {
            // Undoing a new field drop clears everything, because operator and value were already
            // reset by the drop.
            ClearAll();
          }
          else
          {
            // Undoing a new value drop resets only the compare value slot. These steps match
            // ClearCompareValue.
            _contextRule.ValueTemplate = null;
            _contextRule.Value = "";
            _contextRule.ValuePluginData = string.Empty;
            CompareValue.Foreground = new SolidColorBrush(_oldColor);
            CompareValue.Text = "";
            CompareValue.IsReadOnly = false;
            CompareValueDropped.Visibility = Visibility.Collapsed;
            CompareValueDropGrid.Visibility = Visibility.Collapsed;
            ResetCompareValuePlugin();
            if (_contextRule.FieldTemplate != null)
            {
              CheckForOptionList(_contextRule.FieldTemplate);
            }
            CheckForDate();
          }
        }
        CheckWatermarks();
      }

      // Runs on both paths so icons and cursors reflect the current plugin data. Focus is handed
      // back to the wizard after 200 ms.
      CheckPlugins();
      MainApplicationControl.CallMethodWithDelay(200, new CallMethodWithDelayCallback(DoFocus));
    }

    /// <summary>
    /// The parameters are not used. Focus goes to the owner only when it is a
    /// NewOutcomeRulesWizardControl.
    /// </summary>
    private void DoFocus(params object[] parameters)
    {
      if (_parent is NewOutcomeRulesWizardControl)
      {
        (_parent as NewOutcomeRulesWizardControl).DoFocus();
      }
    }

    /// <summary>
    /// When the field has lookups, replaces the free-text box with the options combo and refills
    /// it. Each entry shows the lookup's value and carries its key as data. With no lookups,
    /// visibility is left as it was.
    /// </summary>
    void CheckForOptionList(ContextRuleTemplate template)
    {
      if (template.Lookups.Count > 0)
      {
        CompareValueGrid.Visibility = Visibility.Collapsed;
        OptionsGrid.Visibility = Visibility.Visible;
        OptionsCombo.ClearItems();
        foreach (KeyValuePair<String, String> pair in template.Lookups)
        {
          OptionsCombo.AddItem(pair.Value, pair.Key);
        }
      }

      CheckWatermarks();
    }


    /// <summary>
    /// Runs only for typed values, because a dropped template's title must not become Value. For a
    /// numeric field, text that does not parse is replaced with "0". For example, typing "12a"
    /// gives TryParse false, and both the text and Value become "0". Empty text is allowed.
    /// </summary>
    private void CompareValue_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (_contextRule.ValueTemplate == null)
      {
        bool isOk = true;
        if (Utilities.IsNumeric(GetLeftType()) && !String.IsNullOrEmpty(CompareValue.Text))
        {
          double x = 0;
          if (!double.TryParse(CompareValue.Text, out x))
          {
            isOk = false;
          }
        }
        if (isOk)
        {
          _contextRule.Value = CompareValue.Text;
        }
        else
        {
          if (Utilities.IsNumeric(GetLeftType()))
          {
            // Setting the text raises this handler again. "0" then parses, so the second pass
            // stores it and stops.
            CompareValue.Text = "0";
            _contextRule.Value = "0";
          }
        }
        CheckForDate();
      }
      CheckWatermarks();
    }

    /// <summary>
    /// Exposes the edited rule through its base type Rule. It is null after Dispose.
    /// </summary>
    public Rule Rule
    {
      get { return _contextRule; }
    }

    /// <summary>
    /// Acts only on a dropped value, which is removed as a whole. Typed text is left alone, so Back
    /// and Delete keep editing it normally.
    /// </summary>
    private void ClearCompareValue()
    {
      if (_contextRule.ValueTemplate != null)
      {
        _contextRule.ValueTemplate = null;
        _contextRule.Value = "";
        _contextRule.ValuePluginData = string.Empty;
        CompareValue.Foreground = new SolidColorBrush(_oldColor);
        CompareValue.Text = "";
        CompareValue.IsReadOnly = false;
        CompareValueDropped.Visibility = Visibility.Collapsed;
        CompareValueDropGrid.Visibility = Visibility.Collapsed;
        ResetCompareValuePlugin();
        if (_contextRule.FieldTemplate != null)
        {
          CheckForOptionList(_contextRule.FieldTemplate);
        }
        CheckForDate();
      }
      CheckWatermarks();
    }

    /// <summary>
    /// The key is not marked handled, so the text box still applies Back or Delete to typed text.
    /// </summary>
    private void CompareValue_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Back || e.Key == Key.Delete)
      {
        ClearCompareValue();
      }
    }

    /// <summary>
    /// Resets both slots, the operator and all three plugin-related rule values, returning the row
    /// to its empty state. It is used by left-side delete keys, by a field drop and by cancelling a
    /// new left plugin.
    /// </summary>
    private void ClearAll()
    {
      ResetCompareValuePlugin();
      ResetFieldValuePlugin();
      _contextRule.FieldTemplate = null;
      _contextRule.Operator = "";
      _contextRule.FieldPluginData = string.Empty;
      this.OperatorCombo.ClearItems();
      global::System.Windows.Controls.ToolTipService.SetToolTip(OperatorCombo, null);
      OperatorCombo.CheckIcon();
      OperatorCombo.SetDefaultText(Sourcecode.WebDesigner.Designer.Resources.ContextRule_SelectOperator);
      FieldNameDropped.Visibility = Visibility.Collapsed;
      FieldDropGrid.Visibility = Visibility.Collapsed;
      FieldName.Text = "";
      CompareValue.Foreground = new SolidColorBrush(_oldColor);
      OptionsGrid.Visibility = Visibility.Collapsed;
      _contextRule.ValueTemplate = null;
      _contextRule.Value = "";
      _contextRule.ValuePluginData = string.Empty;
      CompareValue.Text = "";
      CompareValueGrid.Visibility = Visibility.Visible;
      CompareValue.IsReadOnly = false;
      CompareValueDropped.Visibility = Visibility.Collapsed;
      CompareValueDropGrid.Visibility = Visibility.Collapsed;
      CheckForDate();
      CheckWatermarks();
    }

    /// <summary>
    /// The field slot cannot be edited piecewise, so Back or Delete removes the field and
    /// everything that depends on it.
    /// </summary>
    private void FieldName_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Delete || e.Key == Key.Back)
      {
        ClearAll();
      }
    }

    public void OnDragLeave(object dragdata, MouseEventArgs e)
    {
    }

    /// <summary>
    /// Clicking the hint hides it and moves focus to the compare box. Marking the event handled
    /// keeps the click from reaching the parent.
    /// </summary>
    private void DragOrTypeValueRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      DragOrTypeValueRight.Visibility = Visibility.Collapsed;
      CompareValue.Focus();
      e.Handled = true;
    }

    private void CompareValue_LostFocus(object sender, RoutedEventArgs e)
    {
      this.CheckWatermarks();
    }

    /// <summary>
    /// Acts only on a real change. While selected, the hover animations are suppressed, so
    /// deselecting plays the leave animation to restore the unhovered look.
    /// </summary>
    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        if (value != _isSelected)
        {
          _isSelected = value;
          this.SelectionRectangle.Opacity = _isSelected == true ? 1 : 0;
          if(!_isSelected)
          {
            MouseLeaveAnimation.Begin();
          }
        }
      }
    }

    private void UserControl_MouseEnter(object sender, MouseEventArgs e)
    {
      if (!_isSelected)
      {
        MouseEnterAnimation.Begin();
      }
    }

    private void UserControl_MouseLeave(object sender, MouseEventArgs e)
    {
      if (!_isSelected)
      {
        MouseLeaveAnimation.Begin();
      }
    }

    private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
    }

    private void OptionsCombo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
    }

    private void OperatorCombo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// Reopens the existing plugin with isNew false, so cancelling keeps the current field.
    /// </summary>
    private void EditFieldPlugin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (!string.IsNullOrEmpty(_contextRule.FieldPluginData))
      {
        ShowPlugin(_contextRule.FieldTemplate, false, true);
      }
    }

    private void EditCompareValuePlugin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (!string.IsNullOrEmpty(_contextRule.ValuePluginData))
      {
        ShowPlugin(_contextRule.ValueTemplate, false, false);
      }
    }

    /// <summary>
    /// Selection is driven by the check box. The wizard then refreshes its buttons to reflect the
    /// selection.
    /// </summary>
    private void SelectedCheck_Checked(object sender, RoutedEventArgs e)
    {
      this.IsSelected = true;
      if (_parent is NewOutcomeRulesWizardControl)
      {
        (_parent as NewOutcomeRulesWizardControl).CheckButtons();
      }
    }

    private void SelectedCheck_Unchecked(object sender, RoutedEventArgs e)
    {
      this.IsSelected = false;
      if (_parent is NewOutcomeRulesWizardControl)
      {
        (_parent as NewOutcomeRulesWizardControl).CheckButtons();
      }
    }

    private void FieldRightSpace_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {

    }

    private void FieldDropZone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (!string.IsNullOrEmpty(_contextRule.FieldPluginData))
      {
        ShowPlugin(_contextRule.FieldTemplate, false, true);
      }
    }

    private void FieldLeftSpace_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {

    }

    /// <summary>
    /// The spacer boxes discard any typed text at once. They exist to receive Back or Delete, which
    /// their KeyDown handlers turn into clears. Setting the text to empty raises this handler once
    /// more, and that pass changes nothing.
    /// </summary>
    private void FieldLeftSpace_TextChanged(object sender, TextChangedEventArgs e)
    {
      FieldLeftSpace.Text = "";
    }

    private void FieldRightSpace_TextChanged(object sender, TextChangedEventArgs e)
    {
      FieldRightSpace.Text = "";
    }

    private void FieldLeftSpace_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Back || e.Key == Key.Delete)
      {
        ClearAll();
      }
    }

    private void FieldRightSpace_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Back || e.Key == Key.Delete)
      {
        ClearAll();
      }
    }

    /// <summary>
    /// Same rule as CompareValue_KeyDown: only a dropped value is cleared.
    /// </summary>
    private void CompareValueLeftSpace_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Back || e.Key == Key.Delete)
      {
        ClearCompareValue();
      }
    }

    private void CompareValueLeftSpace_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {

    }

    private void CompareValueLeftSpace_TextChanged(object sender, TextChangedEventArgs e)
    {
      CompareValueLeftSpace.Text = "";
    }

    /// <summary>
    /// Reopens the value plugin with isNew false, so cancelling keeps the dropped value.
    /// </summary>
    private void CompareValueDropZone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (!string.IsNullOrEmpty(_contextRule.ValuePluginData))
      {
        ShowPlugin(_contextRule.ValueTemplate, false, false);
      }
    }

    private void CompareValueRightSpace_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Back || e.Key == Key.Delete)
      {
        ClearCompareValue();
      }
    }

    private void CompareValueRightSpace_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {

    }

    private void CompareValueRightSpace_TextChanged(object sender, TextChangedEventArgs e)
    {
      CompareValueRightSpace.Text = "";
    }


    /// <summary>
    /// Pairs an operator's stored value with its two icon controls. Its fields are set once in the
    /// constructor and then only read.
    /// </summary>
    private class OperatorClass
    {
      private string _text;
      private UserControl _listIcon;
      private UserControl _selectIcon;

      public OperatorClass(string text, UserControl listIcon, UserControl selectIcon)
      {
        _text = text;
        _listIcon = listIcon;
        _selectIcon = selectIcon;
      }

      public string Text
      {
        get { return _text; }
      }

      public UserControl ListIcon
      {
        get { return _listIcon; }
      }

      public UserControl SelectIcon
      {
        get { return _selectIcon; }
      }
    }
  }
}
