/*
 * Implements a search box with two modes. In the idle mode a prompt overlay (SearchType) sits over
 * the empty text box and the look-in button is showing. Clicking that button or pressing Enter
 * raises SearchInvoked with the current text and replaces the button with the cancel button. While
 * the cancel button is showing, each non-empty edit raises SearchInvoked again, so results follow
 * the typing, and emptying the text raises ClearInvoked. Cancel and Reset both return the control
 * to the idle mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System;
using System.Windows.Browser;
using System.Windows.Controls.Primitives;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Runtime.Serialization.Json;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.ComponentModel;

namespace Sourcecode.WebDesigner.Designer
{
	public partial class ContextBrowserSearch : UserControl
	{
		public ContextBrowserSearch()
		{
			InitializeComponent();
      SearchType.Text = Sourcecode.WebDesigner.Designer.Resources.ContextBrowserSearch_Search;
      // On Safari the KeyUp handler is registered with handledEventsToo set to true, so it still
      // runs for key-ups the TextBox has already marked handled.
      if (HtmlPage.BrowserInformation.ProductName == "Safari")
      {
        SearchText.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);            
      }
    }

    public event EventHandler<ContextBrowserSearchEventArgs> SearchInvoked;
    public event EventHandler ClearInvoked;
    public event EventHandler CancelInvoked;

    /// <summary>
    /// Restores the idle mode without raising CancelInvoked. If the text was not already empty,
    /// clearing it goes through SearchText_TextChanged and raises ClearInvoked.
    /// </summary>
    internal void Reset()
    {
      LookinButton.Visibility = Visibility.Visible;
      CancelButton.Visibility = Visibility.Collapsed;
      SearchText.Text = "";
      SearchType.Visibility = Visibility.Visible;
      SearchText.Padding = new Thickness(5);      
    }

		private void LookinButton_MouseEnter(object sender, MouseEventArgs e)
    {
			MouseOverAnim.Begin();
		}

		private void LookinButton_MouseLeave(object sender, MouseEventArgs e)
    {
			MouseLeaveAnim.Begin();
		}

    /// <summary>
    /// SearchInvoked is raised even when the text is empty. Collapsing the look-in button is what
    /// turns on live searching in SearchText_TextChanged.
    /// </summary>
    private void LookinButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (SearchInvoked != null)
      {
        SearchInvoked(this, new ContextBrowserSearchEventArgs(SearchText.Text));
      }
      LookinButton.Visibility = Visibility.Collapsed;
      CancelButton.Visibility = Visibility.Visible; 
    }

    private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (!String.IsNullOrEmpty(SearchText.Text))
      {
        // A collapsed look-in button means a search is already active, so each edit re-runs the
        // search with the new text.
        if (LookinButton.Visibility == Visibility.Collapsed && SearchInvoked != null)
        {
          SearchInvoked(this, new ContextBrowserSearchEventArgs(SearchText.Text));
          LookinButton.Visibility = Visibility.Collapsed;
          CancelButton.Visibility = Visibility.Visible;
        }
        SearchType.Visibility = Visibility.Collapsed;
      }
      else
      {
        // An empty box shows the prompt again and tells listeners to clear their results.
        SearchType.Visibility = Visibility.Visible;

        if (ClearInvoked != null)
        {
          ClearInvoked(this, EventArgs.Empty);
        }
      }
    }

    private void SearchText_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Enter)
      {
        if (SearchInvoked != null)
        {
          SearchInvoked(this, new ContextBrowserSearchEventArgs(SearchText.Text));
        }
        LookinButton.Visibility = Visibility.Collapsed;
        CancelButton.Visibility = Visibility.Visible;
        // Marking Enter handled keeps the key press from reaching any ancestor.
        e.Handled = true;
      }
    }    

    /// <summary>
    /// The prompt overlay covers the text box, so clicking it has to hide it and move focus to the
    /// box by hand.
    /// </summary>
    private void SearchType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      SearchType.Visibility = Visibility.Collapsed;
      SearchText.Focus();
      SearchText.Padding = new Thickness(5);
    }

    private void CancelButton_MouseEnter(object sender, MouseEventArgs e)
    {
      MouseOverAnimSearch.Begin();
    }

    private void CancelButton_MouseLeave(object sender, MouseEventArgs e)
    {
      MouseLeaveAnimSearch.Begin();
    }

    private void CancelButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (CancelInvoked != null)
      {
        CancelInvoked(this, EventArgs.Empty);
      }
      // Clearing the text after CancelInvoked makes SearchText_TextChanged raise ClearInvoked too,
      // but only if there was text.
      LookinButton.Visibility = Visibility.Visible;
      CancelButton.Visibility = Visibility.Collapsed;
      SearchText.Text = "";
      SearchType.Visibility = Visibility.Visible;
      SearchText.Padding = new Thickness(5);
    }

    private void SearchText_GotFocus(object sender, RoutedEventArgs e)
    {
      SearchType.Visibility = Visibility.Collapsed;
    }
	}

  /// <summary>
  /// Carries the search text. It is set once in the constructor and exposed read-only.
  /// </summary>
  public class ContextBrowserSearchEventArgs : EventArgs
  {
    string _text;

    public ContextBrowserSearchEventArgs(string text)
    {
      _text = text;
    }

    public string Text
    {
      get { return _text; } 
    }
  }
}
