using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SourceCode.Management.Controls.Framework
{
    /// <summary>
    /// Default UI framework service. It shows dialogs and message boxes and tells listeners when
    /// the UI becomes dirty or clean.
    /// </summary>
    public class DefaultFrameworkService : IUIFrameworkService, IDisposable
    {
        private Form _defaultWindow;
        public List<Form> OpenForms { get; } = new List<Form>();

        /// <summary>
        /// Occurs when the dirty state of the UI is changed.
        /// </summary>
        public event EventHandler<StateEventArgs> DirtyStateChanged;

        /// <summary>
        /// Raises the <see cref="DirtyStateChanged"/> event.
        /// </summary>
        /// <param name="isDirty">True if the UI is being made dirty.</param>
        protected virtual void OnDirtyStateChanged(bool isDirty)
        {
            DirtyStateChanged?.Invoke(this, new StateEventArgs(isDirty));
        }

        /// <summary>
        /// Sets the UI as being "dirty".
        /// </summary>
        public void SetUIDirty()
        {
            SetUIDirty(true);
        }

        /// <summary>
        /// Allows clearing of the dirty UI flag.
        /// </summary>
        /// <param name="isDirty">Set to false to clear the UI Dirty marker.</param>
        public void SetUIDirty(bool isDirty)
        {
            OnDirtyStateChanged(isDirty);
        }

        /// <summary>
        /// Shows a dialog.
        /// </summary>
        /// <param name="form">The form to show.</param>
        /// <returns>The dialog result.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="form"/> is <c>null</c>.</exception>
        /// <remarks>This should not be called from outside the UI thread.</remarks>
        public virtual DialogResult ShowDialog(Form form)
        {
            return ShowDialog(form, (IWin32Window)null);
        }

        /// <summary>
        /// Shows a dialog.
        /// </summary>
        /// <param name="form">The form to show.</param>
        /// <param name="parent">The parent window to use.</param>
        /// <returns>The dialog result.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="form"/> is <c>null</c>.</exception>
        /// <remarks>This should not be called from outside the UI thread.</remarks>
        public virtual DialogResult ShowDialog(Form form, IWin32Window parent)
        {
            // An explicit parent wins. Otherwise the dialog is owned by the dialog that was open
            // before it, or has no owner when none was open.
            return ShowDialog(form, (x, y) => x.ShowDialog(parent ?? y));
        }

        /// <summary>
        /// Shows a dialog.
        /// </summary>
        /// <param name="form">The form to show.</param>
        /// <param name="showCallback">The dialog result.</param>
        /// <returns>The dialog result.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="form"/> is <c>null</c>.</exception>
        /// <remarks>This should not be called from outside the UI thread.</remarks>
        public virtual DialogResult ShowDialog(Form form, Func<Form, IWin32Window, DialogResult> showCallback)
        {
            if (form == null)
                throw new ArgumentNullException("form");
            // Save the previous default window so that nested calls restore it in order. While
            // this form is up, message boxes shown without a parent are owned by it.
            var defaultWindow = _defaultWindow;
            try
            {
                _defaultWindow = form;
                // The callback receives the window that was the default before this call, not the
                // form being shown.
                return showCallback(form, defaultWindow);
            }
            finally
            {
                _defaultWindow = defaultWindow;
            }
        }

        public virtual void ShowError(string title, string message, string details, IWin32Window parent)
        {
            ShowMessage(message, title, details, MessageBoxIcon.Error, ExtendedMessageBoxButtons.OK, parent);
        }

        public virtual void ShowError(Exception ex, string message)
        {
            ShowError(ex, message, null);
        }

        public virtual void ShowError(Exception ex, string message, IWin32Window parent)
        {
            string details = null;
            // The caller's message becomes the caption. When an exception is given, its message
            // replaces the body and its full text goes into the details.
            var title = message;
            if ((ex?.GetBaseException()) != null)
            {
                message = ex.Message;
                details = ex.ToString();
            }
            ShowMessage(message, title, details, MessageBoxIcon.Error, ExtendedMessageBoxButtons.OK, parent);
        }

        public void ShowError(Exception ex)
        {
            ShowError(ex, null);
        }

        public void ShowError(string message)
        {
            ShowError((Exception)null, message);
        }

        public virtual DialogResult ShowMessage(string message, string caption, MessageBoxIcon icon)
        {
            return ShowMessage(message, caption, null, icon, ExtendedMessageBoxButtons.OK, null);
        }

        public virtual DialogResult ShowMessage(string message, string caption, ExtendedMessageBoxButtons buttons, IWin32Window parent)
        {
            // Yes/No and Yes/No/Cancel prompts get the question icon. Every other button set gets
            // the information icon.
            if (buttons == ExtendedMessageBoxButtons.YesNo || buttons == ExtendedMessageBoxButtons.YesNoCancel)
                return ShowMessage(message, caption, null, MessageBoxIcon.Question, buttons, parent);
            return ShowMessage(message, caption, null, MessageBoxIcon.Information, buttons, parent);
        }

        public virtual DialogResult ShowMessage(string message, string caption, MessageBoxIcon icon, ExtendedMessageBoxButtons buttons, IWin32Window parent)
        {
            return ShowMessage(message, caption, null, icon, buttons, parent);
        }

        public virtual DialogResult ShowMessage(string message, string caption, string details, MessageBoxIcon icon, ExtendedMessageBoxButtons buttons, IWin32Window parent)
        {
            Func<DialogResult> func = () =>
            {
                using (frmMessageBox dialog = new frmMessageBox(icon, buttons, caption, message, details))
                {
                    return dialog.ShowDialog(parent ?? _defaultWindow);
                }
            };
            // Message boxes can be requested from worker threads, so the call is marshalled onto
            // the thread that owns the current default window. With no dialog open, the box is
            // shown on the calling thread.
            if (_defaultWindow != null && _defaultWindow.InvokeRequired)
            {
                return (DialogResult)_defaultWindow.Invoke(func);
            }
            return func();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Drops every subscriber so that handlers are no longer reachable through this
            // service.
            DirtyStateChanged = null;
        }

        public void CloseAllForms()
        {
            // Walk backwards so that removals do not shift indices still to be visited. The count
            // is rechecked before RemoveAt in case OpenForms shrank while the form was closing.
            for (var i = OpenForms.Count - 1; i >= 0; i--)
            {
                if (OpenForms[i]?.IsDisposed == false)
                    OpenForms[i]?.Close();
                if (OpenForms.Count > i)
                    OpenForms.RemoveAt(i);
            }
        }
    }
}
