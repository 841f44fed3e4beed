using System.Windows.Forms;

namespace SourceCode.Management.SnapIns.Controls
{
    /// <summary>
    /// Defines the contract for a dialog.
    /// </summary>
    public interface IDialogHost : IWin32Window
    {
        /// <summary>
        /// Shows an error on the control.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="message"></param>
        void ShowError(Control control, string message);

        /// <summary>
        /// Hides any error for a control.
        /// </summary>
        /// <param name="control"></param>
        void HideError(Control control);
    }
}
