/*
 * Shows an exception in a child window, with its message above and either a page-not-found line or
 * the stack trace below.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Viewflow.SLViewer
{
	public partial class ErrorWindow : ChildWindow
	{
       
        public ErrorWindow(Exception e)
            : this(e, null)
        {
          
        }

        /// <summary>
        /// A null message or stack trace shows as empty text; giving a URI replaces the stack trace
        /// with the not-found line.
        /// </summary>
        public ErrorWindow(Exception e, Uri uri)
        {
            string message = e.Message ?? "";
            
            InitializeComponent();
            ErrorMessage.Text = message;
            if (uri != null)
            {
                txtErrorDetails.Text = "Page not found: \"" + uri.ToString() + "\"";
            }
            else
            {
                txtErrorDetails.Text = e.StackTrace ?? "";
            }
        }

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the ChildWindow with a true result.
			this.DialogResult = true;
		}
	}
}
