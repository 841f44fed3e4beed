/*
 * Immutable event payload describing a font choice: the family, point size, and bold and italic
 * flags are fixed in the constructor and exposed only through read-only getters.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SourceCode.Workflow.VisualDesigners {
  public class FontChangedEventArgs:EventArgs
  {
    private FontFamily _newFontFamily;
    private double     _newFontSize;
    private bool _isBold;
    private bool _isItalic;

    /// <summary>
    /// Arguments are stored exactly as passed, with no validation, so a null family or a zero size
    /// reaches handlers unchanged.
    /// </summary>
    public FontChangedEventArgs(FontFamily fontFamily,double size, bool isBold, bool isItalic)
    {
      _newFontFamily = fontFamily;
      _newFontSize   = size;
      _isBold        = isBold;
      _isItalic      = isItalic;
    }

    public FontFamily FontFamily
    {
      get { return _newFontFamily; }
    }

    public double Size
    {
      get { return _newFontSize; }
    }

    public bool IsBold
    {
      get { return _isBold; }
    }

    public bool IsItalic
    {
      get { return _isItalic; }
    }
  }
}
