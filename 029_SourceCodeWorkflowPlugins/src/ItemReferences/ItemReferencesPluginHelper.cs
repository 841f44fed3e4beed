/*
 * Shows modal error and warning messages for the item references plugin.
 */
using System;
using System.Windows;
using SourceCode.Framework;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Plugins.ItemReferences
{
    public class ItemReferencesPluginHelper
    {
        /// <summary>
        /// Walks down to the innermost exception, so a wrapper around a file error shows the file
        /// error's message, with that exception's full ToString as the details.
        /// </summary>
        static internal ModalWindowButtonTypes ShowErrorMessage(IntPtr ParentWindow, string ErrorTitle, Exception ErrorEx)
        {
            while (ErrorEx.InnerException != null)
            {
                ErrorEx = ErrorEx.InnerException;
            }

            return ModalWindow.ShowMessage(ParentWindow, ErrorTitle, ErrorEx.Message, ErrorEx.ToString(), new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
        }

        static internal ModalWindowButtonTypes ShowWarningMessage(IntPtr ParentWindow, string warningTitle, string warningMessage)
        {

            // Shows a warning icon with a single OK button and returns the button clicked.
            return ModalWindow.ShowMessage(ParentWindow, ModalWindowIconTypes.Warning, warningTitle, warningMessage, new[] { ModalWindowButtonTypes.OK });
        }
    }
}
