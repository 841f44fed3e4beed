/*
 * Implements a grid of colour swatches that highlights the swatch under the mouse and reports a
 * clicked swatch's colour. Both mouse handlers find the swatch by scanning rectangles named
 * ColorRect_1 to ColorRect_70 and checking the pointer against each one's bounds. A click stores
 * that swatch's colour and raises ColorSelected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
namespace SourceCode.WebDesigner.DesignerPlugin.General.Client {
  public partial class ColorPicker : System.Windows.Controls.UserControl, System.IDisposable {
    private System.Windows.Media.Color _selectedColor = default(System.Windows.Media.Color);
    public event System.EventHandler ColorSelected;

    public ColorPicker() {
      this.InitializeComponent();
    }

    public void Dispose() {
    }

    private void Grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
      // Hidden first so the outline stays hidden when the pointer lies between swatches.
      SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
      for (System.Int32 i = 1; i <= 70; i++) {
	System.Windows.Shapes.Rectangle rect = LayoutRoot.FindName(("ColorRect_" + i)) as System.Windows.Shapes.Rectangle;
	System.Windows.Point p = e.GetPosition(rect);
	// The one-pixel margin on every side means a pointer on a swatch's edge still counts as inside
	// it.
	if (p.X >= -1 && p.X <= rect.Width + 1 && p.Y >= -1 && p.Y <= rect.Height + 1) {
	  System.Windows.Media.MatrixTransform xform = rect.TransformToVisual((rect.Parent as System.Windows.Controls.Grid)) as System.Windows.Media.MatrixTransform;
	  // The outline is placed 2 pixels up and left of the swatch, so a swatch at offset (40,20)
	  // gives a margin of (38,18).
	  SelectionRectangle.Margin = new System.Windows.Thickness(xform.Matrix.OffsetX - 2, xform.Matrix.OffsetY - 2, 0, 0);
	  SelectionRectangle.Visibility = System.Windows.Visibility.Visible;
	  return;
	}
      }
    }

    private void Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
      SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
    }

    /// <summary>
    /// Setting this only stores the value and does not raise ColorSelected.
    /// </summary>
    public System.Windows.Media.Color SelectedColor {
      get {
	return this._selectedColor;
      }
      set {
	this._selectedColor = value;
      }
    }

    private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
      for (System.Int32 i = 1; i <= 70; i++) {
	System.Windows.Shapes.Rectangle rect = LayoutRoot.FindName(("ColorRect_" + i)) as System.Windows.Shapes.Rectangle;
	System.Windows.Point p = e.GetPosition(rect);
	if (p.X >= -1 && p.X <= rect.Width + 1 && p.Y >= -1 && p.Y <= rect.Height + 1) {
	  // Each swatch's Fill must be a SolidColorBrush, or this cast throws.
	  this._selectedColor = ((System.Windows.Media.SolidColorBrush)((System.Windows.Shapes.Shape)rect).Fill).Color;
	  if (ColorSelected != null) {
	    ColorSelected(this, System.EventArgs.Empty);
	  }
	  // Stopping at the first hit means a point shared by two swatches picks the lower-numbered
	  // one.
	  break;
	}
      }
    }
  }
}
