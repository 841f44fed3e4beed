/*
 * Hosts one page control inside a modal dialog with OK, Cancel and Help buttons, a progress bar
 * and a spinner. It also acts as the service provider for that page. The constructor builds a
 * service container on top of the caller's provider and registers the dialog and its helper
 * services in it. The Page setter wires the page in by calling SetProvider(this) and Activate,
 * then docks it in panMain. The buttons, and the form's own close box, go through Finish and
 * Cancel. These ask the page to validate and commit, and they set _isClosing before calling Close
 * so that FrmClosing lets the form shut. Progress events from worker threads are stored in fields
 * and applied in OnPaint. Button and spinner updates are marshalled to the UI thread with
 * BeginInvoke.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;

namespace SourceCode.Management.Controls.Framework
{
    /// <summary>
    /// Summary description for frmDialog.
    /// </summary>
    public class frmDialog : Form, IDialogHostService, ISpinnerHost, IServiceProvider
    {
        /// <summary>
        /// The hosted page; it must also be a Control, because the Page setter casts it to one.
        /// </summary>
        private Controls.IPage _page;
        /// <summary>
        /// Service container created in the constructor and chained to the caller's provider; it is
        /// set to null in Dispose, after which GetService returns null.
        /// </summary>
        private System.ComponentModel.Design.ServiceContainer _serviceContainer;
        private IUIFrameworkService _uiService;

        /// <summary>
        /// Async task service created with this dialog as both of its constructor arguments;
        /// Dispose cancels and disposes it.
        /// </summary>
        private IAsyncTaskManagerService _uiAsyncService;
        private IAnalyseAsyncQueueService _analyzeAsyncService;

        private IUISizeRecallService _sizeRecallService;
        private PackagingSettings _adminService;

        /// <summary>
        /// Cached delegate for OnAsyncUpdateProgressBar, invoked from OnAsyncProgressChanged.
        /// </summary>
        private System.Action<int, string> _updateProgressBarAction;
        /// <summary>
        /// Cached delegate for OnEnsureButtonState, so SafeEnsureButtonState can pass it to
        /// BeginInvoke without allocating a new delegate each time.
        /// </summary>
        protected System.Action _buttonStateAction;
        /// <summary>
        /// Mirrors the dirty flag from IUIFrameworkService.DirtyStateChanged; Cancel reads it to
        /// decide whether to ask about unsaved changes.
        /// </summary>
        private bool _isDirty;

        /// <summary>
        /// Set to true only after the page has accepted Finish or Cancel, just before Close; once
        /// set, FormClosing lets the close through, and progress and button updates are ignored.
        /// </summary>
        private bool _isClosing;
        /// <summary>
        /// Makes the first-activation work in OnActivated run only once.
        /// </summary>
        private bool _hasActivated;

        private DialogButtons _dialogButtons;
        private string _helpDirectUrl;

        /// <summary>
        /// Pending progress state, written by OnAsyncUpdateProgressBar and copied onto the controls
        /// in OnPaint.
        /// </summary>
        private bool _visible;
        private string _description;
        private int _progressPercentage;

        public frmDialog()
            : this(null)
        {
            // Runs after the chained constructor has finished; the dialog's own spinner still
            // shows only when EnableSpinner is true.
            this.SpinnerActive = true;
        }

        private bool _spinnerActive = true;
        private string _spinnerText = "";

        public frmDialog(IServiceProvider provider)
        {
            InitializeComponent();

            this.btnFinish.Text = Resources.OkButtonText;
            this.btnCancel.Text = Resources.CancelButtonText;
            // Lookups that miss this container fall through to the provider passed in, so outer
            // services stay visible to the page.
            this._serviceContainer = new System.ComponentModel.Design.ServiceContainer(provider);
            this._serviceContainer.AddService(typeof(IDialogHostService), this);
            this._serviceContainer.AddService(typeof(System.ComponentModel.Design.ISelectionService), new SelectionService(this));
            this._serviceContainer.AddService(typeof(PackagingSettings), new PackagingSettings(this));

            this._updateProgressBarAction = new System.Action<int, string>(this.OnAsyncUpdateProgressBar);
            this._buttonStateAction = new System.Action(this.OnEnsureButtonState);

            // Reuses an outer IUIFrameworkService when one exists; otherwise a
            // DefaultFrameworkService is created and registered, so _uiService is never null after
            // this block.
            this._uiService = _serviceContainer.GetService<IUIFrameworkService>();
            if (this._uiService == null)
            {
                this._uiService = new DefaultFrameworkService();
                this._serviceContainer.AddService(typeof(IUIFrameworkService), this._uiService);
            }

            // Tracks the dialog as open until FormClosed removes it again.
            _uiService.OpenForms.Add(this);

            this.FormClosed += FrmDialog_FormClosed;
            this._uiService.DirtyStateChanged += new EventHandler<StateEventArgs>(this.OnUIDirtyStateChanged);

            this._uiAsyncService = new AsyncTaskManagerService(this, this);
            this._analyzeAsyncService = new AnalyseAsyncQueueService(this, this);
            this._analyzeAsyncService.ProgressChanged += new EventHandler<UIProgressChangedEventArgs>(this.OnAsyncProgressChanged);
            this._serviceContainer.AddService(typeof(IAsyncTaskManagerService), this._uiAsyncService);
            this._serviceContainer.AddService(typeof(IAnalyseAsyncQueueService), this._analyzeAsyncService);

            // The size recall service comes from the outer provider, not from this container;
            // ShowDialog attaches it only when it is non-null.
            this._sizeRecallService = provider.GetService<IUISizeRecallService>();
            // Reads back the PackagingSettings instance registered a few lines above.
            this._adminService = this._serviceContainer.GetService<PackagingSettings>();

            var helpService = this._serviceContainer.GetService<IHelpService>();
            // A HelpService is registered only when neither this container nor the outer provider
            // supplies one.
            if(helpService == null)
                this._serviceContainer.AddService(typeof(IHelpService), new HelpService());

            this.FormClosing += new FormClosingEventHandler(this.frmWizard_FormClosing);
        }

        private void FrmDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            _uiService.OpenForms.Remove(this);
        }

        private void frmWizard_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Reached when the user closes the window directly; that close is routed through
            // Cancel(true) so the page can veto it. e.Cancel keeps the form open unless Cancel set
            // _isClosing. When Cancel accepts, its own Close() call re-enters this handler with
            // _isClosing already true.
            if (_isClosing == false)
            {
                Cancel(true);
                e.Cancel = !_isClosing;
            }
            else
            {
                this.SpinnerActive = false;
            }
        }

        protected bool IsClosing
        {
            get
            {
                return _isClosing;
            }
        }

        public DialogButtons DialogButtons
        {
            get
            {
                return _dialogButtons;
            }
            set
            {
                _dialogButtons = value;
                // DialogButtons values other than these two leave the buttons unchanged. In OK
                // mode only the Cancel button is shown, relabelled as OK, so pressing it still
                // runs Cancel() and the dialog returns DialogResult.Cancel.
                switch (_dialogButtons)
                {
                    case DialogButtons.OKCancel:
                        this.btnCancel.Visible = true;
                        this.btnFinish.Visible = true;
                        this.btnFinish.Text = Resources.OkButtonText;
                        this.btnCancel.Text = Resources.CancelButtonText;
                        break;
                    case DialogButtons.OK:
                        this.btnCancel.Visible = true;
                        this.btnFinish.Visible = false;
                        this.btnCancel.Text = Resources.OkButtonText;
                        break;
                }
            }
        }

        /// <summary>
        /// Used for displaying online context-sensitive help.
        /// </summary>
        public string HelpDirectUrl
        {
            get { return _helpDirectUrl; }
            set { _helpDirectUrl = value; }
        }

        /// <summary>
        /// Only stores the values and requests a repaint; OnPaint applies them. A value of 100
        /// hides the progress bar and shows lblContentCount again. The Invalidate argument asks for
        /// child controls to be repainted only when the bar overlaps the description label. With
        /// the designer layout, the bar spans x 8 to 74 and the label starts at x 80, so the
        /// argument is false.
        /// </summary>
        private void OnAsyncUpdateProgressBar(int progressPercentage, string description)
        {
            this._visible = progressPercentage != 100;
            this._description = description;
            this._progressPercentage = progressPercentage;

            this.Invalidate(progBar.Bounds.IntersectsWith(lblPackageContentBottomDescr.Bounds));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Each control is touched only when its value differs from the pending one, which
            // limits work on every paint.
            if (this._visible != this.progBar.Visible)
            {
                this.progBar.Visible = this._visible;
                this.lblContentCount.Visible = !this._visible;
            }

            if (this._description != this.lblPackageContentBottomDescr.Text)
            {
                this.lblPackageContentBottomDescr.Text = this._description;
            }

            if (this._progressPercentage !=this.progBar.Value)
            {
                this.progBar.Value = this._progressPercentage;
            }

            base.OnPaint(e);
        }

        private void OnAsyncProgressChanged(object sender, UIProgressChangedEventArgs e)
        {
            // Update the progress bar display
            if (!_isClosing)
                this._updateProgressBarAction(e.ProgressPercentage, e.Description);
        }

        private void OnUIDirtyStateChanged(object sender, StateEventArgs e)
        {
            this._isDirty = e.Dirty;
            this.SafeEnsureButtonState();
        }

        protected virtual string GetDialogText()
        {
            if (_page != null)
            {
                return _page.Text;
            }
            return string.Empty;
        }

        protected virtual void OnPageChanged()
        {
            // The content count label is shown only for ModelTreeControl pages.
            if (this.Page as ModelTreeControl == null)
                lblContentCount.Visible = false;
            else
                lblContentCount.Visible = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // On first activation only, the spinner turned on during construction is stopped, and
            // the page is told its parent is shown if it implements INotifyParentShown.
            if (!this._hasActivated)
            {
                this.SpinnerActive = false;
                this._hasActivated = true;

                var npsCtrl = this.Page as INotifyParentShown;
                if (npsCtrl != null)
                {
                    npsCtrl.ParentShown();
                }
            }
        }

        public void ShowIncludeDependentItemsChoice()
        {
            this.chkAutoInclude.Show();
            // Each time the choice is shown, it resets to checked with the first entry selected,
            // which is Resources.IncludedItems.
            this.chkAutoInclude.Checked = true;
            this.lblIncludeDependentItemsAs.Enabled = true;
            this.cbIncludeDependentItemsAs.Enabled = true;
            this.lblIncludeDependentItemsAs.Show();
            this.cbIncludeDependentItemsAs.Show();
            this.cbIncludeDependentItemsAs.SelectedIndex = 0;
        }

        public void HideIncludeDependentItemsChoice()
        {
            this.chkAutoInclude.Hide();
            this.lblIncludeDependentItemsAs.Hide();
            this.cbIncludeDependentItemsAs.Hide();
        }

        public int GetIncludeDependentItemsChoice()
        {
            // 0 means Resources.IncludedItems, 1 means Resources.ReferencedItems, and -1 means
            // nothing is selected.
            return this.cbIncludeDependentItemsAs.SelectedIndex;
        }

        public bool GetIncludeDependentItems()
        {
            return this.chkAutoInclude.Checked;
        }

        public void RefreshButtonState()
        {
            this.SafeEnsureButtonState();
        }
        #region IDialogHostService Members

        /// <summary>
        /// Determines weather the dialog can be cancelled
        /// Cancelling represents backing out of changes on a per-step basis 
        /// (i.e. changes may have been saved by previous steps)
        /// </summary>
        /// <value>True if the dialog can be cancelled</value>
        public bool Available
        {
            get
            {
                return !_isClosing;
            }
        }

        /// <summary>
        /// Cancels the dialog
        /// returns DialogResult.Cancel from the associated parent and closes the Dialog
        /// Cancel represents backing out of changes on a per-step basis 
        /// (i.e. changes may have been saved my previous steps)
        /// </summary>
        public virtual void Cancel()
        {
            this.Cancel(false);
        }

        public virtual void Cancel(bool closing)
        {
            try
            {
                // Clearing DialogResult stops a modal dialog from closing on its own. btnCancel
                // carries DialogResult.Cancel, and the form takes that value when the button is
                // clicked, before this handler runs. The form now closes only through the Close
                // call below.
                this.DialogResult = DialogResult.None;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // && binds tighter than ||, so this reads (closing && ValidateClose()) ||
                // ValidateCancel(). When closing from the window, either check passing is enough;
                // for the Cancel button only ValidateCancel counts.
                if (closing && Page.ValidateClose() || Page.ValidateCancel())
                {
                    var uiService = SystemExtensions.GetService<IUIFrameworkService>(this);
                    // When PromptOnCancel is set and there are unsaved changes, any answer other
                    // than Yes stops the cancel and leaves the dialog open.
                    if (this.PromptOnCancel && _isDirty && uiService != null)
                    {
                        if (uiService.ShowMessage(Resources.QuestionSaveChanges, this.Text, ExtendedMessageBoxButtons.YesNo, this) != DialogResult.Yes)
                            return;
                    }

                    this.SpinnerActive = true;
                    LockNavigation();
                    try
                    {
                        // _isClosing must be set before Close so that the re-entrant FormClosing
                        // handler does not route the close back through Cancel.
                        if (Page != null && Page.Cancel())
                        {
                            _isClosing = true;
                            this.DialogResult = DialogResult.Cancel;
                            Close();
                        }
                    }
                    finally
                    {
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        SpinnerActive = false;
                    }
                }
            }
            catch (Exception ex)
            {
                var uiService = SystemExtensions.GetService<IUIFrameworkService>(this);
                if (uiService != null)
                {
                    uiService.ShowError(ex, ex.Message, this);
                }
            }
        }

        /// <summary>
        /// Finishes the dialog
        /// returns DialogResult.OK from the associated parent and closes the Dialog
        /// </summary>
        public virtual void Finish()
        {
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // The flow matches Cancel: validate, lock the buttons, show the spinner, then
                // close only if Page.Finish returns true. The page is deactivated before Close,
                // once _isClosing is set.
                if (Page.ValidateAccept())
                {
                    this.LockNavigation();
                    this.SpinnerActive = true;
                    try
                    {
                        if (Page != null && Page.Finish())
                        {
                            _isClosing = true;
                            Page.Deactivate();
                            this.DialogResult = DialogResult.OK;
                            this.Close();
                        }
                    }
                    finally
                    {
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        this.SpinnerActive = false;
                        // Re-enables buttons that LockNavigation disabled when Finish did not
                        // close the dialog; after a successful finish, the _isClosing check inside
                        // makes this do nothing.
                        this.SafeEnsureButtonState();
                    }
                }
            }
            catch (Exception ex)
            {
                var uiService = SystemExtensions.GetService<IUIFrameworkService>(this);
                if (uiService != null)
                {
                    uiService.ShowError(ex, ex.Message, this);
                }
            }
        }

        public virtual void Help()
        {
            // A direct URL takes precedence over the page's help id. With no page, id 0 is passed.
            var helpService = this._serviceContainer.GetService<IHelpService>();
            if(helpService != null)
            {
                // Pass full url to help
                if (!String.IsNullOrEmpty(_helpDirectUrl))
                {
                    helpService.ShowOnlineHelp(_helpDirectUrl);
                    return;
                }

                int id = this._page != null ? this._page.HelpID : 0;

                helpService.ShowHelp(id);
            }
        }


        /// <summary>
        /// Must ensure that no navigation is possible
        /// </summary>
        protected virtual void LockNavigation()
        {
            this.btnCancel.Enabled = false;
            this.btnFinish.Enabled = false;
        }


        public System.Windows.Forms.FormBorderStyle BorderStyle
        {
            get
            {
                return FormBorderStyle;
            }
            set
            {
                // Fixed and borderless styles cannot be resized, so the maximize box is turned off
                // for them and turned on for the sizable styles.
                switch (value)
                {
                    case System.Windows.Forms.FormBorderStyle.Fixed3D:
                    case System.Windows.Forms.FormBorderStyle.None:
                    case System.Windows.Forms.FormBorderStyle.FixedSingle:
                    case System.Windows.Forms.FormBorderStyle.FixedDialog:
                    case System.Windows.Forms.FormBorderStyle.FixedToolWindow:
                        this.MaximizeBox = false;
                        break;
                    default:
                        this.MaximizeBox = true;
                        break;
                }
                FormBorderStyle = value;
            }
        }
        /// <summary>
        /// Sets a <see cref="Control"/> within the dialog to web style wizard pages.
        /// </summary>
        /// <exception cref="System.InvalidCastException">ctrl is not an <see cref="Control"/> that supports <see cref="IPage"/>.</exception>
        public Controls.IPage Page
        {
            get
            {
                return _page;
            }
            set
            {
                // Setting the page that is already hosted only reapplies the spinner state,
                // without re-activating the page.
                if (_page == value && _page != null)
                {
                    this.SpinnerActive = _spinnerActive;
                    return;
                }

                try
                {
                    this.SuspendLayout();
                    if (_page != null)
                    {
                        // The outgoing page is deactivated and detached from this provider, and
                        // its own spinner is stopped, before it is removed from panMain.
                        var ctrl = (System.Windows.Forms.Control)_page;
                        _page.Deactivate();
                        _page.SetProvider(null);
                        var spinnerHost = _page as ISpinnerHost;
                        if (spinnerHost != null)
                            spinnerHost.SpinnerActive = false;
                        // Control-collection changes are marshalled with Invoke when the setter
                        // runs off the UI thread after the handle exists.
                        if (this.Created && this.InvokeRequired)
                        {
                            this.Invoke(new Action(() =>
                            {
                                if (this.panMain.Controls.Contains(ctrl))
                                {
                                    this.panMain.Controls.Remove(ctrl);
                                }
                            }));
                        }
                        else
                        {
                            if (this.panMain.Controls.Contains(ctrl))
                            {
                                this.panMain.Controls.Remove(ctrl);
                            }
                        }
                    }
                    _page = value;
                    if (_page != null)
                    {
                        // The cast throws InvalidCastException if the page is not a Control, and
                        // it does so after the previous page has already been removed.
                        var ctrl = (System.Windows.Forms.Control)_page;
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        // The provider is set before Activate, so the page can resolve services,
                        // including this dialog as IDialogHostService, while it activates.
                        _page.SetProvider(this);

                        _page.Activate();

                        if (this.Created && this.InvokeRequired)
                        {
                            this.Invoke(new Action(() =>
                            {
                                if (this.panMain.Controls.Contains(ctrl))
                                {
                                    this.panMain.Controls.Remove(ctrl);
                                }

                                if (this.CalculateSize)
                                {
                                    // Resizes the form so that panMain ends up the size of the
                                    // page. For example, with panMain at 786x515 and a page at
                                    // 600x400, the difference is 186x115, and the form shrinks by
                                    // that much.
                                    this.Size = System.Drawing.Size.Subtract(this.Size, System.Drawing.Size.Subtract(this.panMain.Size, ctrl.Size));
                                }

                                if (!this.panMain.Controls.Contains(ctrl))
                                {
                                    ctrl.Dock = System.Windows.Forms.DockStyle.Fill;
                                    ctrl.BringToFront();
                                    this.Text = this.GetDialogText();
                                    this.panMain.Controls.Add(ctrl);
                                }
                            }));
                        }
                        else
                        {
                            if (this.panMain.Controls.Contains(ctrl))
                            {
                                this.panMain.Controls.Remove(ctrl);
                            }

                            if (this.CalculateSize)
                            {
                                this.Size = System.Drawing.Size.Subtract(this.Size, System.Drawing.Size.Subtract(this.panMain.Size, ctrl.Size));
                            }

                            if (!this.panMain.Controls.Contains(ctrl))
                            {
                                this.panMain.Controls.Add(ctrl);
                                ctrl.Dock = System.Windows.Forms.DockStyle.Fill;
                                ctrl.BringToFront();
                                this.Text = this.GetDialogText();
                            }
                        }
                        // Button state is recomputed from the new page's ValidateAccept and
                        // ValidateCancel.
                        this.SafeEnsureButtonState();
                        ctrl.Cursor = System.Windows.Forms.Cursors.Default;
                    }
                    this.SpinnerActive = _spinnerActive;
                    this.OnPageChanged();
                }
                finally
                {
                    this.ResumeLayout();
                }

                if (this._page != null && this._page.SetMinimumSizeToInitialSize)
                {
                    // Runs after ResumeLayout, so the minimum size locks in the size that any
                    // CalculateSize adjustment produced.
                    this.MinimumSize = new System.Drawing.Size(this.Size.Width, this.Size.Height);
                }
           
            }
        }

        System.Windows.Forms.DialogResult IDialogHostService.ShowDialog()
        {
            // Size recall is attached before the dialog is shown, and each overload does the same.
            var uiService = this.GetRequiredService<IUIFrameworkService>();

            if (_sizeRecallService != null)
            {
                _sizeRecallService.AttachTo(this);
            }

            return uiService.ShowDialog(this);
        }

        System.Windows.Forms.DialogResult IDialogHostService.ShowDialog(System.Windows.Forms.IWin32Window parent)
        {
            var uiService = this.GetRequiredService<IUIFrameworkService>();

            if (_sizeRecallService != null)
            {
                _sizeRecallService.AttachTo(this);
            }

            return uiService.ShowDialog(this, parent);
        }

        #endregion IDialogHostService Members

        #region IServiceProvider Members

        /// <summary>
        /// Explicit implementation, so callers reach the container through an IServiceProvider
        /// reference.
        /// </summary>
        object IServiceProvider.GetService(System.Type serviceType)
        {
            if (this._serviceContainer != null)
            {
                return this._serviceContainer.GetService(serviceType);
            }
            return null;
        }

        #endregion IServiceProvider Members

        /// <summary>
        /// The owning component can set the dialog's text and count in either:
        /// IPage.SetProvider property or 
        /// Page.Activate()
        /// </summary>
        /// <param name="message"></param>
        public void SetStatusText(string message)
        {
            lblContentCount.Text = message;
        }

        /// <summary>
        /// Ensures the state of the buttons
        /// </summary>
        protected void SafeEnsureButtonState()
        {
            //Abort if the dialog is closing.
            if (this._isClosing)
                return;

            if (this.InvokeRequired)
            {
                // Queued with BeginInvoke so a worker thread does not wait on the UI thread.
                this.BeginInvoke(this._buttonStateAction);
            }
            else
            {
                this._buttonStateAction();
            }
        }

        /// <summary>
        /// With a page, Finish follows ValidateAccept and Cancel follows ValidateCancel. With no
        /// page, Finish is disabled and Cancel is enabled, so the dialog can always be dismissed.
        /// Enabled is assigned only when it would change.
        /// </summary>
        protected virtual void OnEnsureButtonState()
        {
            if (_page != null)
            {
                bool canFinish = _page.ValidateAccept();
                if (canFinish != btnFinish.Enabled)
                {
                    btnFinish.Enabled = canFinish;
                }
                canFinish = _page.ValidateCancel();
                if (canFinish != btnCancel.Enabled)
                {
                    btnCancel.Enabled = canFinish;
                }
            }
            else
            {
                if (btnFinish.Enabled)
                {
                    btnFinish.Enabled = false;
                }
                if (!btnCancel.Enabled)
                {
                    btnCancel.Enabled = true;
                }
            }

        }

        #region Form Events

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Cancel();
        }

        private void btnFinish_Click(object sender, EventArgs e)
        {
            this.Finish();
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            this.Help();
        }

        #endregion Form Events

        #region Properties
        /// <summary>
        /// When true, the Page setter resizes the form to fit each page.
        /// </summary>
        public bool CalculateSize { get; set; }

        /// <summary>
        /// Enables the save-changes question in Cancel when the dirty flag is set.
        /// </summary>
        protected bool PromptOnCancel { get; set; }

        #region ISpinnerHost Members

        public string SpinnerText
        {
            get
            {
                return _spinnerText;
            }
            set
            {
                _spinnerText = value;
                // The text is sent both to a page that hosts its own spinner and to the dialog's
                // spinner.
                var host = _page as ISpinnerHost;
                if (host != null)
                    host.SpinnerText = value;
                _spinner.SpinnerText = value;
            }
        }

        public bool SpinnerActive
        {
            get
            {
                return _spinnerActive;
            }
            set
            {
                // Called from another thread, the setter re-queues itself on the UI thread and
                // returns without changing anything yet.
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        this.SpinnerActive = value;
                    }));
                    return;
                }
                _spinnerActive = value;
                var host = _page as ISpinnerHost;
                // A page that implements ISpinnerHost shows its own spinner, so the dialog's
                // spinner is hidden and stopped.
                if (host != null)
                {
                    host.SpinnerActive = value;
                    _spinner.Visible = _spinner.SpinnerActive = false;
                    return;
                }
                // Centres the spinner on the form. For example, a form 820 wide and a 40-pixel
                // spinner give x = 410 - 20 = 390.
                _spinner.Location = new System.Drawing.Point((this.FindForm().Size.Width / 2) - _spinner.Size.Width / 2, (this.FindForm().Size.Height / 2) - _spinner.Size.Height / 2);
                // EnableSpinner defaults to false, so the dialog's own spinner stays hidden until
                // a caller turns it on.
                _spinner.Visible = _spinner.SpinnerActive = (value && EnableSpinner);
            }
        }
        /// <summary>
        /// Gates the dialog's own spinner; it has no effect on a page that implements ISpinnerHost.
        /// </summary>
        public bool EnableSpinner { get; set; }

        #endregion

        private void cbIncludeDependentItemsAs_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void chkAutoInclude_CheckedChanged(object sender, EventArgs e)
        {
            // The dependent-items label and combo are enabled only while the check box is ticked.
            if (chkAutoInclude.Checked == true)
            {
                this.lblIncludeDependentItemsAs.Enabled = true;
                this.cbIncludeDependentItemsAs.Enabled = true;
            }
            else
            {
                this.lblIncludeDependentItemsAs.Enabled = false;
                this.cbIncludeDependentItemsAs.Enabled = false;
            }
        }
        #endregion Properties

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the UI service's dirty events and removes the dialog's
                // registrations before the container is disposed, so the shared UI service keeps
                // no reference to this form.
                if (this._serviceContainer != null)
                {
                    var uiService = this._serviceContainer.GetService<IUIFrameworkService>();

                    if (uiService != null)
                    {
                        uiService.DirtyStateChanged -= new EventHandler<StateEventArgs>(this.OnUIDirtyStateChanged);
                    }

                    this._serviceContainer.RemoveService(typeof(IDialogHostService));
                    this._serviceContainer.RemoveService(typeof(IWizardHostService));

                    // The using block disposes the async task service after cancelling its work.
                    using (this._uiAsyncService)
                    {
                        this._uiAsyncService.ProgressChanged -= new EventHandler<UIProgressChangedEventArgs>(this.OnAsyncProgressChanged);
                        this._uiAsyncService.Cancel();
                    }

                    this._serviceContainer.Dispose();
                }
                
                if (components != null)
                {
                    components.Dispose();
                }

                if (this._page != null)
                {
                    // The dialog owns the hosted page and disposes it along with itself.
                    this._page.Dispose();
                }
            }
            // Cleared even when disposing is false, so the page and container are no longer
            // reachable from this object.
            this._page = null;
            this._serviceContainer = null;
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblDiv;
        private System.Windows.Forms.Label lblPackageContentBottomDescr;
        protected System.Windows.Forms.Button btnFinish;
        protected System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel panMain;
        private System.Windows.Forms.ProgressBar progBar;
        /// <summary>
        /// The dialog's own spinner; its child is hostedComponent1, and SpinnerActive positions it
        /// and shows it only when no page hosts its own spinner.
        /// </summary>
        private SourceCode.Management.Controls.Framework.Spinner _spinner;
        private System.Windows.Forms.Label lblContentCount;

        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.Label lblIncludeDependentItemsAs;
        private System.Windows.Forms.ComboBox cbIncludeDependentItemsAs;
        private System.Windows.Forms.CheckBox chkAutoInclude;
        private LoadingSpinner40 hostedComponent1;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDialog));
            this.lblDiv = new System.Windows.Forms.Label();
            this.lblPackageContentBottomDescr = new System.Windows.Forms.Label();
            this.btnFinish = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panMain = new System.Windows.Forms.Panel();
            this.progBar = new System.Windows.Forms.ProgressBar();
            this.lblContentCount = new System.Windows.Forms.Label();
            this.btnHelp = new System.Windows.Forms.Button();
            this.lblIncludeDependentItemsAs = new System.Windows.Forms.Label();
            this.cbIncludeDependentItemsAs = new System.Windows.Forms.ComboBox();
            this._spinner = new SourceCode.Management.Controls.Framework.Spinner();
            this.hostedComponent1 = new LoadingSpinner40();
            this.chkAutoInclude = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // lblDiv
            // 
            this.lblDiv.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDiv.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblDiv.Location = new System.Drawing.Point(8, 537);
            this.lblDiv.Name = "lblDiv";
            this.lblDiv.Size = new System.Drawing.Size(786, 2);
            this.lblDiv.TabIndex = 3;
            // 
            // lblPackageContentBottomDescr
            // 
            this.lblPackageContentBottomDescr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblPackageContentBottomDescr.Location = new System.Drawing.Point(80, 519);
            this.lblPackageContentBottomDescr.Name = "lblPackageContentBottomDescr";
            this.lblPackageContentBottomDescr.Size = new System.Drawing.Size(714, 18);
            this.lblPackageContentBottomDescr.TabIndex = 2;
            // 
            // btnFinish
            // 
            this.btnFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFinish.Location = new System.Drawing.Point(638, 544);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(75, 23);
            this.btnFinish.TabIndex = 4;
            this.btnFinish.Text = "&OK";
            this.btnFinish.UseVisualStyleBackColor = true;
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(719, 544);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // panMain
            // 
            this.panMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panMain.AutoScroll = true;
            this.panMain.BackColor = System.Drawing.SystemColors.Control;
            this.panMain.Location = new System.Drawing.Point(8, 2);
            this.panMain.Name = "panMain";
            this.panMain.Size = new System.Drawing.Size(786, 515);
            this.panMain.TabIndex = 0;
            // 
            // progBar
            // 
            this.progBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.progBar.Location = new System.Drawing.Point(8, 519);
            this.progBar.Name = "progBar";
            this.progBar.Size = new System.Drawing.Size(66, 16);
            this.progBar.Step = 1;
            this.progBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progBar.TabIndex = 1;
            this.progBar.Visible = false;
            // 
            // lblContentCount
            // 
            this.lblContentCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblContentCount.Location = new System.Drawing.Point(5, 519);
            this.lblContentCount.Name = "lblContentCount";
            this.lblContentCount.Size = new System.Drawing.Size(714, 18);
            this.lblContentCount.TabIndex = 2;
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnHelp.BackColor = System.Drawing.SystemColors.Control;
            this.btnHelp.BackgroundImage = Resources.Help16;
            this.btnHelp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnHelp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnHelp.FlatAppearance.BorderColor = System.Drawing.SystemColors.Control;
            this.btnHelp.FlatAppearance.BorderSize = 0;
            this.btnHelp.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.btnHelp.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.btnHelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnHelp.Location = new System.Drawing.Point(12, 538);
            this.btnHelp.Margin = new System.Windows.Forms.Padding(0);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(37, 35);
            this.btnHelp.TabIndex = 6;
            this.btnHelp.TabStop = false;
            this.btnHelp.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // lblIncludeDependentItemsAs
            // 
            this.lblIncludeDependentItemsAs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblIncludeDependentItemsAs.AutoSize = true;
            this.lblIncludeDependentItemsAs.Location = new System.Drawing.Point(95, 549);
            this.lblIncludeDependentItemsAs.Name = "lblIncludeDependentItemsAs";
            this.lblIncludeDependentItemsAs.Size = new System.Drawing.Size(207, 13);
            this.lblIncludeDependentItemsAs.TabIndex = 11;
            this.lblIncludeDependentItemsAs.Text = "Automatically include dependent items as ";
            this.lblIncludeDependentItemsAs.Visible = false;
            // 
            // cbIncludeDependentItemsAs
            // 
            this.cbIncludeDependentItemsAs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbIncludeDependentItemsAs.FormattingEnabled = true;
            this.cbIncludeDependentItemsAs.Items.AddRange(new object[] {
            Resources.IncludedItems,
            Resources.ReferencedItems});
            this.cbIncludeDependentItemsAs.Location = new System.Drawing.Point(308, 546);
            this.cbIncludeDependentItemsAs.Name = "cbIncludeDependentItemsAs";
            this.cbIncludeDependentItemsAs.Size = new System.Drawing.Size(144, 21);
            this.cbIncludeDependentItemsAs.TabIndex = 10;
            this.cbIncludeDependentItemsAs.Visible = false;
            this.cbIncludeDependentItemsAs.SelectedIndexChanged += new System.EventHandler(this.cbIncludeDependentItemsAs_SelectedIndexChanged);
            // 
            // _spinner
            // 
            this._spinner.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(251)))), ((int)(((byte)(251)))), ((int)(((byte)(251)))));
            this._spinner.Location = new System.Drawing.Point(362, 248);
            this._spinner.Name = "_spinner";
            this._spinner.Size = new System.Drawing.Size(40, 40);
            this._spinner.SpinnerActive = true;
            this._spinner.SpinnerText = null;
            this._spinner.TabIndex = 7;
            this._spinner.Text = "spinner1";
            this._spinner.Child = this.hostedComponent1;
            // 
            // chkAutoInclude
            // 
            this.chkAutoInclude.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkAutoInclude.AutoSize = true;
            this.chkAutoInclude.Location = new System.Drawing.Point(74, 550);
            this.chkAutoInclude.Name = "chkAutoInclude";
            this.chkAutoInclude.Size = new System.Drawing.Size(15, 14);
            this.chkAutoInclude.TabIndex = 12;
            this.chkAutoInclude.UseVisualStyleBackColor = true;
            this.chkAutoInclude.Visible = false;
            this.chkAutoInclude.CheckedChanged += new System.EventHandler(this.chkAutoInclude_CheckedChanged);
            // 
            // frmDialog
            // 
            this.AcceptButton = this.btnFinish;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(804, 576);
            this.Controls.Add(this.chkAutoInclude);
            this.Controls.Add(this.lblIncludeDependentItemsAs);
            this.Controls.Add(this.cbIncludeDependentItemsAs);
            this.Controls.Add(this._spinner);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.progBar);
            this.Controls.Add(this.panMain);
            this.Controls.Add(this.btnFinish);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblDiv);
            this.Controls.Add(this.lblContentCount);
            this.Controls.Add(this.lblPackageContentBottomDescr);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "frmDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dialog";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Windows Form Designer generated code
    }
}
