/*
 * Builds and runs one event row inside a process activity on the WPF design canvas. The
 * constructor assembles a Canvas of child visuals: a gradient icon strip, a 16x16 icon, a name
 * label with a hidden inline TextBox editor, breakpoint markers, locked and overridden badges, a
 * selection rectangle and a run-wizard button. It subscribes to the view's command query, the
 * event's property changes, the component change service and the view layout data; Dispose removes
 * those handlers. The parent ProcessDesigner routes mouse input into the Check* methods, which
 * drive selection, drag start, renaming and wizard launch. Icon changes rebuild the icon grid in
 * place so that it keeps its drawing order among the children.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using WF=SourceCode.Workflow;
using WD=SourceCode.Workflow.Design;
using WDIPC=SourceCode.Workflow.Design.IPC;
using System;
using System.Diagnostics;
using System.ComponentModel.Design;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.VisualDesigners
{
  /// <summary>
  /// A Canvas-based row for one event. Many members reach the ProcessDesigner through the parent
  /// activity designer with an `as` cast, so the parent designer is expected to be a
  /// ProcessDesigner.
  /// </summary>
  public class ProcessEventDesigner : BaseEventDesigner
  {
    private Authoring.Event _event;
    private ProcessActivityDesigner _parentActivityDesigner;
    private TextBlock _name;
    private TextBox _nameEditor;
    private double _animateToYLocation;
    private Canvas _runWizardButton;
    private bool _isSelected;
    private Rectangle _selectionRectangle;
    private Point _mouseStartDrag;
    private bool _isMoving;
    private bool _startedMoving;
    private Rectangle _iconArea;
    private Grid _icon;
    /// <summary>
    /// Only stored and exposed through WasJustDraggedAndDropped; nothing in this class reads it.
    /// </summary>
    private bool _wasJustDraggedAndDropped;
    private bool _isOverridden;
    private Canvas _overriddenIcon;
    private Canvas _breakPoint;
    private Ellipse _breakPointActual;
    private Ellipse _breakPointCurrent;
    private Canvas _lockedIcon;
    /// <summary>
    /// Counts failed ChangeIcon calls across the designer's whole lifetime and is never reset. Once
    /// it reaches 4, later failures no longer retry with an empty string.
    /// </summary>
    private int _iconChangeExceptionLoopCount = 0;

    /// <summary>
    /// The child visuals are added in this order: icon strip, icon, name, breakpoint canvas, name
    /// editor, then the run-wizard button added by ChangeColor. Select and ChangeIcon insert
    /// relative to the icon, so this order decides what draws over what.
    /// </summary>
    internal ProcessEventDesigner(BaseActivityDesigner parentActivityDesigner, Authoring.Event @event)
    {
      _parentActivityDesigner = parentActivityDesigner as ProcessActivityDesigner;
      _event = @event;
      _wasJustDraggedAndDropped = false;
      _isSelected = false;

      //-----------------------------------------------
      // Icon area
      //-----------------------------------------------
      ProcessActivityDesignerLayoutData activityLayoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;
      _iconArea = new Rectangle();
      _iconArea.Width = 32;
      // The strip is 32 wide, which leaves room for the 16-wide icon at x=8 with 8 units of
      // padding on each side.
      _iconArea.Height = activityLayoutData.EventLayoutData.Height;
      _iconArea.SnapsToDevicePixels = true;
      this.Children.Add(_iconArea);

      //-----------------------------------------------
      // Get icon
      //-----------------------------------------------
      FrameworkElement icon = Utilities.GetK2Image(_event);
      if (icon != null)
      {
          _icon = new Grid();

          // An element with no explicit size counts as 16, so it is scaled 1:1. A 32x24 element
          // gets a scale of 0.5 by 0.667, which makes it 16x16.
          double width = Double.IsNaN(icon.Width) ? 16 : icon.Width;
          double height = Double.IsNaN(icon.Height) ? 16 : icon.Height;

          icon.LayoutTransform = new ScaleTransform(16 / width, 16 / height); // TFS Bug #436428
          _icon.Children.Add(icon);
      }
      else if (_event.Image != null)
      {
          switch (_event.Image.Type)
          {
              case K2ImageType.None:
                  _icon = GetBlankIcon();
                  break;
              case K2ImageType.Icon:
              _icon = new Grid();
              System.Windows.Controls.Image icon2 = new System.Windows.Controls.Image();
              icon2.Source = CommonMethods.CreateBitmapSourceFromBitmap(_event.Image.Icon);
              _icon.Children.Add(icon2);
              break;
            case K2ImageType.Xaml:
            case K2ImageType.XamlBytes:
            _icon = new Grid();
            FrameworkElement xamlImage = KPREditorsContainer.GetXAMLObject(_event.Image.XamlBytes);
            // A XAML root with no explicit size counts as 16 units.
            double xamlWidth = Double.IsNaN(xamlImage.Width) ? 16 : xamlImage.Width;
            double xamlHeight = Double.IsNaN(xamlImage.Height) ? 16 : xamlImage.Height;
            xamlImage.LayoutTransform = new ScaleTransform(16 / xamlWidth, 16 / xamlHeight); // TFS Bug #436428
            _icon.Children.Add(xamlImage);
            break;
          case K2ImageType.Png:
              // BitmapCacheOption.OnLoad decodes the whole stream now instead of reading it lazily
              // later, and only the first frame is shown.
              BitmapSource pngImage = new PngBitmapDecoder(_event.Image.PngStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
              _icon = new Grid();
              System.Windows.Controls.Image iconImage2 = new System.Windows.Controls.Image();
              iconImage2.Source = pngImage;
              _icon.Children.Add(iconImage2);
              break;
      }
      }
      else
        _icon = GetBlankIcon();
      // Whatever branch produced the icon, the icon box is forced to 16x16 at (8,3) inside the
      // strip.
      _icon.Background = Brushes.Transparent;
      _icon.Width = 16;
      _icon.Height = 16;
      Canvas.SetLeft(_icon, 8);
      Canvas.SetTop(_icon, 3);
      this.Children.Add(_icon);

      //-----------------------------------------------
      // Background
      //-----------------------------------------------
      UpdateBackground(activityLayoutData.DefaultActivityColor);

      //-----------------------------------------------
      // Name
      //-----------------------------------------------
      _name = new TextBlock();
      _nameEditor = new TextBox();
      _name.FontFamily = new FontFamily(activityLayoutData.EventLayoutData.NameFontName);
      _name.FontSize = activityLayoutData.EventLayoutData.NameFontSize;
      _name.FontWeight = activityLayoutData.EventLayoutData.NameFontWeight;
      _name.TextTrimming = TextTrimming.CharacterEllipsis;
      _name.Text = @event.Name; // TFS Bug #490894
      Canvas.SetLeft(_name, activityLayoutData.EventLayoutData.NameXOffset);
      Canvas.SetTop(_name, activityLayoutData.EventLayoutData.NameYOffset);
      _nameEditor.FontFamily = new FontFamily(activityLayoutData.EventLayoutData.NameFontName);
      _nameEditor.FontSize = activityLayoutData.EventLayoutData.NameFontSize;
      _nameEditor.FontWeight = activityLayoutData.EventLayoutData.NameFontWeight;
      _nameEditor.BorderBrush = new SolidColorBrush(Colors.Transparent);
      _nameEditor.Background = new SolidColorBrush(Colors.Transparent);
      // Caps the typed name at 50 characters; the label itself has no such limit.
      _nameEditor.MaxLength = 50;
      _nameEditor.Text = @event.Name;
      _nameEditor.KeyDown += new KeyEventHandler(_nameEditor_KeyDown);
      // Both LostFocus and LostKeyboardFocus commit the edit. UpdateName does nothing when the
      // text equals the current name, so the second call is harmless.
      _nameEditor.LostFocus += new RoutedEventHandler(NameEditor_LostFocus);
      _nameEditor.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(NameEditor_LostFocus);
      Canvas.SetLeft(_nameEditor, activityLayoutData.EventLayoutData.NameXOffset - 5);
      Canvas.SetTop(_nameEditor, activityLayoutData.EventLayoutData.NameYOffset - 3);
      // The editor is kept in the children but hidden, and StartEditingName swaps it with the
      // label. It is added after the label so that it draws on top of it.
      _nameEditor.Visibility = Visibility.Hidden;
      this.Children.Add(_name);

      // The breakpoint canvas starts empty. The red dot and the yellow current ring are added or
      // removed by the Show/Hide breakpoint methods.
      _breakPoint = new Canvas();
      _breakPoint.Width = 20;
      _breakPoint.Height = 20;
      this.Children.Add(_breakPoint);

      _breakPointActual = new Ellipse();
      _breakPointActual.Width = 10;
      _breakPointActual.Height = 10;
      _breakPointActual.Stroke = new SolidColorBrush(Colors.DarkRed);
      // A radial gradient centred at (0.3,0.3) gives the 10x10 dot an off-centre highlight. Placed
      // at (5,5), the dot is centred in the 20x20 canvas.
      RadialGradientBrush brush = new RadialGradientBrush(Colors.Red, Colors.DarkRed);
      brush.Center = new Point(0.3, 0.3);
      brush.Opacity = 0.7;
      _breakPointActual.Fill = brush;
      Canvas.SetTop(_breakPointActual, 5);
      Canvas.SetLeft(_breakPointActual, 5);

      _breakPointCurrent = new Ellipse();
      _breakPointCurrent.Width = 20;
      _breakPointCurrent.Height = 20;
      _breakPointCurrent.Stroke = new SolidColorBrush(Colors.Yellow);
      // A stroke thickness of 0 makes the yellow ring draw nothing as built; only its presence in
      // the canvas changes.
      _breakPointCurrent.StrokeThickness = 0;
      Canvas.SetTop(_breakPointCurrent, 0);
      // TFS Bug #527370
      Canvas.SetLeft(_breakPointCurrent, 0);
      // A negative left offset puts the breakpoint area outside the row's left edge, next to the
      // activity.
      Canvas.SetLeft(_breakPoint, -23);
      Canvas.SetTop(_breakPoint, 2);
      // End TFS Bug #527370

      _overriddenIcon = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).GetOverriddenIcon(16);
      Canvas.SetLeft(_overriddenIcon, -8);
      Canvas.SetTop(_overriddenIcon, 2);

      _lockedIcon = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).GetLockedIcon(16);
      Canvas.SetLeft(_lockedIcon, -34);
      Canvas.SetTop(_lockedIcon, 2);

      //-----------------------------------------------
      // Hover rectangle
      //-----------------------------------------------
      _selectionRectangle = new Rectangle();
      _selectionRectangle.StrokeThickness = activityLayoutData.EventLayoutData.SelectionIndicatorThickness;
      _selectionRectangle.Height = activityLayoutData.EventLayoutData.SelectionHeight - 4;
      // The left edge is icon width plus 17, which is 33 for the 16-wide icon. That starts the
      // highlight just past the icon strip.
      Canvas.SetLeft(_selectionRectangle, _icon.Width + 17);
      Canvas.SetTop(_selectionRectangle, activityLayoutData.EventLayoutData.SelectionYOffset + 1);

      this.Children.Add(_nameEditor);

      this.Height = activityLayoutData.EventLayoutData.Height;
      // ChangeColor also creates the run-wizard button. Until this call, _runWizardButton is null,
      // and the mouse-enter and mouse-leave handlers return early while it is null.
      this.ChangeColor(activityLayoutData.DefaultActivityColor, activityLayoutData.EventLayoutData.NameFontColor, activityLayoutData.DefaultActivityButtonsColor, activityLayoutData.DefaultActivitySelectionColor);

      //------------------------------------------
      // Change the icon based upon prop set settings
      //------------------------------------------
      ProcessViewEventLayoutData evLayout = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity).EventLayoutData(_event);
      // A layout entry may be missing for this event in the current view, in which case custom
      // icons and icon change notifications are skipped.
      if (evLayout != null)
      {
        evLayout.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(pvald_PropertyChanged);
        if (evLayout.HasCustomIcon)
          pvald_PropertyChanged(this, new PropertyChangedEventArgs(_event, "Icon", null, Utilities.GetImageFromBase64(evLayout.Icon)));
      }

      //------------------------------------------
      // Get services
      //------------------------------------------
      IComponentChangeService service = _event.Activity.Process.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
      // An editable designer must have the change service, or construction fails. A read-only
      // designer neither requires it nor subscribes to it.
      if (service == null && (_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsReadOnly == false)
        throw new InvalidOperationException(string.Format(VisualDesigners.Resources.MissingServiceException, typeof(IComponentChangeService).FullName));
      if ((_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsReadOnly == false)
        service.ComponentChanged += new ComponentChangedEventHandler(icgs_ComponentChanged);

      //------------------------------------------
      // Cancel view commands while editing the name
      //------------------------------------------
      _parentActivityDesigner.ParentDesigner.View.QueryCommand += new EventHandler<ViewQueryCommandEventArgs>(View_OnQueryCommand);

      //------------------------------------------
      // Listen to event Property change as well as label
      //------------------------------------------
      _event.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_event_PropertyChanged);
      // An event that is locked from the start shows its lock badge at once; later lock changes
      // arrive through icgs_ComponentChanged.
      if (_event.Locked)
      {
        SetLocked(true);
      }

      // Deferred until Loaded so that focusing the name editor happens once the element is in the
      // visual tree.
      this.Loaded += new RoutedEventHandler(ProcessEventDesigner_Loaded);
    }

    /// <summary>
    /// Commits whatever is typed when the editor loses focus; UpdateName also hides the editor
    /// again.
    /// </summary>
    void NameEditor_LostFocus(object sender, RoutedEventArgs e)
    {
      UpdateName();
    }

    void ProcessEventDesigner_Loaded(object sender, RoutedEventArgs e)
    {
      // The flag is cleared before editing starts, so a later Loaded (for example after
      // re-parenting) does not reopen the editor.
      if (EditOnShow)
      {
        EditOnShow = false;
        StartEditingName();
      }
    }

    void _event_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Changes are matched by Guid rather than by reference, and only Name changes are mirrored
      // into both the label and the editor.
      if (sender is Authoring.Event &&
       (sender as Authoring.Event).Guid == _event.Guid &&
       e.PropertyName == "Name")
      {
        _nameEditor.Text = (string)e.NewValue;
        _name.Text = (string)e.NewValue;
      }
    }

    /// <summary>
    /// Reacts to view layout changes for this event, but only while this designer's view is the
    /// process's current view. Both Guids are compared as "B"-format strings.
    /// </summary>
    void pvald_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        if ((_parentActivityDesigner.ParentDesigner as ProcessDesigner).View.Guid.ToString("B") != ((_parentActivityDesigner.ParentDesigner as ProcessDesigner).View as Authoring.WorkflowView).Process.CurrentView.Guid.ToString("B"))
          return;

        switch (e.PropertyName)
        {
          case "Icon":
            ProcessViewEventLayoutData evLayout = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity).EventLayoutData(_event);
            // The layout data's flags decide how the stored Icon string is read: as XAML text, or
            // as a base64 image decoded to an Image control first.
            if (evLayout.HasCustomIcon)
            {
              if (evLayout.IsCustomIconXAML)
                ChangeIcon(evLayout.Icon);
              else
                ChangeIcon(Utilities.GetImageFromBase64(evLayout.Icon));
            }
            break;
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// While the inline editor is visible, view commands such as delete, cut and copy are
    /// cancelled, so keystrokes meant for the text box don't act on the diagram.
    /// </summary>
    void View_OnQueryCommand(object sender, ViewQueryCommandEventArgs e)
    {
      // Disable delete/cut/copy if in edit mode on name.
      if (_nameEditor.Visibility == Visibility.Visible)
        e.CancelCommand = true;
    }

    internal void ShowBreakpoint()
    {
      // The Contains checks make Show and Hide idempotent, so repeated calls never add the same
      // element twice, which WPF would reject.
      if (!_breakPoint.Children.Contains(_breakPointActual))
        _breakPoint.Children.Add(_breakPointActual);
    }

    internal void HideBreakpoint()
    {
      if (_breakPoint.Children.Contains(_breakPointActual))
        _breakPoint.Children.Remove(_breakPointActual);
    }

    internal void ShowBreakpointAsCurrent()
    {
      if (!_breakPoint.Children.Contains(_breakPointCurrent))
        _breakPoint.Children.Add(_breakPointCurrent);
      (_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(_parentActivityDesigner);
    }

    internal void HideBreakpointAsCurrent()
    {
      if (_breakPoint.Children.Contains(_breakPointCurrent))
        _breakPoint.Children.Remove(_breakPointCurrent);
    }

    /// <summary>
    /// Returns a transparent square two units smaller than the row height; for a row height of 22
    /// that is 20x20. Callers that place it in the icon slot resize it to 16x16.
    /// </summary>
    internal Grid GetBlankIcon()
    {
      ProcessActivityDesignerLayoutData activityLayoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;
      System.Windows.Controls.Grid icon = new System.Windows.Controls.Grid();
      icon.Background = new SolidColorBrush(Colors.Transparent);
      icon.Width = activityLayoutData.EventLayoutData.Height - 2;
      icon.Height = activityLayoutData.EventLayoutData.Height - 2;
      return icon;
    }

    /// <summary>
    /// Fades the run-wizard button in over 150 ms. An unselected row also gets a grey hover
    /// highlight whose stroke equals its fill, so no border shows, unlike the darker stroke used by
    /// Select.
    /// </summary>
    protected override void OnMouseEnter(MouseEventArgs e)
    {
      base.OnMouseEnter(e);
      if (_runWizardButton == null)
        return;

      DoubleAnimation animation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(150)), System.Windows.Media.Animation.FillBehavior.HoldEnd);
      _runWizardButton.BeginAnimation(WF.VisualDesigners.ProcessEventDesigner.OpacityProperty, animation);
      if (!_isSelected)
      {
        _selectionRectangle.Fill = new SolidColorBrush(Color.FromRgb(232, 232, 232));
        _selectionRectangle.Stroke = _selectionRectangle.Fill;
        if (!this.Children.Contains(_selectionRectangle))
        {
          // Inserting at the icon's index puts the highlight behind the icon, name and later
          // children. The wizard button is then lifted to the top z-order so the highlight never
          // covers it.
          Int32 index = this.Children.IndexOf(_icon);
          this.Children.Insert(index, _selectionRectangle);
          Panel.SetZIndex(_runWizardButton, Int32.MaxValue);
        }
      }
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      if (_runWizardButton == null)
        return;

      // Fades the button back out. The hover highlight is removed only when the row isn't
      // selected, so a selected row keeps its selection look.
      DoubleAnimation animation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(150)), System.Windows.Media.Animation.FillBehavior.HoldEnd);
      _runWizardButton.BeginAnimation(WF.VisualDesigners.ProcessEventDesigner.OpacityProperty, animation);
      if (!_isSelected)
        this.Children.Remove(_selectionRectangle);
    }

    /// <summary>
    /// Builds the 11x11 run-wizard button from an image resource. It starts at opacity 0, so it
    /// stays invisible until the row's hover animation fades it in.
    /// </summary>
    private Canvas GetRotateButton(Color hoverBorderColor)
    {
      Canvas button = new Canvas();
      button.SnapsToDevicePixels = true;
      button.Width = 11;
      button.Height = 11;
      button.Background = new VisualBrush(Utilities.CreateBitmapFromResource(ProcessDesignerResources.RunWizardsIcon));
      button.Opacity = 0;

      // A 15x15 border offset by -2 frames the 11x11 button with 2 units on each side. Its own 150
      // ms fade on button hover gives a second, nested hover cue.
      Rectangle hoverBorder = new Rectangle();
      hoverBorder.Width = 15;
      hoverBorder.Height = 15;
      hoverBorder.Stroke = new SolidColorBrush(hoverBorderColor);
      hoverBorder.Opacity = 0;
      Canvas.SetLeft(hoverBorder, -2);
      Canvas.SetTop(hoverBorder, -2);
      button.Children.Add(hoverBorder);

      button.MouseEnter += (e, f) =>
                           {
                             DoubleAnimation animation = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(150)), System.Windows.Media.Animation.FillBehavior.HoldEnd);
                             hoverBorder.BeginAnimation(WF.VisualDesigners.ProcessEventDesigner.OpacityProperty, animation);
                           };
      button.MouseLeave += (e, f) =>
                           {
                             DoubleAnimation animation = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(150)), System.Windows.Media.Animation.FillBehavior.HoldEnd);
                             hoverBorder.BeginAnimation(WF.VisualDesigners.ProcessEventDesigner.OpacityProperty, animation);
                           };
      return button;
    }

    internal void UpdateBackground(Color color)
    {
      // With the stops at offsets 0 and 3 and an angle of 0, the left-to-right fill reaches only a
      // third of the way from white to the colour at the right edge of the strip. The far stop
      // lies outside the painted area.
      LinearGradientBrush linearGradientBrush = new LinearGradientBrush(new GradientStopCollection(new GradientStop[] { new GradientStop(Colors.White, 0), new GradientStop(color, 3) }), 0);
      _iconArea.Fill = linearGradientBrush;
      this.Background = System.Windows.Media.Brushes.Transparent;
    }

    /// <summary>
    /// Applies Locked and Name changes that go through the component change service, but only for
    /// this designer's own event.
    /// </summary>
    void icgs_ComponentChanged(object sender, ComponentChangedEventArgs e)
    {
      try
      {
        if (e.Component == _event)
        {
          switch (e.Member.Name)
          {
            case "Locked":
              SetLocked((bool)e.NewValue);
              break;
            case "Name":
              _name.Text = e.NewValue as string;
              _nameEditor.Text = e.NewValue as string;
              break;
          }
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    private void SetLocked(bool isLocked)
    {
      // The add and remove are guarded, so a repeated lock state is a no-op apart from
      // repositioning the badges.
      if (isLocked && !this.Children.Contains((System.Windows.UIElement)_lockedIcon))
      {
        this.Children.Add(_lockedIcon);
      }
      else if (!isLocked && this.Children.Contains((System.Windows.UIElement)_lockedIcon))
      {
        this.Children.Remove(_lockedIcon);
      }
      UpdateSpecialIconsLocations();
    }

    // properly space the two special icons, locked and overridden.
    internal void UpdateSpecialIconsLocations()
    {
      if (this.Children.Contains(_lockedIcon) && this.Children.Contains(_overriddenIcon))
      {
        Canvas.SetLeft(_overriddenIcon, -8);
        Canvas.SetLeft(_lockedIcon, -26);
      }
      else if (this.Children.Contains(_lockedIcon))
      {
        Canvas.SetLeft(_lockedIcon, -8);
      }
      else if (this.Children.Contains(_overriddenIcon))
      {
        Canvas.SetLeft(_overriddenIcon, -8);
      }
    }

    private void _nameEditor_KeyDown(object sender, KeyEventArgs e)
    {
      try
      {
        if (e.Key == Key.Return)
        {
          UpdateName();
        }
        else if (e.Key == Key.Escape)
        {
          // Escape copies the label text back into the editor. When the label matches the event's
          // name, UpdateName then sees no change, opens no transaction and just closes the editor.
          _nameEditor.Text = _name.Text;
          UpdateName();
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// Commits the inline edit as one undoable designer transaction, named with the old and new
    /// names. It skips the work when there is no activity or process, no designer host, or no
    /// change. An empty name shows a message, restores the old name and cancels the transaction.
    /// Any exception during the rename shows an error box, restores the name and cancels. The
    /// finally block always hides the editor and shows the label, whatever the outcome.
    /// </summary>
    private void UpdateName()
    {
      try
      {
        if ((_parentActivityDesigner.Activity == null) || (_parentActivityDesigner.Activity.Process == null))
          return;

        IDesignerHost host = _parentActivityDesigner.Activity.Process.GetService(typeof(IDesignerHost)) as IDesignerHost;
        if ((host != null) && (_event.Name != _nameEditor.Text))
        {
          using (DesignerTransaction transaction = host.CreateTransaction(string.Format(ProcessDesignerResources.UndoMessage_RenameEvent, _event.Name, _nameEditor.Text)))
          {
            try
            {
              if (string.IsNullOrEmpty(_nameEditor.Text))
              {
                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ShowMessageForNullOrEmptyLabel(_event, false);
                _nameEditor.Text = _event.Name;
                _name.Text = _event.Name;
                transaction.Cancel();
              }
              else
              {
                _event.Name = _nameEditor.Text;
                _name.Text = _nameEditor.Text;
                transaction.Commit();
              }
            }
            catch (Exception ex)
            {
              IntPtr parentHandle = IntPtr.Zero;
              // Uses the root editor's window handle as the owner of the message box when the
              // chain of containers is present, and IntPtr.Zero otherwise.
              if (_parentActivityDesigner != null && _parentActivityDesigner.ParentDesigner is ProcessDesigner && _parentActivityDesigner.ParentDesigner.KPRContainer != null
                  && _parentActivityDesigner.ParentDesigner.KPRContainer.RootEditor != null)
              {
                parentHandle = _parentActivityDesigner.ParentDesigner.KPRContainer.RootEditor.ParentHandle;
              }
              DesignerFramework.K2MessageBox.ShowMessage(parentHandle, "Process Designer", ex.Message, null, ModalWindowIconTypes.Error, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
              _nameEditor.Text = _event.Name;
              _name.Text = _event.Name;
              transaction.Cancel();
            }
          }
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
      finally
      {
        _nameEditor.Visibility = Visibility.Hidden;
        _name.Visibility = Visibility.Visible;
      }
    }

    internal void Select()
    {
      try
      {
        _isSelected = true;
        // The selected look uses the same grey fill as the hover look but adds a visible, slightly
        // darker border.
        _selectionRectangle.Stroke = new SolidColorBrush(Color.FromRgb(219, 219, 221));
        _selectionRectangle.Fill = new SolidColorBrush(Color.FromRgb(232, 232, 232));
        // As with hover, the rectangle goes just behind the icon and the wizard button is kept on
        // top. The Contains check stops a second insert when the row is already highlighted from
        // hover.
        if (!this.Children.Contains(_selectionRectangle))
        {
          Int32 index = this.Children.IndexOf(_icon);
          this.Children.Insert(index, _selectionRectangle);
          Panel.SetZIndex(_runWizardButton, Int32.MaxValue);
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex); 
      }
    }

    internal void Deselect()
    {
      try
      {
        _isSelected = false;
        if (this.Children.Contains(_selectionRectangle))
          this.Children.Remove(_selectionRectangle);
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// Sizes the children from the new row width. With a width of 200 and a name offset of 30, the
    /// label gets 200 - 30 - 14 = 156, and the editor, sitting 5 units further left, is 5 wider.
    /// The wizard button is anchored from the right edge.
    /// </summary>
    public void SetWidth(double newWidth)
    {
      try
      {
        ProcessActivityDesignerLayoutData activityLayoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;
        this.Width = newWidth;
        _nameEditor.Width = newWidth - Canvas.GetLeft(_nameEditor) - 14;
        _name.Width = newWidth - Canvas.GetLeft(_name) - 14;
        Canvas.SetLeft(_runWizardButton, this.Width - activityLayoutData.EventLayoutData.RunWizardXOffsetFromRight);
        // The highlight starts at 33, so a width of newWidth - 36 ends 3 units short of the row's
        // right edge.
        _selectionRectangle.Width = newWidth - 36;
        // Clips the row to a rounded rectangle using the events strip radius. This also hides the
        // parts of children that extend past the row.
        this.Clip = new RectangleGeometry(new Rect(0, 0, this.Width, this.Height), activityLayoutData.MainAreaLayoutData.EventsStripRadius, activityLayoutData.MainAreaLayoutData.EventsStripRadius);
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// Slides the row vertically over 100 ms. Compose hands off from any move already running, so
    /// rapid reorders chain smoothly instead of snapping. The target is kept in _animateToYLocation
    /// for the completion handler.
    /// </summary>
    internal void SetTop(double newTop)
    {
      try
      {
        _animateToYLocation = newTop;
        DoubleAnimation animation = new DoubleAnimation(_animateToYLocation, new System.Windows.Duration(TimeSpan.FromMilliseconds(100)), System.Windows.Media.Animation.FillBehavior.HoldEnd);
        animation.Completed += new EventHandler(OnEventMovedToNewLocation);
        this.BeginAnimation(Canvas.TopProperty, animation, HandoffBehavior.Compose);
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    private void _runWizardButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // The wizard runs only when the event has a wizard definition and is not locked. The row
        // first becomes the sole selection so that the wizard acts on it.
        if (_event.WizardDefinition != null && (!_event.Locked))
        {
          (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectAll();
          (_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(this);
          this.Select();

          IWizard wizard = _event.WizardDefinition.CreateInstance();

          // The event's position in its activity's event list is passed to the wizard along with
          // the event.
          Int32 eventIndex = _event.Activity.Events.IndexOf(_event);
          (_parentActivityDesigner.ParentDesigner as ProcessDesigner).RunWizard((IPropertyWizard)wizard, new WizardInitializeArgs(_event, false, eventIndex), _event, false, new Point(Canvas.GetLeft(_parentActivityDesigner), Canvas.GetTop(_parentActivityDesigner)), false, true);
        }
        // The click is marked handled even when no wizard runs, so it never reaches the row's
        // selection and drag logic.
        e.Handled = true;
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// Detaches itself from the finished animation so that each SetTop call leaves no handler
    /// behind. It then writes the final Top value, and returns early once Dispose has cleared
    /// _event.
    /// </summary>
    private void OnEventMovedToNewLocation(object sender, EventArgs e)
    {
      if (sender is DoubleAnimation)
        (sender as DoubleAnimation).Completed -= OnEventMovedToNewLocation;
      if (_event == null) return;
      Canvas.SetTop(this, _animateToYLocation);
    }

    internal void CheckMouseMovement(MouseEventArgs e)
    {
      try
      {
        Point mousePoint = e.GetPosition(this);
        // A drag starts only when a left press on an unlocked event armed _startedMoving and the
        // pointer has moved more than 3 units on either axis. For example, starting at (10,10) and
        // moving to (14,10) starts dragging. The flag is cleared at once so that
        // StartDraggingEvent is called once per press.
        if ((!_event.Locked) && (_startedMoving) && (e.LeftButton == MouseButtonState.Pressed))
        {
          if (Math.Abs(mousePoint.X - _mouseStartDrag.X) > 3 || Math.Abs(mousePoint.Y - _mouseStartDrag.Y) > 3)
          {
            _isMoving = true;
            (_parentActivityDesigner.ParentDesigner as ProcessDesigner).StartDraggingEvent(this);
            _startedMoving = false;
          }
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    internal void CheckMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      try
      {
        // Releasing the button before the threshold is crossed disarms the pending drag.
        if (_startedMoving)
        {
          _isMoving = false;
          _startedMoving = false;
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// Called for presses anywhere in the designer. A press outside this row commits any pending
    /// name edit.
    /// </summary>
    internal void CheckMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        try
        {
          if (this.IsMouseOver)
          {
            if (e.ClickCount == 1)
            {
              // Shift+Click does nothing here unless the event is an IPC event, in which case it
              // opens a preview of the process the IPC event refers to.
              if ((_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsShiftCurrentlyPressed)
              {
                // Handle Shift+Click for IPC events
                if (_event is WDIPC.IPCEvent) //TFS Bug #477536 IPC Events inside split lines now can be connected
                  (_parentActivityDesigner.ParentDesigner as ProcessDesigner).CreateProcessPreview(this, (_event as WDIPC.IPCEvent).EventItem.Process);
              }
              else
              {
                // A locked event still takes part in selection, but it never records a drag origin
                // or arms a drag.
                if (!_event.Locked)
                  _mouseStartDrag = e.GetPosition(this);

                // Ctrl+Click toggles this row in or out of the selection and leaves other
                // selections alone.
                if ((_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsControlCurrentlyPressed)
                {
                  if (_isSelected)
                    (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectObject(this);
                  else
                    (_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(this);
                }
                else
                {
                  // A plain click on an unselected row clears the others first. Clicking an
                  // already selected row keeps the multi-selection so that it can be dragged as a
                  // group.
                  if (!_isSelected)
                    (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectAll();
                  (_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(this);
                }

                if (!_event.Locked)
                  _startedMoving = true;
              }
              e.Handled = true;
            }
            else if (e.ClickCount == 2 && !_event.Locked)
            {
              // A double-click on an unlocked event opens the properties when it lands on the
              // icon, and starts renaming when it lands anywhere else on the row.
              if (_icon.IsMouseOver)
                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ShowProperties();
              else
                this.StartEditingName();
              e.Handled = true;
            }
          }
          else
            UpdateName();
        }
        catch (Exception ex)
        {
          Utilities.DisplayError(ex);
        }
    }

    /// <summary>
    /// Swaps the label for the editor, scrolls to the start and selects all text so that typing
    /// replaces the name. It also hides the parent's event insert marker, then focuses the editor.
    /// </summary>
    internal void StartEditingName()
    {
      _name.Visibility = Visibility.Collapsed;
      _nameEditor.Visibility = Visibility.Visible;
      _nameEditor.ScrollToHome();
      _nameEditor.SelectAll();
      _parentActivityDesigner.MainArea.HideEventInsertLocation();
      InvalidateVisual();
      _nameEditor.Focus();
    }

    internal void CheckMouseRightButtonDown(MouseButtonEventArgs e)
    {
      try
      {
        if (this.IsMouseOver)
        {
          // Follows the same rule as a plain left click, so a context menu on a selected row keeps
          // the existing multi-selection.
          if (!_isSelected)
            (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectAll();
          (_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(this);
          e.Handled = true;
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    internal Authoring.Event Event
    {
      get { return _event; }
    }

    /// <summary>
    /// Looked up again on each access from the current process view, and it may be null when the
    /// view has no entry for this event.
    /// </summary>
    internal WD.ProcessViewEventLayoutData LayoutData
    {
      get 
      {
        return (this._parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(this._parentActivityDesigner.Activity).EventLayoutData(_event);
      }
    }

    /// <summary>
    /// The drag-over path uses a 5-unit threshold instead of the 3 used by CheckMouseMovement, and
    /// it drops this row's selection once dragging starts.
    /// </summary>
    internal void CheckOnDragOver(DragEventArgs e)
    {
      if ((!_isMoving) && (_startedMoving))
      {
        Point mousePoint = e.GetPosition(this);
        if (Math.Abs(mousePoint.X - _mouseStartDrag.X) > 5 || Math.Abs(mousePoint.Y - _mouseStartDrag.Y) > 5)
        {
          _isMoving = true;
          (_parentActivityDesigner.ParentDesigner as ProcessDesigner).StartDraggingEvent(this);
          this.Deselect();
        }
      }
    }

    /// <summary>
    /// Only the name colour, strip background and wizard button change here. The selection colour
    /// parameter is not used in this method.
    /// </summary>
    internal void ChangeColor(Color newColor, Color fontNameColor, Color buttonsColor, Color selectionColor)
    {
      _name.Foreground = new SolidColorBrush(fontNameColor);
      _nameEditor.Foreground = new SolidColorBrush(fontNameColor);
      UpdateBackground(newColor);
      BuildButton(newColor);
    }

    /// <summary>
    /// Rebuilds the run-wizard button in the new colour. The old button is unhooked and removed
    /// first, so exactly one button with one click handler remains. Only its Top is set here;
    /// SetWidth supplies its Left.
    /// </summary>
    private void BuildButton(Color color)
    {
      ProcessActivityDesignerLayoutData activityLayoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;
      if (this.Children.Contains(_runWizardButton))
      {
        _runWizardButton.MouseLeftButtonDown -= _runWizardButton_MouseLeftButtonDown;
        this.Children.Remove(_runWizardButton);
      }
      _runWizardButton = GetRotateButton(color);
      _runWizardButton.Width = 10;
      _runWizardButton.Height = 10;
      _runWizardButton.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToRunDefaultWizard);
      _runWizardButton.Cursor = System.Windows.Input.Cursors.Hand;
      Canvas.SetTop(_runWizardButton, activityLayoutData.EventLayoutData.RunWizardYOffset);
      _runWizardButton.MouseLeftButtonDown += _runWizardButton_MouseLeftButtonDown;
      this.Children.Add(_runWizardButton);
    }

    internal Boolean WasJustDraggedAndDropped
    {
      get { return _wasJustDraggedAndDropped; }
      set { _wasJustDraggedAndDropped = value; }
    }

    /// <summary>
    /// Unsubscribes from every source hooked in the constructor and BuildButton, each guarded
    /// against already-null owners. It then drops all visual and model references so that late
    /// callbacks such as OnEventMovedToNewLocation can tell the row has been disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_parentActivityDesigner != null && _parentActivityDesigner.ParentDesigner != null && _parentActivityDesigner.ParentDesigner.View != null)
        {
          _parentActivityDesigner.ParentDesigner.View.QueryCommand -= new EventHandler<ViewQueryCommandEventArgs>(View_OnQueryCommand);
          if (_event != null && _parentActivityDesigner.Activity != null)
          {
            ProcessViewActivityLayoutData processViewActivityLayoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity);
            if (processViewActivityLayoutData != null)
            {
              ProcessViewEventLayoutData evLayout = processViewActivityLayoutData.EventLayoutData(_event);
              if (evLayout != null)
                evLayout.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(pvald_PropertyChanged);
            }
          }
        }
        if (_nameEditor != null)
        {
          _nameEditor.KeyDown -= new KeyEventHandler(_nameEditor_KeyDown);
          _nameEditor.LostFocus -= new RoutedEventHandler(NameEditor_LostFocus);
          _nameEditor.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(NameEditor_LostFocus);
        }
        if (_event != null)
        {
          if (_event.Site != null)
          {
            // The change service is fetched here through the event's Site, while the constructor
            // fetched it through the process's GetService.
            IComponentChangeService service = _event.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (service != null)
            {
              service.ComponentChanged -= new ComponentChangedEventHandler(icgs_ComponentChanged);
              service = null;
            }
          }
          _event.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_event_PropertyChanged);
        }
        if (_runWizardButton != null)
          _runWizardButton.MouseLeftButtonDown -= new MouseButtonEventHandler(_runWizardButton_MouseLeftButtonDown);
        _event = null; 
        _parentActivityDesigner = null;
        _name = null;
        _runWizardButton = null;
        _selectionRectangle = null;
        _nameEditor = null;
        _iconArea = null;
        _icon = null;
        _overriddenIcon = null;
        _breakPoint = null;
        _lockedIcon = null;
        _breakPointActual = null;
        _breakPointCurrent = null;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Reapplies the selection visuals when the row is already marked selected; an unselected row
    /// is left untouched.
    /// </summary>
    internal void EnsureSelected()
    {
      if (_isSelected)
        Select();
    }

    /// <summary>
    /// Replaces the icon with one parsed from XAML text. A parse failure is shown to the user and
    /// falls back to a blank icon. The old icon's child index is reused so that drawing order is
    /// kept, with index 0 used if the old icon was not present.
    /// </summary>
    internal void ChangeIcon(string newIcon)
    {
      try
      {
        System.Windows.FrameworkElement icon = null;
        try
        {
          icon = KPREditorsContainer.GetXAMLObject(newIcon);
        }
        catch (Exception e)
        {
          Utilities.DisplayError(e);
          icon = null;
        }

        ProcessActivityDesignerLayoutData activityLayoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;
        Int32 removeAt = this.Children.IndexOf(_icon);
        if (removeAt > -1)
          this.Children.Remove(_icon);
        else
          removeAt = 0;

        if (icon != null)
        {
          if (Double.IsNaN(icon.Width))
            icon.Width = 16;
          if (Double.IsNaN(icon.Height))
            icon.Height = 16;
          _icon = new Grid();
          _icon.Children.Add(icon);
          // The grid keeps the element's natural size and a LayoutTransform scales it to 16. A
          // 48x32 element gets scales of 0.333 and 0.5, giving 16x16 in layout.
          double xScale = 16 / (double)icon.Width;
          double yScale = 16 / (double)icon.Height;

          _icon.Width = (double)icon.Width;
          _icon.Height = (double)icon.Height;

          _icon.LayoutTransform = new ScaleTransform(xScale, yScale);
        }
        else
        {
          _icon = this.GetBlankIcon();
          _icon.Width = 16;
          _icon.Height = 16;
        }
        Canvas.SetLeft(_icon, 8);
        Canvas.SetTop(_icon, 3);

        _icon.RenderTransform = null;

        this.Children.Insert(removeAt, _icon);
      }
      catch
      {
        // Any other failure counts against the lifetime limit and retries with an empty string.
        // Because the counter is checked while below 4, at most three such retries happen in total
        // across both ChangeIcon overloads.
        _iconChangeExceptionLoopCount++;
        if (_iconChangeExceptionLoopCount < 4)
          ChangeIcon(string.Empty);
      }
    }

    /// <summary>
    /// Same as the XAML overload, but the size comes from the bitmap's pixel dimensions, so the
    /// source must be a BitmapSource. A 32x32 bitmap gets a scale of 0.5. A null or different
    /// source throws and falls into the catch.
    /// </summary>
    internal void ChangeIcon(System.Windows.Controls.Image newIcon)
    {
      try
      {
        ProcessActivityDesignerLayoutData activityLayoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;
        Int32 removeAt = this.Children.IndexOf(_icon);
        if (removeAt > -1)
          this.Children.Remove(_icon);
        else
          removeAt = 0;

        if (newIcon != null)
        {
          _icon = new Grid();
          _icon.Children.Add(newIcon);
          double xScale = 16 / (double)((newIcon.Source as BitmapSource).PixelWidth);
          double yScale = 16 / (double)((newIcon.Source as BitmapSource).PixelHeight);

          _icon.Width = (double)((newIcon.Source as BitmapSource).PixelWidth);
          _icon.Height = (double)((newIcon.Source as BitmapSource).PixelHeight);

          _icon.LayoutTransform = new ScaleTransform(xScale, yScale);
        }
        else
        {
          _icon = this.GetBlankIcon();
          _icon.Width = 16;
          _icon.Height = 16;
        }
        Canvas.SetLeft(_icon, 8);
        Canvas.SetTop(_icon, 3);

        _icon.RenderTransform = null;

        this.Children.Insert(removeAt, _icon);
      }
      catch
      {
        _iconChangeExceptionLoopCount++;
        if (_iconChangeExceptionLoopCount < 4)
          ChangeIcon(string.Empty);
      }
    }

    /// <summary>
    /// The flags are set before Icon, so any handler that reacts to the Icon change reads flags
    /// that already match the new value. The image is stored as base64.
    /// </summary>
    internal void SaveIcon(System.Windows.Controls.Image newIcon)
    {
      ProcessViewEventLayoutData evLayout = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity).EventLayoutData(_event);
      evLayout.HasCustomIcon = true;
      evLayout.IsCustomIconXAML = false;
      evLayout.Icon = Utilities.ConvertImageToBase64(newIcon);
    }

    /// <summary>
    /// Stores XAML text as the custom icon, with the XAML flag set before the Icon value.
    /// </summary>
    internal void SaveIcon(string newIcon)
    {
      ProcessViewEventLayoutData evLayout = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity).EventLayoutData(_event);
      evLayout.HasCustomIcon = true;
      evLayout.IsCustomIconXAML = true;
      evLayout.Icon = newIcon;
    }

    /// <summary>
    /// Shows or hides the overridden badge for the current layer and remembers the state, then
    /// re-spaces the badges alongside the lock badge.
    /// </summary>
    internal void SetupForCurrentLayer(bool isOverridden)
    {
      _isOverridden = isOverridden;
      if (_isOverridden)
      {
        if (!this.Children.Contains(_overriddenIcon))
          this.Children.Add(_overriddenIcon);
      }
      else if (this.Children.Contains(_overriddenIcon))
        this.Children.Remove(_overriddenIcon);
      UpdateSpecialIconsLocations();
    }

    /// <summary>
    /// Removes the badge without changing _isOverridden.
    /// </summary>
    internal void HideOverriddenForCurrentLayer()
    {
      if (this.Children.Contains(_overriddenIcon))
        this.Children.Remove(_overriddenIcon);
      UpdateSpecialIconsLocations();
    }

    internal Boolean IsSelected
    {
      get { return _isSelected; }
    }

    /// <summary>
    /// With no notes for the event, a new note is created at the parent activity's top-left with
    /// the default size. Otherwise every note is set to the opposite of the first note's
    /// visibility, so mixed states become uniform. For example, a visible first note and a hidden
    /// second note both end up hidden.
    /// </summary>
    internal void ToggleNotes()
    {
      List<TextLabel> notes = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).GetNotesForK2Object(_event);
      if (notes.Count == 0)
      {
        TextLabel note = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).AddNote(Guid.NewGuid().ToString(), _event.Guid.ToString("B"), VisualDesigners.Resources.NewNote, new Point(Canvas.GetLeft(_parentActivityDesigner), Canvas.GetTop(_parentActivityDesigner)),  Utilities.ConvertToSystemWindowsSize(ProcessViewNoteLayoutData.DefaultSize), true, true);
        // Bring the newly added note into view.
        if (note != null)
        {
          note.BringIntoView();
        }
      }
      else
      {
        Nullable<Boolean> newVisible = null;
        foreach (TextLabel note in notes)
        {
          // The note's Tag is expected to hold its ProcessViewNoteLayoutData.
          ProcessViewNoteLayoutData layoutData = note.Tag as ProcessViewNoteLayoutData;
          if (!newVisible.HasValue)
            newVisible = !layoutData.Visible;
          layoutData.Visible = (newVisible == null ? true : newVisible.Value);
        }
      }
    }

    /// <summary>
    /// Hides every note attached to this event, whatever its current state.
    /// </summary>
    internal void HideNotes()
    {
      List<TextLabel> notes = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).GetNotesForK2Object(_event);
      foreach (TextLabel note in notes)
      {
        ProcessViewNoteLayoutData layoutData = note.Tag as ProcessViewNoteLayoutData;
        layoutData.Visible = false;
      }
    }

    /// <summary>
    /// Set by callers before the row is shown. ProcessEventDesigner_Loaded reads it once, clears it
    /// and then opens the name editor.
    /// </summary>
    internal Boolean EditOnShow { get; set; }
  }
}
