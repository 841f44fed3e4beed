using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using SourceCode.Framework;

namespace SourceCode.Workflow.DesignerFramework
{
    /// <summary>
    /// Shared static state means only one top-level message box and its details dialog are tracked
    /// at a time.
    /// </summary>
    public class K2MessageBox
    {
        private static Window CurrentMessageBox;
        private static string AdditionalInfo;
        private static List<ModalWindowButtonTypes> Buttons;
        private static Boolean ShowingDetails;

        /// <summary>
        /// Fixes the window width to the width the content measured on first load, so it does not
        /// resize afterwards.
        /// </summary>
        private static void window_Loaded(object sender, RoutedEventArgs e)
        {
            var window = (Window)sender;
            // The handler unsubscribes itself, so it runs only once for each window.
            window.Loaded -= window_Loaded;
            var content = (K2MessageBoxContent)window.Content;
            window.Width = content.ActualWidth;
        }

        /// <summary>
        /// Detaches the handlers so the static class keeps no references to a closed window.
        /// </summary>
        private static void window_Closed(object sender, EventArgs e)
        {
            var window = (Window)sender;
            window.Closed -= window_Closed;
            var content = (K2MessageBoxContent)window.Content;
            content.DetailsLink.Click -= DetailsLink_Click;

            // Closing the details dialog must leave the outer box's state alone, because the outer
            // box can still reopen the details.
            if (!ShowingDetails)
            {
                AdditionalInfo = string.Empty;
                AdditionalInfo = null;
                CurrentMessageBox = null;
            }

            if (Buttons != null)
            {
                Buttons.Clear();
                Buttons = null;
            }
        }

        /// <summary>
        /// Opens the details as a nested modal box owned by the current message box, with only an
        /// OK button and no further link.
        /// </summary>
        private static void DetailsLink_Click(object sender, RoutedEventArgs e)
        {

            // The flag is set while the nested dialog is open, so its setup and its close do not
            // overwrite or clear the outer box's state.
            ShowingDetails = true;
            ShowMessage(CurrentMessageBox, "Additional Info", AdditionalInfo, null, ModalWindowIconTypes.None,ModalWindowButtonTypes.OK);
            ShowingDetails = false;
        }

        private static ModalWindowButtonTypes ConfigureWindowAndShow(ModalWindow window, string title, string message, string additionalInfo, ModalWindowIconTypes icon, params ModalWindowButtonTypes[] buttons)
        {
            // Copies the requested buttons, or the default OK and Cancel when the array is null.
            Buttons = buttons != null
                ? new List<ModalWindowButtonTypes>(buttons)
                : new List<ModalWindowButtonTypes> { ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel };
            var content = new K2MessageBoxContent();

            // The details link is shown and wired only when there is text to show, so empty or
            // null info gives no link.
            if (!string.IsNullOrEmpty(additionalInfo))
            {
                content.Details.Visibility = Visibility.Visible;
                content.DetailsLink.Click += DetailsLink_Click;
            }


            window.Loaded += window_Loaded;
            window.Closed += window_Closed;
            window.Title = title;
            // The window sizes to its content but can be no wider than the content's MaxWidth of
            // 500.
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.MaxWidth = content.MaxWidth;
            window.Content = content;

            window.HideButton(ModalWindowButtonTypes.Cancel); // by default we hide the cancel button

            // A null array gets OK and Cancel, while an empty array adds no buttons.
            if (buttons != null)
            {
                foreach (var button in buttons)
                {
                    window.ShowButton(button);
                }
            }
            else
            {
                window.ShowButton(ModalWindowButtonTypes.OK);
                window.ShowButton(ModalWindowButtonTypes.Cancel);
            }

            Grid iconContent = null;

            switch (icon)
            {
                case ModalWindowIconTypes.Error:
                    iconContent = new ErrorImage();
                    content.IconBorder.Child = iconContent;
                    break;

                case ModalWindowIconTypes.Info:
                    iconContent = new InfoImage();
                    content.IconBorder.Child = iconContent;
                    break;

                case ModalWindowIconTypes.Warning:
                    iconContent = new WarningImage();
                    content.IconBorder.Child = iconContent;
                    break;

                case ModalWindowIconTypes.Question:
                    iconContent = new QuestionImage();
                    content.IconBorder.Child = iconContent;
                    break;

                case ModalWindowIconTypes.None:
                    break;
            }

            content.txtMessage.Text = message;

            // Only the top-level box records its details and becomes the owner for the details
            // dialog.
            if (!ShowingDetails)
            {
                AdditionalInfo = additionalInfo;
                CurrentMessageBox = window;
            }

            // This call blocks until the dialog closes, and the result is whichever button closed
            // it.
            window.ShowDialog();
            return window.MostRecentButtonClicked;
        }

        private AccessText CreateButtonText(string text)
        {
            return new AccessText()
            {
                Foreground = Brushes.White,
                FontFamily = new FontFamily("Arial"),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Text = text
            };
        }


        /// <summary>
        /// Displays a custom message box with buttons and icons designed specifically for CALRELIO.
        /// </summary>
        /// <param name="parent">The parent window that creates the dialog.</param>
        /// <param name="title">The title of the dialog box.</param>
        /// <param name="message">The message to display in the message box.</param>
        /// <param name="additionalInfo">Additional information that can be expanded.</param>
        /// <param name="icon">The icon to display in the dialog box.</param>
        /// <param name="buttons">The buttons to display in the dialog box.</param>
        /// <returns>Returns the result of the button clicked.</returns>
        public static ModalWindowButtonTypes ShowMessage(Window parent, string title, string message, string additionalInfo, ModalWindowIconTypes icon, params ModalWindowButtonTypes[] buttons)
        {
            var window = new ModalWindow(parent);
            return ConfigureWindowAndShow(window, title, message, additionalInfo, icon, buttons);
        }

        /// <summary>
        /// Displays a custom message box with buttons and icons designed specifically for CALRELIO.
        /// </summary>
        /// <param name="parent">The parent window that creates the dialog.</param>
        /// <param name="title">The title of the dialog box.</param>
        /// <param name="message">The message to display in the message box.</param>
        /// <param name="additionalInfo">Additional information that can be expanded.</param>
        /// <param name="icon">The icon to display in the dialog box.</param>
        /// <param name="buttons">The buttons to display in the dialog box.</param>
        /// <returns>Returns the result of the button clicked.</returns>
        public static ModalWindowButtonTypes ShowMessage(IntPtr parent, string title, string message, string additionalInfo, ModalWindowIconTypes icon, params ModalWindowButtonTypes[] buttons)
        {
            var window = new ModalWindow(parent);
            return ConfigureWindowAndShow(window, title, message, additionalInfo, icon, buttons);
        }
    }
}
