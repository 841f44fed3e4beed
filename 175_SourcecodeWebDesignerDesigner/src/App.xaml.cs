/*
 * Starts the application and reports errors. On startup it rebuilds the UI culture from the
 * current culture's name and sets a new Page as the root visual. Any unhandled exception is turned
 * into a text report with its message and stack trace, plus the inner exception's when there is
 * one. The report goes to the main page, or to a browser alert if no page exists yet.
 * SafariBackspaceHandler is a KeyUp handler that carries out backspace deletion on a TextBox by
 * editing its text directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Threading;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Resource lookup then follows the same culture as number and date formatting.
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Thread.CurrentThread.CurrentCulture.Name);
            this.RootVisual = new Page();
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            Exception objException = e.ExceptionObject;
            string strExceptionMessage = "An application error has occurred:" + "\r\r" +
            "Exception:" + "\r\r" + objException.Message;
            strExceptionMessage += "\r\r" + "Stack Trace:" + "\r\r" + objException.StackTrace;

            if (objException.InnerException != null)
            {
                strExceptionMessage += "\r\r" + "Inner Exception:" + "\r\r" +
                objException.InnerException.Message;
                strExceptionMessage += "\r\r" + "Inner Exception Stack Trace:"
                + "\r\r" + objException.InnerException.StackTrace;
            }

            // Page.MainPage is null for errors raised before a page exists, so the browser's alert
            // is used instead.
            if (Page.MainPage != null)
            {
                Page.MainPage.ShowMessage(strExceptionMessage, false, true);
            }
            else
            {
                HtmlPage.Window.Invoke("alert", strExceptionMessage);
            }

            // Marking the error handled keeps the application running rather than letting the
            // runtime stop it.
            e.Handled = true;
        }
    }

    public static class SafariBackspaceHandler
    {
        public static void Backspace_KeyUp(object sender, KeyEventArgs e)
        {
             // The cast throws if the handler is attached to anything other than a TextBox.
             TextBox box = (TextBox)sender;
             if(e.Key == Key.Back && ((box.Text).Length > 0))
             {    
                 // save the backspace offset
                 int prevOffset = box.SelectionStart;
             
                 // Example: for "abcd" with the caret at 3 and no selection, index 2 is removed,
                 // giving "abd" with the caret at 2. A caret at 0 falls to the else branch, where
                 // removing zero characters changes nothing.
                 if ((box.SelectionLength == 0) && (box.SelectionStart != 0))
                 {
                     // remove the character before the current offset
                     box.Text = box.Text.Remove(prevOffset-1, 1);
                     // set the offset from the saved backspace offset
                     box.SelectionStart = prevOffset-1;
                 }
                 else
                 {
                     // String cut/replace operation occured remove this selection
                     box.Text = box.Text.Remove(prevOffset, box.SelectionLength);
                     // set the offset from the saved backspace offset
                     box.SelectionStart = prevOffset;
                 }
             }    
        }
    }
}
