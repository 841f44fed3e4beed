namespace SourceCode.Management.Controls
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows.Forms;

    using SourceCode.Deployment.Management;

    using Controls;
    using SourceCode.Management.Controls.Framework;

    public partial class UploadDialog : Form
    {
        private SourceCode.Deployment.Management.PackageDeploymentManager _manager;
        private Action<object> _execution;
        private int _lastPercentage;
        private bool _isCompleted;
        private bool _cancel;
        private Exception _exception;

        /// <summary>
        /// Creates a new instance of the UploadDialog.
        /// </summary>
        public UploadDialog()
        {
            InitializeComponent();
            btnCancel.Text = Resources.CancelButtonText;
            Visible = false;
        }

        /// <summary>
        /// Creates a new instance of the UploadDialog.
        /// </summary>
        private UploadDialog(PackageDeploymentManager manager, Action<object> execution) : this()
        {
            _manager = manager;
            _execution = execution;
            _manager.UploadProgress += _manager_UploadProgress;
        }

        /// <summary>
        /// Shows the <see cref="SourceCode.Management.Controls.UploadDialog"/>.
        /// </summary>
        /// <param name="manager">The deployment manager to use.</param>
        /// <param name="execution">The callback for execution.</param>
        /// <returns>The dialog result.</returns>
        public static DialogResult ShowDialog(PackageDeploymentManager manager, Action<object> execution)
        {
            // A failure in the execution callback is rethrown here on the caller's thread, wrapped
            // in TargetInvocationException, after the dialog has closed.
            using (UploadDialog dialog = new UploadDialog(manager, execution))
            {
                DialogResult result = dialog.ShowDialog();
                if (dialog._exception != null)
                    throw dialog._exception;
                return result;
            }
        }

        /// <summary>
        /// Occurs when the dialog is shown.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The callback runs asynchronously through the delegate's BeginInvoke, with this
            // dialog as its argument. Progress events are matched against that same object.
            if (_execution != null)
                _execution.BeginInvoke(this, EndExecution, null);
        }
        
        /// <summary>
        /// Occurs when the execution is complete.
        /// </summary>
        /// <param name="result">The async result.</param>
        private void EndExecution(IAsyncResult result)
        {
            // Set first so that the Close below is no longer vetoed by OnClosing.
            _isCompleted = true;
            try
            {
                _execution.EndInvoke(result);
            }
            catch (System.OperationCanceledException)
            {
                // An OperationCanceledException from the callback ends the dialog with Cancel
                // instead of an error.
                _cancel = true;
            }
            catch (Exception ex)
            {
                _exception = new TargetInvocationException(ex);
            }
            // This runs on the worker thread, so setting the result and closing must be marshalled
            // to the UI thread.
            this.Invoke(new Action(() =>
            {
                if(_cancel)
                    DialogResult = DialogResult.Cancel;
                else
                    DialogResult = DialogResult.OK;
                Close();
            }));
        }

        /// <summary>
        /// Occurs when the dialog is closing.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Until the callback ends, any close attempt (Cancel button, Escape or close box) only
            // requests cancellation. The dialog stays open, and the next matching progress event
            // returns e.Cancel.
            if (!_isCompleted)
            {
                e.Cancel = true;
                _cancel = true;
            }
            else
            {
                // Unsubscribe only once the work has finished, so that progress keeps arriving
                // until then.
                _manager.UploadProgress -= _manager_UploadProgress;
            }
        }

        /// <summary>
        /// Occurs when progress is being made for uploading a package.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void _manager_UploadProgress(object sender, UploadEventArgs e)
        {
            // Only events whose state is this dialog are handled. The callback received this
            // dialog as its state.
            if(!ReferenceEquals(e.State, this))
                return;
            
            // Cancellation goes back through the event args on the raising thread, before any
            // marshalling.
            if (_cancel)
            {
                e.Cancel = true;
                return;
            }
            
            if (InvokeRequired)
            {
                Invoke(new EventHandler<UploadEventArgs>(_manager_UploadProgress), new object[] { sender, e });
                return;
            }

            // An unchanged percentage is skipped unless the event reports completion.
            if (e.Progress == _lastPercentage && !e.IsCompleted)
                return;

            _lastPercentage = e.Progress;
            // -1 means the progress is unknown, so it is shown as a marquee.
            if (e.Progress == -1)
            {
                progressBar.Style= ProgressBarStyle.Marquee;
            }
            else
            {
                progressBar.Style = ProgressBarStyle.Continuous;
                progressBar.Value = e.Progress;
            }

            // At 100% or on completion the upload is over. Cancel is disabled and the marquee runs
            // while the rest of the callback finishes.
            if (e.IsCompleted || e.Progress == 100)
            {
                Text = @"Preparing Package...";
                btnCancel.Enabled = false;
                progressBar.Style = ProgressBarStyle.Marquee;
            }
        }
        
        /// <summary>
        /// Occurs when the cancel button is clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            _cancel = true;
        }
    }
}
