/*
 * Implements a search box whose placeholder label (SearchType) sits over the text. Typing hides
 * the label, while emptying the text raises ClearInvoked and shows the label again. Enter raises
 * SearchInvoked, clicking the label focuses the text box, and SetSearchType changes the label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Browser;

namespace Sourcecode.WebDesigner.Designer
{
	public partial class LookInTextBox : UserControl
	{
		public LookInTextBox()
		{
			this.InitializeComponent();
			SearchType.Text = Sourcecode.WebDesigner.Designer.Resources.LookInTextBox_Text1;
			// On Safari an extra KeyUp handler is added with handledEventsToo set to true, so it
			// runs even after the text box marks the key handled.
			if (HtmlPage.BrowserInformation.ProductName == "Safari")
				SearchText.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
		}

		internal void SetSearchType(string display)
		{
			SearchType.Text = display;
		}

		private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!String.IsNullOrEmpty(SearchText.Text))
				SearchType.Visibility = Visibility.Collapsed;
			else
			{
				// Raised whenever the text becomes empty, whether by typing or by setting it in
				// code.
				if (ClearInvoked != null)
					ClearInvoked(this, EventArgs.Empty);
				SearchType.Visibility = Visibility.Visible;
			}
		}

		public void SetFocus()
		{
			SearchText.Focus();
		}

		private void SearchText_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				if (SearchInvoked != null)
					SearchInvoked(this, EventArgs.Empty);
				// Marks Enter handled so it goes no further.
				e.Handled = true;
			}
		}

		private void SearchType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			SearchType.Visibility = Visibility.Collapsed;
			SearchText.Focus();
			e.Handled = true;
		}
		public event EventHandler SearchInvoked;
		public event EventHandler ClearInvoked;
	}
}
