/*
 * Provides shared UI helpers for the environment plugins. It picks the caption of a browser's root
 * node from the current environment and the connection state. It builds and shows modal message
 * boxes for server and environment errors, and it hosts the server-connect and template-switch
 * canvases in modal windows. Every message helper ends in ModalWindow.ShowMessage and returns the
 * ModalWindowButtonTypes value that call gives back, so callers can branch on OK or Yes/No. Canvas
 * hosting hands the window to the canvas before showing it, and any failure while opening a canvas
 * is reported through the same error dialog.
 */
using System;
using System.Text;
using System.Drawing;
using SourceCode.Framework;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Plugins.EnvironmentSettings
{
    public class EnvironmentPluginHelper
    {
        /// <summary>
        /// Chooses among four captions. With no current environment, it says whether the designer
        /// is connected at all. With an environment, it checks that the environment still exists
        /// among the manager's templates, then labels it online or offline with the name filled
        /// into the format's {0}; otherwise it falls back to the no-environment label. The plugin
        /// argument is read only when currentEnvironment is non-null.
        /// </summary>
        internal static string GetRootItemName(EnvironmentPlugin plugin, EnvironmentInstance currentEnvironment, bool connected)
        {
            string rootItemName = string.Empty;
            if (currentEnvironment == null)
            {
                if (connected)
                {
                    rootItemName = Resources.Resources.labelNoEnvironmentAvailable;
                }
                else
                {
                    rootItemName = Resources.Resources.labelNotConnected;
                }
            }
            else
            {
                // A current environment whose id no longer resolves in the loaded templates is
                // treated as absent instead of being shown by name.
                if (plugin.EnvironmentSettingsManager.EnvironmentTemplates.FindEnvironment(currentEnvironment.EnvironmentId) != null)
                {
                    if (plugin.EnvironmentSettingsManager.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                    {
                        rootItemName = string.Format(Resources.Resources.labelOnlineEnvironment, currentEnvironment.EnvironmentName);
                    }
                    else
                    {
                        rootItemName = string.Format(Resources.Resources.labelOfflineEnvironment, currentEnvironment.EnvironmentName);
                    }
                }
                else
                {
                    rootItemName = Resources.Resources.labelNoEnvironment;
                }
            }
            return rootItemName;
        }


        /// <summary>
        /// Determines which type of server notification message to show. Messages and behavior are different for
        /// warnings and errors, also depends on whether notifyException is null.
        /// </summary>
        public static ModalWindowButtonTypes ShowServerConnectionMessage(IntPtr windowHandle, string windowTitle, string message, Exception notifyException, bool isWarning, bool okOnly)
        {
            string displayMessage = null;
            string additionalInfo = null;
            string subMessage = null;

            // Without an exception, the dialog shows only the environment-errors heading and the
            // caller's message, and additionalInfo stays null.
            if (notifyException == null)
            {
                displayMessage = Resources.Resources.lblEnvironmentErrors + "\r\n\r\n{0}";
                displayMessage = string.Format(displayMessage, message);
            }
            else
            {
                // Only two exception shapes get an extra explanatory line: a SocketException with
                // error code 10061, and an exception of exactly the base Exception type whose
                // Source starts with "SourceCode.". Derived exception types fail the GetType check
                // even when they come from the same source.
                if (notifyException is System.Net.Sockets.SocketException)
                {
                    if (((System.Net.Sockets.SocketException)notifyException).ErrorCode == 10061)
                    {
                        subMessage = Resources.Resources.txtTestFailed;
                    }
                }
                else if (notifyException.GetType() == typeof(Exception) && notifyException.Source.StartsWith("SourceCode."))
                {
                    subMessage = Resources.Resources.txtTestFailedInvalid;
                }

                // With no sub-message, the text is the heading, a blank line, the exception
                // message, a blank line and the caller's message. For example, exception "Timeout"
                // and message "Check server" give heading, "Timeout", "Check server".
                if (subMessage == null)
                {
                    displayMessage = Resources.Resources.lblEnvironmentErrors + "\r\n\r\n{0}\r\n\r\n{1}";
                }
                else
                {
                    // This template reorders the arguments: {0} is the exception message, {2} the
                    // sub-message, then {1} the caller's message last.
                    displayMessage = Resources.Resources.lblEnvironmentErrors + "\r\n\r\n{0}\r\n\r\n{2}\r\n\r\n{1}";
                }
                // All three arguments are always passed; when the format uses only {0} and {1},
                // string.Format ignores the extra null sub-message.
                displayMessage = string.Format(displayMessage, notifyException.Message, message, subMessage);
                // The full ToString, including the stack trace and inner exceptions, goes to the
                // additional-info area, while the main text carries only the top-level Message.
                additionalInfo = notifyException.ToString();
            }

            // isWarning picks the icon and okOnly picks the buttons, OK alone or Yes and No. The
            // Yes/No warning helper has no suffix, while its error counterpart is named with
            // YesNo.
            if (isWarning)
            {
                if (okOnly)
                {
                    return ShowEnvironmentWarningOK(windowHandle, windowTitle, displayMessage, additionalInfo);
                }
                else
                {
                    return ShowEnvironmentWarning(windowHandle, windowTitle, displayMessage, additionalInfo);
                }
            }
            else
            {
                if (okOnly)
                {
                    return ShowEnvironmentError(windowHandle, windowTitle, displayMessage, additionalInfo);
                }
                else
                {
                    return ShowEnvironmentErrorYesNo(windowHandle, windowTitle, displayMessage, additionalInfo);
                }
            }
        }


        /// <summary>
        /// Unwraps to the innermost exception and shows only its Message with an OK button. No
        /// stack trace or additional info is passed, so the messages of the outer exceptions do not
        /// reach the dialog.
        /// </summary>
        internal static ModalWindowButtonTypes ShowEnvironmentError(IntPtr parentWindow, string errorTitle, Exception errorEx)
        {
            while (errorEx.InnerException != null)
            {
                errorEx = errorEx.InnerException;
            }

            return ModalWindow.ShowMessage(parentWindow, ModalWindowIconTypes.Stop, errorTitle, errorEx.Message, ModalWindowButtonTypes.OK);
        }

        internal static ModalWindowButtonTypes ShowEnvironmentError(IntPtr parentWindow, string errorTitle, string errorMessage)
        {
            // Chains to the four-argument overload with an empty additional-info string.
            return ShowEnvironmentError(parentWindow, errorTitle, errorMessage, string.Empty);
        }

        internal static ModalWindowButtonTypes ShowEnvironmentError(IntPtr parentWindow, string errorTitle, string errorMessage, string additionalInfo)
        {
            return ModalWindow.ShowMessage(parentWindow, ModalWindowIconTypes.Stop, errorTitle, errorMessage, additionalInfo, ModalWindowButtonTypes.OK);
        }

        internal static ModalWindowButtonTypes ShowEnvironmentErrorYesNo(IntPtr parentWindow, string errorTitle, string errorMessage, string additionalInfo)
        {
            return ModalWindow.ShowMessage(parentWindow, ModalWindowIconTypes.Stop, errorTitle, errorMessage, additionalInfo, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);
        }

        /// <summary>
        /// Uses the ShowMessage overload without additional info, with only an OK button.
        /// </summary>
        internal static ModalWindowButtonTypes ShowEnvironmentInformation(IntPtr parentWindow, string infoTitle, string infoMessageString)
        {
            return ModalWindow.ShowMessage(parentWindow, ModalWindowIconTypes.Information, infoTitle, infoMessageString, ModalWindowButtonTypes.OK);
        }

        internal static ModalWindowButtonTypes ShowEnvironmentWarning(IntPtr parentWindow, string warningTitle, string warningMessageString, string additionalInfo)
        {
            return ModalWindow.ShowMessage(parentWindow, ModalWindowIconTypes.Warning, warningTitle, warningMessageString, additionalInfo, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);
        }

        internal static ModalWindowButtonTypes ShowEnvironmentWarningOK(IntPtr parentWindow, string warningTitle, string warningMessageString)
        {
            return ShowEnvironmentWarningOK(parentWindow, warningTitle, warningMessageString, string.Empty);
        }

        internal static ModalWindowButtonTypes ShowEnvironmentWarningOK(IntPtr parentWindow, string warningTitle, string warningMessageString, string additionalInfo)
        {
            return ModalWindow.ShowMessage(parentWindow, ModalWindowIconTypes.Warning, warningTitle, warningMessageString, additionalInfo, ModalWindowButtonTypes.OK);
        }


        /// <summary>
        /// Hosts the canvas in a ModalWindow sized to the canvas, with Cancel and OK buttons.
        /// Unlike ShowTemplateSwitchCanvas, it attaches no OK or Cancel handlers itself, so any
        /// button handling has to come from the canvas through the CanvasModalWindow reference it
        /// receives.
        /// </summary>
        internal static void ShowConnectServerCanvas(EnvironmentPlugin environmentPlugin, ServerCanvas serverConnectCanvas)
        {
            try
            {
                IModalWindow canvasModalWindow = null;

                canvasModalWindow = ModalWindow.ShowModalWindow(environmentPlugin.WindowHandle, serverConnectCanvas, new System.Windows.Size(serverConnectCanvas.Width, serverConnectCanvas.Height), false);
                canvasModalWindow.SetTitle(serverConnectCanvas.PopupTitleString);
                canvasModalWindow.CreateButtonArea(true);
                canvasModalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                canvasModalWindow.ShowButton(ModalWindowButtonTypes.OK);

                // Handed to the canvas before Show, so code running while the window is open can
                // reach the window.
                serverConnectCanvas.CanvasModalWindow = canvasModalWindow;
                canvasModalWindow.Show();
            }
            catch (Exception ex)
            {
                // Failures while building or showing the window are not passed up to the caller;
                // they are shown in an error dialog titled with the plugin's lblError resource.
                EnvironmentPluginHelper.ShowEnvironmentError(environmentPlugin.WindowHandle, environmentPlugin.ResourceManager.GetString("lblError"), ex);
            }
        }


        internal static void ShowTemplateSwitchCanvas(EnvironmentPlugin environmentPlugin, TemplateSwitchCanvas templateSwitchCanvas)
        {
            try
            {
                IModalWindow canvasModalWindow = null;

                canvasModalWindow = ModalWindow.ShowModalWindow(environmentPlugin.WindowHandle, templateSwitchCanvas, new System.Windows.Size(templateSwitchCanvas.Width, templateSwitchCanvas.Height), false);
                canvasModalWindow.SetTitle(templateSwitchCanvas.PopupTitleString);
                // Subscribed before the window is shown. OK applies the selected environment and
                // Cancel reaches the canvas's empty handler.
                canvasModalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(templateSwitchCanvas.CanvasModalWindow_OKClicked);
                canvasModalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(templateSwitchCanvas.CanvasModalWindow_CancelClicked);
                canvasModalWindow.CreateButtonArea(true);
                canvasModalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                canvasModalWindow.ShowButton(ModalWindowButtonTypes.OK);

                // Must be set before Show, because the canvas's OK handler reports errors against
                // CanvasModalWindow.WindowHandle.
                templateSwitchCanvas.CanvasModalWindow = canvasModalWindow;
                canvasModalWindow.Show();
            }
            catch (Exception ex)
            {
                EnvironmentPluginHelper.ShowEnvironmentError(environmentPlugin.WindowHandle, environmentPlugin.ResourceManager.GetString("lblError"), ex);
            }
        }


        /// <summary>
        /// Returns the field's Value as the browser description. It returns the labelEmptyString
        /// resource when the field instance is null or its value is null or empty.
        /// </summary>
        internal static string GetFieldDescription(EnvironmentPluginField pluginField)
        {
            EnvironmentField field = pluginField.EnvironmentFieldInstance;
            if (field != null && !string.IsNullOrEmpty(field.Value))
            {
                return field.Value;
            }
            return Resources.Resources.labelEmptyString;
        }

    }
}
