/*
 * Wraps the platform clipboard behind IClipboard. A SecurityException, raised when clipboard
 * access is refused, becomes a message to the user instead of an exception.
 */
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer
{
    public class Clipboard : IClipboard
    {
        private string _clipboardData = string.Empty;
        private const string ClipboardFailure1 = "The object couldn't be copied into the clipboard.";

        public Clipboard()
        { }


        /// <summary>
        /// Returns true once the text is placed on the clipboard. If access is refused it shows a
        /// message and returns false; any other exception still reaches the caller.
        /// </summary>
        public bool SetText(string text)
        {
            try
            {
                System.Windows.Clipboard.SetText(text);
            }
            catch (System.Security.SecurityException)
            {
                Page.MainPage.ShowMessage(Resources.Message_Clipboard_AccessNotAllowed, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// If access is refused the message is shown and an empty string is returned, so a caller
        /// cannot tell a refusal from an empty clipboard.
        /// </summary>
        public string GetText()
        {
            try
            {
                return System.Windows.Clipboard.GetText();
            }
            catch (System.Security.SecurityException)
            {
                Page.MainPage.ShowMessage(Resources.Message_Clipboard_AccessNotAllowed, false);
            }
            return string.Empty;
        }
    }
}
