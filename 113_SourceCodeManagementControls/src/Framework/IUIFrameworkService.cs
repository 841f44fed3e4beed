/*
 * Central UI service that tracks open forms and can close them all. It shows forms as dialogs,
 * shows error and message boxes, and holds a dirty flag that DirtyStateChanged reports on. The
 * ShowMessage overloads go from icon only up to details with ExtendedMessageBoxButtons, so callers
 * can ask for SaveCancel, a choice plain MessageBoxButtons lacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace SourceCode.Management.Controls.Framework
{
    public interface IUIFrameworkService
    {
        List<Form> OpenForms { get; }
        void CloseAllForms();

        void SetUIDirty();
        void SetUIDirty(bool isDirty);

        DialogResult ShowDialog(Form form);
        DialogResult ShowDialog(Form form, IWin32Window parent);
        /// <summary>
        /// Takes a callback from form and owner window to result, so the caller supplies its own
        /// way of showing the form.
        /// </summary>
        DialogResult ShowDialog(Form form, Func<Form, IWin32Window, DialogResult> showCallback);

        void ShowError(string title, string message, string details, IWin32Window parent);
        void ShowError(Exception ex, string message, IWin32Window parent);

        DialogResult ShowMessage(string message, string caption, MessageBoxIcon icon);
        DialogResult ShowMessage(string message, string caption, ExtendedMessageBoxButtons buttons, IWin32Window parent);
        DialogResult ShowMessage(string message, string caption, MessageBoxIcon icon, ExtendedMessageBoxButtons buttons, IWin32Window parent);
        DialogResult ShowMessage(string message, string caption, string details, MessageBoxIcon icon, ExtendedMessageBoxButtons buttons, IWin32Window parent);

        event EventHandler<StateEventArgs> DirtyStateChanged;
    }
}
