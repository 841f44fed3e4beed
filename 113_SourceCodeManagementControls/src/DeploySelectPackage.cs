/*
 * A wizard page where the user picks a package file, sees its name, description and signature
 * status, sets deployment options, and loads the package into the client session when the page is
 * finished. Browsing, or activating with a path that already exists, reads the package properties
 * through RefreshModelProperties. Finish copies the options into the session. When the path or the
 * item-selection mode has changed, Finish runs LoadSession, which starts BeginUpload on a worker
 * thread and pumps UI messages until EndUpload, marshalled back to the UI thread, sets _completed.
 * The shared _cancel flag lets upload failures or a denied-rights check make Finish and
 * ValidateAccept reject the page. SetProvider must run before Activate, since almost every method
 * uses the services it resolves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls.Framework;
using SourceCode.Deployment.Management;
using Enum = System.Enum;

namespace SourceCode.Management.Controls
{
    [UIResizeOverride]
    public partial class DeploySelectPackage : UserControl, IPage
    {
        /// <summary>
        /// Path of the package last loaded into the session; Finish compares it case-insensitively
        /// to decide whether a reload is needed, and failure paths clear it so the next Finish
        /// loads again.
        /// </summary>
        private string _previousPackage = String.Empty;
        private IServiceProvider _provider;
        private IUIFrameworkService _uiService;
        private IDialogHostService _hostService;
        private IAsyncTaskManagerService _uiAsyncService;
        private IClientSession _session;
        /// <summary>
        /// Holds BeginUpload as a delegate so LoadSession can run it asynchronously; EndUpload must
        /// call EndInvoke on this same delegate instance to collect the result or rethrow its
        /// exception.
        /// </summary>
        private Func<SessionLoadSideEffects> _uploadAction;
        private PackageDeploymentManager _manager;
        /// <summary>
        /// Set by the upload worker, the cancel button and the rights check, and read by the
        /// progress handler, Finish and ValidateAccept; true means the last load must not be
        /// accepted.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// Last progress value drawn, so repeated events with the same percentage do not redraw the
        /// bar.
        /// </summary>
        private int _lastPercentage;
        /// <summary>
        /// False until the first Activate; that first call reads options from the data store, and
        /// later calls read them from the session.
        /// </summary>
        private bool _initialized;
        private UIDeploySelectPageOptions _displayOptions;

        /// <summary>
        /// Handshake between LoadSession, which spins until it is true, and EndUpload, which sets
        /// it last; LoadSession sets it back to false on exit.
        /// </summary>
        private bool _completed;
        
        /// <summary>
        /// Hides the signature label and both analyse radios; the label is shown only when the
        /// options value equals EnableSignStatusDisplay exactly, while the radios stay hidden until
        /// the key sequence in ProcessCmdKey completes.
        /// </summary>
        public DeploySelectPackage(UIDeploySelectPageOptions displayOptions)
        {
            InitializeComponent();
            _displayOptions = displayOptions;
            _uploadAction = BeginUpload;
            lblPackageSignStatus.Text = "";
            lblPackageSignStatus.Visible = false;
            fullAnalyseRadio.Visible = false;
            partialAnalyseRadio.Visible = false;

            if (_displayOptions == UIDeploySelectPageOptions.EnableSignStatusDisplay)
            {
                lblPackageSignStatus.Visible = true;
            }
        }

        /// <summary>
        /// Fixed key sequence matched one key at a time by IsCompletedBy; it has ten entries, so
        /// the match completes at index 9.
        /// </summary>
        List<Keys> k = new List<Keys>()
        {
            Keys.Up, Keys.Up, Keys.Down, Keys.Down, Keys.Left, Keys.Right, Keys.Left, Keys.Right, Keys.K, Keys.D2
         };

        /// <summary>
        /// Index of the last matched entry in k; -1 means nothing has been matched yet.
        /// </summary>
        int mPosition = -1;
        /// <summary>
        /// Becomes true once six keys of the sequence are matched and is cleared only when a key
        /// breaks the match; while true, typing into the file box is swallowed.
        /// </summary>
        bool inProgress = false;

        public DeploySelectPackage(string packageFile)
            : this(packageFile, UIDeploySelectPageOptions.None)
        {
        }

        /// <summary>
        /// An empty or null path leaves the box blank; a non-empty one is read later by Activate,
        /// which loads its properties only if the file exists.
        /// </summary>
        public DeploySelectPackage(string packageFile, UIDeploySelectPageOptions displayOptions)
            : this(displayOptions)
        {
            if (!String.IsNullOrEmpty(packageFile))
            {
                this.txtFileLocation.Text = packageFile;
            }
        }

        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        private void btnBrowse_Click(Object sender, EventArgs e)
        {
            Browse();
        }

        /// <summary>
        /// Offers only .kspx files; on OK the chosen path replaces the box text and its properties
        /// are read at once, so a bad file is rejected immediately.
        /// </summary>
        private void Browse()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "CALRELIO Solutions Package (*.kspx)|*.kspx";
                dlg.RestoreDirectory = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    this.txtFileLocation.Text = dlg.FileName;
                    RefreshModelProperties();
                }
            }
        }

        /// <summary>
        /// Opens the package read-only to get its name and description. A package flagged as broken
        /// is shown with its validation results and then rejected. Any exception clears the path,
        /// so a file that cannot be read never stays selected.
        /// </summary>
        private void RefreshModelProperties()
        {
            String name;
            String description;
            Boolean brokenSource = false;

            this.UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                using (FileStream fileReader = new FileStream(txtFileLocation.Text, FileMode.Open, FileAccess.Read))
                {
                    //  Attempt to load Model stored properties first
                    if (!Model.GetModelProperties(fileReader, out name, out description, out brokenSource))
                    {
                        // If no stored properties exist load the whole package to get the name and description
                        using (Model model = Model.Load(fileReader))
                        {
                            name = model.Name;
                            description = model.Description;
                        }
                    }
                    // A broken package is always rejected: the path is cleared whether or not the
                    // user chooses to view the validation details.
                    if (brokenSource)
                    {
                        if (_provider.GetService<IUIFrameworkService>().ShowMessage(
                                Resources.BrokenSourceDeploymentMessage,
                                Resources.BrokenSourceTitle,
                                MessageBoxIcon.Exclamation,
                                ExtendedMessageBoxButtons.OKCancel, this.FindForm()) == DialogResult.OK)
                        {
                            try
                            {
                                _hostService.SpinnerActive = true;

                                // Loading with validation fills ValidationResults, which the
                                // errors-and-warnings page then displays; the spinner is cleared
                                // in the finally block even if loading throws.
                                using (Model model = Model.Load(fileReader, ModelLoadOptions.LoadWithValidation))
                                {
                                    using (IDialogHostService dlg = UIManagerService.CreateDialog(_provider))
                                    {
                                        dlg.CalculateSize = true;
                                        dlg.Page = new ErrorsWarningsPage(new ValidationDetailsView(model, model.ValidationResults));
                                        dlg.ShowDialog();
                                    }
                                }
                            }
                            finally
                            {
                                _hostService.SpinnerActive = false;
                            }
                        }
                        // Returning here skips the RefreshButtonState call at the end, although
                        // the finally block still resets the cursor.
                        txtFileLocation.Text = String.Empty;
                        return;
                    }
                }

                // A second, fresh stream starts at offset zero, so signature verification reads
                // the whole file whatever position the first read left behind.
                using (FileStream fileReader = new FileStream(txtFileLocation.Text, FileMode.Open, FileAccess.Read))
                {
                    // Fields and signature status are updated only when a name was found; an empty
                    // name leaves the previous text and status shown.
                    if (!string.IsNullOrEmpty(name))
                    {
                        if (InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(() =>
                            {
                                SetTextValues(name, description);
                                SetPackageSigningStatus(fileReader);
                            }));
                        }
                        else
                        {
                            SetTextValues(name, description);
                            SetPackageSigningStatus(fileReader);
                        }
                    }
                 }
            }
            catch (FormatException fe)
            {
                // A FormatException is reported as a version mismatch rather than with its raw
                // message; both catch blocks clear the path so the page cannot accept this file.
                _uiService.ShowError(fe, Resources.ExpectedVersionMismatchShort, this.FindForm());
                txtFileLocation.Text = String.Empty;
            }
            catch (Exception ex)
            {
                _uiService.ShowError(ex, ex.Message, this.FindForm());
                txtFileLocation.Text = String.Empty;
            }
            finally
            {
                this.UseWaitCursor = false;
                Cursor.Current = Cursors.Default;
            }

            // Lets the host re-evaluate its buttons, which depend on ValidateAccept and so on
            // whether a path is present.
            _hostService.RefreshButtonState();
        }

		#region SetTextValues

		/// <summary>
		/// This function sets the textproperties of the UI controls used to display the info for the selected package/model
		/// </summary>
		/// <param name="name">The name of the package/model</param>
		/// <param name="description">The description given to the package/model</param>
		private void SetTextValues(String name, String description)
        {
            this.txtName.Text = name;
            this.txtDescription.Text = description == null ? String.Empty : description;
        }

        /// <summary>
        /// Shows a green verified message when the stored signature checks out and a red
        /// not-verified message otherwise; the caller passes a stream at its start.
        /// </summary>
        private void SetPackageSigningStatus(Stream fileStream)
        {
            // Check the package signing status if signed package then set lblSignStatus
            var canTrust = PackageManagerService.VerifyStoredSignature(fileStream);

            if (canTrust)
            {
                this.lblPackageSignStatus.ForeColor = Color.Green;
                this.lblPackageSignStatus.Text = Resources.PackageSigningStatusVerified;
            }
            else
            {
                this.lblPackageSignStatus.ForeColor = Color.Red;
                this.lblPackageSignStatus.Text = Resources.PackageSigningStatusNotVerified;
            }
        }
		#endregion

        /// <summary>
        /// Runs the upload in the background while keeping this call synchronous for Finish: it
        /// starts the delegate, then pumps messages with DoEvents until EndUpload sets _completed.
        /// The pumping also lets the worker's Invoke calls and EndUploadSignal's marshalled call
        /// run on the UI thread; without it those calls would block.
        /// </summary>
        private void LoadSession()
        {
            // Returns at once if an earlier load has completed and not yet been reset.
            if (_completed) return;

            try {
                lblProgressDescription.Text = "Uploading package...";
                progressBar.Value = 0;
                lblProgressDescription.Visible = true;
                progressBar.Style = ProgressBarStyle.Marquee;
                progressBar.Visible = true;

                // The callback runs on a worker thread when BeginUpload finishes, including when
                // it throws; EndUploadSignal moves completion back to the UI thread.
                this._uploadAction.BeginInvoke(x => EndUploadSignal(x), null);

                // Exits only when EndUpload sets _completed, and EndUpload does so in its finally
                // block whether the load succeeded or failed.
                while (!_completed)
                    Application.DoEvents();
            }
            finally
            {
                progressBar.Value = 0;
                lblProgressDescription.Visible = false;
                progressBar.Visible = false;
                _hostService.SpinnerActive = false;
                // Resetting the flag here lets the next Finish start a new load; leaving it true
                // would make the guard above skip every later load.
                _completed = false;
            }
        }

        /// <summary>
        /// Runs EndUpload on the UI thread; it uses Invoke rather than BeginInvoke, so the worker
        /// callback waits until EndUpload has finished.
        /// </summary>
        private void EndUploadSignal(IAsyncResult ar)
        {
            if (this.InvokeRequired)
                this.Invoke(new Action<IAsyncResult>(EndUpload), ar);
            else
                this.EndUpload(ar);
        }

        /// <summary>
        /// Draws upload progress for loads started by this page and passes a cancel request back to
        /// the uploader.
        /// </summary>
        void _manager_UploadProgress(object sender, UploadEventArgs e)
        {
            // BeginUpload passes this control as the load state, so events carrying any other
            // state are ignored.
            if (e.State != this)
                return;

            // The cancel check comes before marshalling, so e.Cancel is set on the raising thread
            // while the uploader can still see it.
            if (_cancel)
            {
                e.Cancel = true;
                return;
            }

            if (InvokeRequired)
            {
                // Re-posts the same handler to the UI thread with the same arguments; the cancel
                // check above runs again there, which is harmless.
                this.BeginInvoke(new EventHandler<UploadEventArgs>(_manager_UploadProgress),
                    new Object[] { sender, e });
                return;
            }

            // Example: two events reporting 40 in a row redraw once; a completed event at the same
            // percentage still passes through.
            if (e.Progress == _lastPercentage && !e.IsCompleted)
                return;

            _lastPercentage = e.Progress;

            // -1 means no known percentage, so the bar switches to marquee; any other value is
            // drawn as a continuous bar.
            if (e.Progress == -1)
            {
                progressBar.Style = ProgressBarStyle.Marquee;
            }
            else
            {
                progressBar.Style = ProgressBarStyle.Continuous;
                progressBar.Value = e.Progress;
            }

            // At 100 percent or on completion the text changes and the bar goes back to marquee
            // for the work that follows the upload.
            if (e.IsCompleted || e.Progress == 100)
            {
                this.lblProgressDescription.Text = "Preparing Package...";
                this.progressBar.Style = ProgressBarStyle.Marquee;
            }
            
        }

        private void btnCancel_Click(Object sender, EventArgs e)
        {
            _cancel = true;
        }

        /// <summary>
        /// Runs on a worker thread and loads the package into the session, passing this control as
        /// the state used to filter progress events. On failure it clears the page fields through
        /// the UI thread, sets _cancel and rethrows, so EndInvoke in EndUpload sees the exception.
        /// </summary>
        private SessionLoadSideEffects BeginUpload()
        {
            _hostService.SpinnerActive = false;
            // The text box may only be read on the UI thread, so the path is fetched through
            // Invoke.
            using (FileStream fileReader = new FileStream((string)this.Invoke(new Func<string>(() => txtFileLocation.Text)), FileMode.Open, FileAccess.Read))
            {
                try
                {
                    return _session.Load(fileReader, this);
                }
                catch (Exception ex)
                {
                    #region reset package values

                    // Clearing the previous path makes the next Finish attempt a full reload.
                    _previousPackage = String.Empty;
                    this.Invoke(new MethodInvoker(() =>
                    {
                        this.txtFileLocation.Text = string.Empty;
                        this.txtName.Text = string.Empty;
                        this.lblPackageSignStatus.Text = string.Empty;
                    }));
                    // Makes Finish and ValidateAccept reject this load even if the session still
                    // holds an earlier model.
                    _cancel = true;

                    #endregion
                    // Rethrows the inner exception when there is one, so the error shown is the
                    // underlying cause rather than a wrapper.
                    if (ex.InnerException != null)
                        throw ex.InnerException;
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Completes the load on the UI thread. It offers to save an upgraded package, checks
        /// rights for packages with list settings, and prepares the next wizard page. Errors are
        /// shown here and not passed on, and _completed is always set at the end to release
        /// LoadSession.
        /// </summary>
        private void EndUpload(IAsyncResult ar)
        {
            try
            {
                // The result is a flags value, so the upgrade bit is tested with a mask; other
                // side-effect bits do not affect this check.
                if ((_uploadAction.EndInvoke(ar) & SessionLoadSideEffects.UpgradeOccurred) == SessionLoadSideEffects.UpgradeOccurred)
                {
                    IUIFrameworkService uiService = _provider.GetService<IUIFrameworkService>();
                    DialogResult result = uiService.ShowMessage(Resources.UpgradeMessage, Resources.UpgradeTitle,
                        MessageBoxIcon.Asterisk, ExtendedMessageBoxButtons.SaveCancel, this.FindForm());

                    if (result == DialogResult.OK)
                    {
                        using (var dialog = new SaveFileDialog())
                        {
                            dialog.Title = Resources.UpgradeSaveTitle;
                            dialog.Filter = Resources.KspxFilter;
                            dialog.FilterIndex = 0;
                            dialog.AutoUpgradeEnabled = true;
                            dialog.InitialDirectory = Path.GetDirectoryName(this.txtFileLocation.Text);
                            bool exitLoop = false;
                            // Shows the save dialog again after each failed save; the loop ends
                            // only on a successful save or when the user cancels the dialog.
                            do
                            {
                                if (dialog.ShowDialog(this.FindForm()) == DialogResult.OK)
                                {
                                    try
                                    {
                                        using (Stream fileStream = dialog.OpenFile())
                                        { 
                                            // Rewinding and truncating before saving keeps
                                            // trailing bytes of a longer existing file from
                                            // remaining after the new content.
                                            fileStream.Seek(0, SeekOrigin.Begin);
											fileStream.SetLength(0);

											_session.Model.Save(fileStream);
	
                                            exitLoop = true;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Save errors are shown and not rethrown, so the user can
                                        // pick another location on the next pass of the loop.
                                        uiService.ShowError(ex, Resources.UpgradeCouldNotSaveFile, this.FindForm());
                                    }
                                }
                                else
                                {
                                    exitLoop = true;
                                }
                            } while (!exitLoop);
                        }
                    }
                }

                // For packages with list settings, any item the user cannot modify rejects the
                // package by clearing the fields and setting _cancel.
                if (this.IsSpPackage())
                {
                    var deploymentManager = _provider.GetRequiredService<PackageDeploymentManager>();
                    if (CheckAnyDeniedSPCategoriesAndDataForUser(deploymentManager))
                    {
                        #region reset package values
                        _previousPackage = String.Empty;
                        this.txtFileLocation.Text = string.Empty;
                        this.txtName.Text = string.Empty;
                        this.lblPackageSignStatus.Text = string.Empty;
                        _cancel = true;
                        #endregion
                    }
                }
                
                // Runs even after a rights rejection; in that case Finish still returns false
                // because _cancel is set.
                this.SetNextWizardPage();
            }
            catch (Exception ex)
            {
                // An incompatible package gets a plain warning with its message; any other
                // exception gets the full error display.
                if (ex is InvalidPackageException)
                {
                    _uiService.ShowMessage(ex.Message, Resources.IncompatiblePackageWarning, MessageBoxIcon.Exclamation,
                        ExtendedMessageBoxButtons.OK, this.FindForm());
                }
                else
                {
                    _uiService.ShowError(ex, ex.Message, this.FindForm());
                }
            }
            finally
            {
                _hostService.SpinnerActive = false;
                if (this.InvokeRequired)
                {
                    BeginInvoke(new MethodInvoker(
                        () =>
                        {
                            lblProgressDescription.Text = "";
                            lblProgressDescription.Visible = false;
                        }));
                }
                else
                {
                    lblProgressDescription.Text = "";
                    lblProgressDescription.Visible = false;
                }
                // Set last, after the UI cleanup, so LoadSession exits its loop only when this
                // method has finished.
                _completed = true;
            }
        }

        /// <summary>
        /// Returns true and shows the denied items in a dialog when the manager reports categories
        /// or data the user lacks modify rights for; returns false when the list is empty.
        /// </summary>
        private bool CheckAnyDeniedSPCategoriesAndDataForUser(PackageDeploymentManager manager)
        {
            var errors = manager.GetSPCategoriesAndDataWithoutModifyRights(false);
            if (errors.Any())
            {
                using (IDialogHostService dlg = UIManagerService.CreateDialog())
                {
                    dlg.CalculateSize = true;
                    dlg.Page = new DeniedCategoriesAndData(errors, "modify");
                    dlg.DialogButtons = DialogButtons.OK;
                    dlg.HelpDirectUrl = "https://help.example/PandD/Rights/Authorization";
                    dlg.ShowDialog();
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the wizard's page list matched to the package type, then gives the next page the
        /// loaded model when that page is a model tree.
        /// </summary>
        private void SetNextWizardPage()
        {
            var hostService = _provider.GetRequiredService<IWizardHostService>();
            if (this.IsSpPackage())
            {
                // Inserts the mapping page right after this page, and only once, so reloading a
                // package of the same type does not add duplicates.
                if (!hostService.Pages.OfType<MapServiceInstance>().Any())
                {
                    var mapServiceInstance = new MapServiceInstance();
                    hostService.Pages.Insert(hostService.CurrentPageIndex + 1, mapServiceInstance);
                }
            }
            else
            {
                // Removes the page right after this one, which is where the insert branch above
                // places the mapping page.
                if (hostService.Pages.OfType<MapServiceInstance>().Any())
                {
                    hostService.Pages.Remove(hostService.Pages[hostService.CurrentPageIndex + 1]);
                }
            }

            // Reads the next page after any insert or removal, so it is the page the wizard will
            // show next.
            IPage page = hostService.Pages[hostService.CurrentPageIndex + 1];
            if (page is ModelTreeControl)
            {
                ModelTreeControl modelTreeControl = (ModelTreeControl)page;
                modelTreeControl.SetModel(new ModelView(hostService, _session.Model, _session.GetRequiredService<IQueryContext>()));
                // Checking the root node selects the whole model tree by default.
                modelTreeControl.ViewModel.RootNode.Checked = CheckState.Checked;
            }
        }

        /// <summary>
        /// True when any complex type in the loaded model inherits from the ListSetting type of the
        /// namespace given in the call; it needs a loaded session model.
        /// </summary>
        private bool IsSpPackage()
        {
            return (this._session.Model.Members.OfType<ComplexType>()
                        .Where(x => x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint"))
                        .Any());
        }

        /// <summary>
        /// Resolves every service the page uses; the required lookups throw when a service is
        /// missing. With null, the host, async and session references are cleared, but the UI
        /// service and manager keep their earlier values.
        /// </summary>
        public void SetProvider(IServiceProvider parentProvider)
        {
            _provider = parentProvider;
            if (_provider != null)
            {
                _uiService = _provider.GetRequiredService<IUIFrameworkService>();
                _hostService = _provider.GetRequiredService<IDialogHostService>();
                _uiAsyncService = _provider.GetRequiredService<IAsyncTaskManagerService>();
                _session = _provider.GetRequiredService<ClientSession>();
                _manager = _provider.GetRequiredService<PackageDeploymentManager>();

            }
            else
            {
                _hostService = null;
                _uiAsyncService = null;
                _session = null;
            }
        }

        /// <summary>
        /// Called each time the page is shown: sets the localized texts, resets the progress
        /// display, subscribes to upload progress and restores the options. It then re-reads
        /// package properties when the path in the box points to an existing file.
        /// </summary>
        public void Activate()
        {
            lblDeploySelectPackageTopDescr.Text = Resources.DeploySelectPackageTopDescr;
            this.lblDeploySelectPackageFileLocation.Text = String.Format("{0}:", Resources.FileName);
            this.btnBrowse.Text = Resources.Browse;
            this.lblDeployName.Text = String.Format("{0}:", Resources.Name);
            this.lblDeployDescr.Text = String.Format("{0}:", Resources.Description);
            
            // Name and description are shown for display only and are filled from the package, not
            // typed by the user.
            this.txtDescription.Enabled = false;
            this.txtName.Enabled = false;

            progressBar.Visible = false;
            lblProgressDescription.Visible = false;
            progressBar.Style = ProgressBarStyle.Marquee;
            

            // Each Activate adds one subscription and Deactivate removes one; without the pair,
            // repeated visits would stack handlers.
            _manager.UploadProgress += new EventHandler<UploadEventArgs>(_manager_UploadProgress);

            sharePointAutoRemapCheck.Text = Resources.sharePointAutoRemapCheckText;

            // The first visit restores the user's saved preferences; later visits show what Finish
            // last wrote to the session, so changes made on this page survive moving back and
            // forth.
            if (!_initialized)
            {
                LoadSettings();
                _initialized = true;
            }
            else
            {
                LoadSettingsFromSession(this._session);
            }

            // Covers a path set by the constructor or left from an earlier visit; a missing file
            // is left in the box without a properties read.
            if (System.IO.File.Exists(this.txtFileLocation.Text))
            {
                RefreshModelProperties();
            }
        }

        /// <summary>
        /// Mirrors the session options onto the controls, mapping ExcludeAll to manual selection
        /// and NoAnalyze to partial analysis.
        /// </summary>
        private void LoadSettingsFromSession(IClientSession session)
        {
            if (session.ExcludeAll)
            {
                manuallySelectItemsRadio.Checked = true;
            }
            else
            {
                autoSelectItemsRadio.Checked = true;
            }

            if (session.NoAnalyze)
            {
                partialAnalyseRadio.Checked = true;
            }
            else
            {
                fullAnalyseRadio.Checked = true;
            }

            // The checkbox is the inverse of HaltOnError: halting on error means the continue box
            // is unchecked.
            if (session.HaltOnError)
            {
                continueOnErrorCheck.Checked = false;
            }
            else
            {
                continueOnErrorCheck.Checked = true;
            }

            if (session.AutoAnalyze)
            {
                autoAnalyzeCheck.Checked = true;
            }
            else
            {
                autoAnalyzeCheck.Checked = false;
            }

            // A session without this option shows the remap box checked.
            sharePointAutoRemapCheck.Checked = session.GetOption<Boolean>("SharePointAutoRemap", true);
        }

        /// <summary>
        /// Restores options from the data store when that service exists. Each value is applied
        /// only if it is present and parses as a boolean; otherwise the control keeps its designer
        /// default.
        /// </summary>
        private void LoadSettings()
        {
            IDataStoreService storeService = _provider.GetService<IDataStoreService>();
            if (storeService != null)
            {
                bool exclude = false, partial = false, ignoreErrors = false, autoAnalyse = false, sharepointAutoRemapMode = false;
                //Check host version using settingHostversion if less then v1 means 
                // using old user settings hence set default checkbox for  auto analyze to false.
                Object settingHostVersion = storeService.GetValue(Resources.SettingHostVersion);
                // The stored auto-analyze value is read only when the stored version marker is at
                // least the threshold version; older or missing markers leave the box unchecked.
                if (settingHostVersion != null && ((SettingVersions)Enum.Parse(typeof(SettingVersions), settingHostVersion.ToString()) >=  SettingVersions.VersionRel2014_12_6))
                {
                    settingHostVersion = storeService.GetValue(Resources.AutoAnalyzeConstant);
                    if (settingHostVersion != null)
                    {
                        // Here the version variable is reused to hold the auto-analyze value.
                        if (Boolean.TryParse(settingHostVersion.ToString(), out autoAnalyse))
                        {
                            autoAnalyzeCheck.Checked = autoAnalyse;
                        }
                    }
                }

                Object settingValue = storeService.GetValue(Resources.ExcludeAllSettingConstant);
                if (settingValue != null)
                {
                    if (Boolean.TryParse(settingValue.ToString(), out exclude))
                    {
                        // Checking one radio in a panel unchecks its sibling, so setting this
                        // radio to true also clears automatic selection.
                        this.manuallySelectItemsRadio.Checked = exclude;
                    }
                }

                settingValue = storeService.GetValue(Resources.NoAnalyseSettingConstant);
                if (settingValue != null)
                {
                    if (Boolean.TryParse(settingValue.ToString(), out partial))
                    {
                        // Checking the partial radio fires its CheckedChanged handler, which
                        // forces auto-analyze on and locks it; because this runs after the
                        // auto-analyze value is read, partial analysis overrides that stored
                        // value.
                        this.partialAnalyseRadio.Checked = partial;
                        autoAnalyzeCheck.Enabled = !partial;
                    }
                }

                settingValue = storeService.GetValue(Resources.ContinueOnDeployErrorSettingConstant);
                if (settingValue != null)
                {
                    if (Boolean.TryParse(settingValue.ToString(), out ignoreErrors))
                    {
                        this.continueOnErrorCheck.Checked = ignoreErrors;
                    }
                }

                settingValue = storeService.GetValue(Resources.AutoMapSPSettingConstant);
                if (settingValue != null)
                {
                    if (Boolean.TryParse(settingValue.ToString(), out sharepointAutoRemapMode))
                    {
                        this.sharePointAutoRemapCheck.Checked = sharepointAutoRemapMode;
                    }
                }
            }
        }

        /// <summary>
        /// Writes every option to the data store along with the version marker, so the next
        /// LoadSettings also restores the auto-analyze value.
        /// </summary>
        private void SaveSettings()
        {
            IDataStoreService storeService = _provider.GetService<IDataStoreService>();
            if (storeService != null)
            {
                storeService.SetValue(Resources.SettingHostVersion, SettingVersions.K2_4612);
                storeService.SetValue(Resources.ExcludeAllSettingConstant, this.manuallySelectItemsRadio.Checked);
                storeService.SetValue(Resources.NoAnalyseSettingConstant, this.partialAnalyseRadio.Checked);
                storeService.SetValue(Resources.ContinueOnDeployErrorSettingConstant, this.continueOnErrorCheck.Checked);
                storeService.SetValue(Resources.AutoAnalyzeConstant, this.autoAnalyzeCheck.Checked);
                storeService.SetValue(Resources.AutoMapSPSettingConstant, this.sharePointAutoRemapCheck.Checked);

            }
        }

        /// <summary>
        /// Removes the handler added by Activate.
        /// </summary>
        public void Deactivate()
        {
            _manager.UploadProgress -= new EventHandler<UploadEventArgs>(_manager_UploadProgress);
        }

        public Boolean IsDirty
        {
            get { return false; }
        }

        public Boolean SetMinimumSizeToInitialSize { get; set; }

        Boolean IPage.Cancel()
        {
            return true;
        }

        public Boolean ValidateCancel()
        {
            return true;
        }

        /// <summary>
        /// Called when the user moves past the page. It writes the options into the session, checks
        /// that the file exists, and reloads the package only when needed. It returns true only
        /// when a model is loaded and nothing cancelled the load.
        /// </summary>
        public Boolean Finish()
        {
            Boolean settingsChanged = false;
           
            // NoAnalyze follows the partial radio; when neither radio is shown, the full radio
            // stays checked from the designer and this writes false.
            if(this.partialAnalyseRadio.Checked)
            {
                _session.SetOption("NoAnalyze", true);
            }
            else
            {
                _session.SetOption("NoAnalyze", false);
            }

            // The comparison runs before ExcludeAll is written below; after the write it could
            // never show a change.
            if (manuallySelectItemsRadio.Checked != _session.ExcludeAll)
            {
                settingsChanged = true;
            }


            if (this.manuallySelectItemsRadio.Checked)
            {
                _session.SetOption("ExcludeAll", true);
            }
            else
            {
                _session.SetOption("ExcludeAll", false);
            }

            // Inverted: a checked continue box stores HaltOnError as false.
            if(this.continueOnErrorCheck.Checked)
            {
                _session.SetOption("HaltOnError", false);
            }
            else
            {
                _session.SetOption("HaltOnError", true);
            }

            if (this.autoAnalyzeCheck.Checked)
            {
                _session.SetOption("AutoAnalyze", true);
            }
            else
            {
                _session.SetOption("AutoAnalyze", false);
            }
            
            if(this.sharePointAutoRemapCheck.Checked)
            {
                _session.SetOption("SharePointAutoRemap", true);
            }
            else
            {
                _session.SetOption("SharePointAutoRemap", false);
            }

            // The options above are written to the session even when the file check fails here.
            if (String.IsNullOrEmpty(this.txtFileLocation.Text) || !File.Exists(this.txtFileLocation.Text))
            {
                _uiService.ShowMessage(null, Resources.DeploySelectPackageInvalidFile, ExtendedMessageBoxButtons.OK, this.FindForm());
                return false;
            }
            
            // Example: previous "C:\A.kspx" and current "c:\a.KSPX" with an unchanged selection
            // mode skip the reload; a different path or a changed mode triggers it.
            if (!_previousPackage.Equals(this.txtFileLocation.Text, StringComparison.InvariantCultureIgnoreCase) | settingsChanged)
            {
                //User has changed the package selection. Load the package
                _previousPackage = this.txtFileLocation.Text;

                this.UseWaitCursor = true;

                try
                {
                    this.btnBrowse.Enabled = false;
                    // Blocks until the upload finishes while still pumping messages; errors from
                    // the worker are shown in EndUpload, so this catch sees only failures raised
                    // on this thread.
                    LoadSession();
                }
                catch (Exception ex)
                {
                    _uiService.ShowError(ex, ex.Message, this.FindForm());
                    this.txtFileLocation.Text = String.Empty;
                    this.lblPackageSignStatus.Text = String.Empty;
                    _cancel = false;
                }
                finally
                {
                    this.UseWaitCursor = false;
                    this.btnBrowse.Enabled = true;
                }

               
                // _cancel may have been set by the worker failure or by the rights check in
                // EndUpload; either one keeps the page from being accepted.
                if (_session.Model != null && !_cancel)
                {
                    if (rememberSettingsCheck.Checked)
                        SaveSettings();
                    return true;
                }
                else
                {
                    // The flag is cleared so the user can pick another file and try again.
                    _cancel = false;
                    return false;
                }
            }
            else
            {
                // Same package and mode: the loaded session is reused and only the settings are
                // saved.
                try
                {
                    if (rememberSettingsCheck.Checked)
                        SaveSettings();
                    return true;
                }
                catch (Exception ex)
                {
                    _uiService.ShowError(ex, Resources.DeploymentErrorTitle, this.FindForm());
                    this.txtFileLocation.Text = String.Empty;
                    this.txtName.Text = string.Empty;
                    this.lblPackageSignStatus.Text = string.Empty;
                    _cancel = false;
                }
            }
            return false;
        }

        public string Description
        {
            get { return String.Empty; }
            set { }
        }

        public Int32 HelpID { get; set; }

        public object GetService(Type serviceType)
        {
            return _provider.GetService(serviceType);
        }

        /// <summary>
        /// The host accepts the page only with a non-empty path and no pending cancel.
        /// </summary>
        Boolean IPage.ValidateAccept()
        {
            if (!String.IsNullOrEmpty(this.txtFileLocation.Text) && !_cancel)
                return true;

            return false;
        }

        /// <summary>
        /// Closing uses the same rule as cancelling, which always allows it.
        /// </summary>
        Boolean IPage.ValidateClose()
        {
            return ((IPage)this).ValidateCancel();
        }

        /// <summary>
        /// Changing the continue-on-error box makes the host re-check its buttons.
        /// </summary>
        private void settings_Changed(object sender, EventArgs e)
        {
            _hostService.RefreshButtonState();
        }

        /// <summary>
        /// While an upload runs, this sets _cancel so the progress handler cancels the upload; once
        /// it has completed, it unsubscribes from progress events.
        /// </summary>
        private void btnCancelUpload_Click(object sender, EventArgs e)
        {
            if (_completed == false)
            {
                this._cancel = true;
            }
            else
            {
                _manager.UploadProgress -= _manager_UploadProgress;
            }
        }

        private void label7_Click(object sender, EventArgs e)
        {
         
        }

        /// <summary>
        /// Partial analysis forces auto re-analysis on and locks the box; choosing full unlocks it
        /// but keeps its current state.
        /// </summary>
        private void partialAnalyseRadio_CheckedChanged(object sender, EventArgs e)
        {
            if (partialAnalyseRadio.Checked)
            {
                autoAnalyzeCheck.Checked = true;
                autoAnalyzeCheck.Enabled = false;
            }
            else
            {
                autoAnalyzeCheck.Enabled = true;
            }
        }

        /// <summary>
        /// Advances through k and returns true when the last entry is matched. A wrong key restarts
        /// at 0 if it is Up and otherwise resets to -1. A third Up after Up, Up keeps the position
        /// at 1, so "Up Up Up Down…" still matches. After a completion the position goes back to
        /// -1, so k[mPosition + 1] stays in range.
        /// </summary>
        bool IsCompletedBy(Keys key)
        {
            if (k[mPosition + 1] == key)
            {
                mPosition++;
                // Position 5 means Up, Up, Down, Down, Left, Right have all matched; from then on
                // the file box ignores typed characters.
                if (mPosition >= 5)
                {
                    inProgress = true;
                }
            }
            else if (mPosition == 1 && key == Keys.Up)
            {
            }
            else
            {
                if (k[0] == key)
                {
                    mPosition = 0;
                }
                else
                {
                    mPosition = -1;
                    inProgress = false;
                }
            }

            // Position 9 is the final entry of the ten, so the match is complete.
            if (mPosition == k.Count - 1)
            {
                this.mPosition = -1;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Feeds each command key to the sequence matcher only when sign-status display is enabled;
        /// keys with modifiers held do not equal the plain key values in k. The key is always
        /// passed on to the base handler.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (_displayOptions == UIDeploySelectPageOptions.EnableSignStatusDisplay && IsCompletedBy(keyData))
            {
                fullAnalyseRadio.Visible = true;
                partialAnalyseRadio.Visible = true;
                // Once the analyse radios are revealed, remembering settings is turned off and
                // locked, so these choices are not saved to the data store.
                rememberSettingsCheck.Checked = false;
                rememberSettingsCheck.Enabled = false;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Swallows characters while a sequence match is under way, so keys such as K and 2 do not
        /// end up in the path box.
        /// </summary>
        private void txtFileLocation_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (inProgress)
            {
                e.Handled = true;
            }
        }
    }
}
