namespace SourceCode.WebDesigner.Designer.Events.Controls
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Ink;
  using System.Windows.Input;
  using System.Windows.Media.Animation;
  using Designer.ObjectModel;
  using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.Clients;

  using Sourcecode.WebDesigner.Designer.DragDrop;

  #region YesNoControl
  /// <summary>
  /// Interaction logic for YesNoControl.xaml
  /// </summary>
  public partial class YesNoControl : UserControl, IDragDrop, IDisposable
  {
    bool _isDisposed;

    /// <summary>
    /// Event raised when value change.
    /// </summary>
    public event RoutedEventHandler ValueChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="YesNoControl"/> class.
    /// </summary>
    public YesNoControl(string id)
    {
      InitializeComponent();

      // The id becomes the radio group name, so controls with different ids keep separate
      // selections and controls sharing an id exclude each other.
      this.chkFalse.GroupName = id;
      this.chkTrue.GroupName = id;
      this.chkFalse.Content = SourceCode.WebDesigner.Designer.Events.Controls.Resources.No;
      this.chkTrue.Content = SourceCode.WebDesigner.Designer.Events.Controls.Resources.Yes;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is disposed.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is disposed; otherwise, <c>false</c>.
    /// </value>
    public bool IsDisposed
    {
      get { return this._isDisposed; }
    }

    /// <summary>
    /// Gets or sets the Value.
    /// </summary>
    /// <value>The Value.</value>
    public string Value
    {
      get
      {
        // With neither button checked this reads as "no".
        if (this.chkTrue.IsChecked.Value)
          return "yes";
        return "no";
      }
      set
      {
        // Only the exact lowercase "yes" selects Yes; null, "Yes" or any other text selects No.
        if (value == "yes")
        {
          this.chkTrue.IsChecked = true;
          // Raised on every set, even when the selection does not change, and with null args
          // unlike the click path.
          if (ValueChanged != null)
            ValueChanged(this, null);
        }
        else
        {
          this.chkFalse.IsChecked = true;
          if (ValueChanged != null)
            ValueChanged(this, null);
        }
      }
    }

    private void chkFalse_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // Clicks forward the button's own args, so handlers cannot count on args being null.
      if (ValueChanged != null)
        ValueChanged(this, e);

    }

    private void chkTrue_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      if (ValueChanged != null)
        ValueChanged(this, e);
    }

    /// <summary>
    /// Called when [drag leave].
    /// </summary>
    /// <param name="dragdata">The dragdata.</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
    public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
    {
    }

    /// <summary>
    /// Called when [drop].
    /// </summary>
    /// <param name="dragData">The drag data.</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
    public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
    {
    }

    /// <summary>
    /// Called when [drag over].
    /// </summary>
    /// <param name="dragData">The drag data.</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
    /// <returns></returns>
    public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
    {
      Point cp = e.GetPosition(this);

      // Left, top and right edges are excluded but the bottom edge counts, so a point at Y equal
      // to ActualHeight is still inside.
      if (cp.X > 0 && cp.X < ActualWidth && cp.Y > 0 && cp.Y <= ActualHeight)
      {
        if (dragData is ContextRuleTemplate)
        {
          // Type is compared case-insensitively. String, boolean or an empty type accepts the
          // drag; anything else falls through to null.
          if ((dragData as ContextRuleTemplate).Type.ToLower() == "system.string" || (dragData as ContextRuleTemplate).Type.ToLower() == "" ||( dragData as ContextRuleTemplate).Type.ToLower() == "system.boolean")
            return this;
        }

      }

      return null;
    }

    /// <summary>
    /// Disposes this instance.
    /// </summary>
    public void Dispose()
    {
      // Removes both radio buttons from the layout.
      this.LayoutRoot.Children.Clear();
    }

  }
#endregion
}
