/*
 * Hosts a DialogContent as a fixed-size modal dialog, sized to the content plus a 42-pixel strip
 * that holds the OK and Cancel buttons. The content talks back through IDialogHost: it receives
 * this host in OnDialogHostSet and calls ShowError and HideError. _errorControls remembers which
 * controls currently carry an error, so Accept can clear them before it validates again. Closing
 * the form, by either button or otherwise, marks the content closed and deactivates it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SourceCode.Management.SnapIns.Controls
{
    /// <summary>
    /// A dialog that shows one DialogContent above an OK and a Cancel button. OK validates the
    /// content and marks each error on its control; only content without errors is saved and
    /// closes the dialog with OK.
    /// </summary>
    public class DialogHost : Form, IDialogHost
    {
        private readonly DialogContent _content;
        private readonly ErrorProvider _errors = new ErrorProvider();
        /// <summary>
        /// Controls that currently show an error, kept so Accept can clear every mark.
        /// </summary>
        private readonly List<Control> _errorControls = new List<Control>();

        public DialogHost(DialogContent content)
        {
            _content = content;
            var ok = new Button { Text = "OK", Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            var cancel = new Button { Text = "Cancel", Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            // OK has no DialogResult, so clicking it leaves the dialog open unless Accept sets
            // one. Cancel closes the dialog through its DialogResult alone.
            ok.Click += (sender, e) => Accept();

            content.Location = new Point(0, 0);
            content.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            ClientSize = new Size(content.Width, content.Height + 42);
            // Both buttons are 75 wide: Cancel spans Width-87 to Width-12 and OK spans Width-168
            // to Width-93, leaving a 6-pixel gap and a 12-pixel right margin. Placed 10 pixels
            // below the content and 23 high, they end 9 pixels above the bottom.
            ok.Location = new Point(ClientSize.Width - 168, content.Height + 10);
            cancel.Location = new Point(ClientSize.Width - 87, content.Height + 10);
            Controls.Add(content);
            Controls.Add(ok);
            Controls.Add(cancel);

            AcceptButton = ok;
            CancelButton = cancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            _errors.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            _errors.ContainerControl = this;

            // Called last, once the layout and the error provider are ready, so the content can
            // show errors straight away.
            content.OnDialogHostSet(this);
        }

        public void ShowError(Control control, string message)
        {
            _errors.SetError(control, message);
            // Checked so a control shown twice is recorded once, and a single HideError clears it.
            if (!_errorControls.Contains(control))
                _errorControls.Add(control);
        }

        public void HideError(Control control)
        {
            _errors.SetError(control, string.Empty);
            _errorControls.Remove(control);
        }

        private void Accept()
        {
            // Iterates a copy because HideError removes items from the list being walked.
            foreach (Control control in _errorControls.ToArray())
                HideError(control);

            List<ValidationContentError> errors = _content.ValidateContent();
            foreach (ValidationContentError error in errors)
            {
                // Alignment and padding are set before the message so the icon appears in its
                // place.
                _errors.SetIconAlignment(error.Control, error.Alignment);
                _errors.SetIconPadding(error.Control, error.Padding);
                ShowError(error.Control, error.ErrorMessage);
            }

            if (errors.Count == 0)
            {
                _content.SaveData();
                // Setting DialogResult on a modal form closes it.
                DialogResult = DialogResult.OK;
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _content.Closed = true;
            _content.Deactivate();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the error provider is disposed here; the content and buttons sit in Controls,
            // which the base disposes.
            if (disposing)
                _errors.Dispose();
            base.Dispose(disposing);
        }
    }
}
