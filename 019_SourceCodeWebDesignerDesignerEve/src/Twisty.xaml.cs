namespace SourceCode.WebDesigner.Designer.Events.Controls
{
  using System.Collections.Generic;
  
  using static Sourcecode.WebDesigner.Designer.MainApplication;

  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using System.Windows.Ink;
  using System.Windows.Input;
  using System.Windows.Media.Animation;
  using System.Windows.Media.Imaging;

  public partial class Twisty : UserControl, IDisposable
  {
    private bool _expanded = false;
    private List<UIElement> _associatedControls;
    private bool _mouseDown = false;
    private bool _mouseEntered = false;

    /// <summary>
    /// Starts collapsed with the collapse image. Associated controls added later keep their own
    /// visibility until Expand or Collapse runs.
    /// </summary>
    public Twisty()
    {
      InitializeComponent();
      _associatedControls = new List<UIElement>();

      BitmapImage bi = new BitmapImage(new Uri(MainApplicationControl.RootURL + @"/Images/TwistyCollapse16.png"));

      TwistyImage.Source = bi;

      _expanded = false;
      _mouseDown = false;

      _mouseEntered = false;

      TwistyImage.MouseLeftButtonDown += TwistyMouseDown;
      TwistyImage.MouseLeftButtonUp += TwistyMouseUp;
      TwistyImage.MouseLeave += TwistyMouseLeave;
      TwistyImage.MouseEnter += TwistyMouseEnter;
    }

    /// <summary>
    /// collection of controls to be set to collapsed or visible when the twisty is expanded or collapsed
    /// </summary>
    public List<UIElement> AssociatedControls
    {
      get
      {
        return _associatedControls;
      }
      // Must not be null, because Expand and Collapse enumerate the list. Elements added after a
      // call change only on the next Expand or Collapse.
      set
      {
        _associatedControls = value;
      }
    }

    /// <summary>
    /// whether or not the twisty is expanded
    /// </summary>
    public bool Expanded
    {
      get
      {
        return _expanded;
      }
    }

    /// <summary>
    /// Expands the twisty and all associated controls
    /// </summary>
    public void Expand()
    {
      _expanded = true;
      // The image and its size are set inside the loop. With no associated controls only the flag
      // changes and the image stays as it was.
      foreach (UIElement element in _associatedControls)
      {
        element.Visibility = System.Windows.Visibility.Visible;

        BitmapImage bi = new BitmapImage(new Uri(MainApplicationControl.RootURL + @"/Images/TwistyExpand16.png"));

        TwistyImage.Source = bi;
        // The expand image is shown 6x6 while Collapse uses 5x9.
        TwistyImage.Width = 6;
        TwistyImage.Height = 6;
      }
    }

    /// <summary>
    /// Collapse the twisty control and all associated controls
    /// </summary>
    public void Collapse()
    {
      _expanded = false;
      // The same empty-list rule as Expand applies: with no associated controls the collapse image
      // and size are not reapplied.
      foreach (UIElement element in _associatedControls)
      {
        element.Visibility = System.Windows.Visibility.Collapsed;

        BitmapImage bi = new BitmapImage(new Uri(MainApplicationControl.RootURL + @"/Images/TwistyCollapse16.png"));

        TwistyImage.Source = bi;
        TwistyImage.Width = 5;
        TwistyImage.Height = 9;

      }
    }

    /// <summary>
    /// toggle between expanded and collapsed states
    /// </summary>
    /// <returns>returns true if the new state is expanded</returns>
    public bool Toggle()
    {
      if (_expanded)
      {
        Collapse();
      }
      else
      {
        Expand();
      }

      return _expanded;
    }

    /// <summary>
    /// mouse down event for the twisty image
    /// </summary>
    /// <param name="source"></param>
    /// <param name="args"></param>
    private void TwistyMouseDown(object source, MouseButtonEventArgs args)
    {
      _mouseDown = true;
    }

    /// <summary>
    /// mouse up event for the twisty image
    /// </summary>
    /// <param name="source"></param>
    /// <param name="args"></param>
    private void TwistyMouseUp(object source, MouseButtonEventArgs args)
    {
      // Toggles only when the press began on the image and the pointer is over it at release.
      // Leaving clears just the hover flag, so leaving and re-entering before release still
      // toggles.
      if (_mouseEntered && _mouseDown)
      {
        Toggle();
      }

      // Cleared on every release so a later release without a fresh press does nothing.
      _mouseDown = false;
    }

    /// <summary>
    /// mouse leave event for the twisty image
    /// </summary>
    /// <param name="source"></param>
    /// <param name="args"></param>
    private void TwistyMouseLeave(object source, MouseEventArgs args)
    {
      _mouseEntered = false;
    }

    /// <summary>
    /// mouse enter event for the twisty image
    /// </summary>
    /// <param name="source"></param>
    /// <param name="args"></param>
    private void TwistyMouseEnter(object source, MouseEventArgs args)
    {
      _mouseEntered = true;
    }

    /// <summary>
    /// detach the mouse handlers of the twisty image
    /// </summary>
    public void Dispose()
    {
      // Only the mouse wiring is removed; Expand, Collapse and Toggle still work when called
      // directly.
      TwistyImage.MouseLeftButtonDown -= TwistyMouseDown;
      TwistyImage.MouseLeftButtonUp -= TwistyMouseUp;
      TwistyImage.MouseLeave -= TwistyMouseLeave;
      TwistyImage.MouseEnter -= TwistyMouseEnter;
    }
  }
}
