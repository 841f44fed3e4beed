/*
 * Edits the server logging settings through a WMI ServerLogging object, with one ConfigBinder per
 * control mapping that control to a named property. Settings are loaded from the first server in
 * the farm only. On save, the same control values are written to every server's object, and an
 * earlier load failure blocks the save so the form's defaults are never written. Validation runs
 * each binder and latches SettingsChanged, which K2ServerFarmProperties reads to decide whether to
 * offer a restart. The Browse button only fills the log folder text box.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;
using SourceCode.Clients.Management.Servers;
using SourceCode.Management.SnapIns.Common;
using SourceCode.Management.SnapIns.Controls;
using connStatus = SourceCode.Management.SnapIns.Common.ConnectionStatus;
using System.ComponentModel;


namespace SourceCode.Management.SnapIns.K2Management.Dialogs
{
    public class LoggingTab : ValidationContainer, ISettingsPage, IValidateContent, IServerManager
    {
        #region Controls
        private System.ComponentModel.IContainer components;
        private GroupBox grpGeneralLoggingOptions;
        private Label lblFileLocation;
        private GroupBox grpArchive;
        private Label lblArchiveLogLevel;
        private ComboBox cboArchiveLogLevel;
        private CheckBox chkArchive;
        private GroupBox grpWindowsEventLog;
        private Label lblEventLogLevel;
        private ComboBox cboWindowsEventLogLevel;
        private CheckBox chkWindowsEventLog;
        private GroupBox grpFile;
        private Label lblFileLogLevel;
        private ComboBox cboFileLogLevel;
        private CheckBox chkFileEnabled;
        private GroupBox grpConsole;
        private Label lblConsoleLevel;
        private ComboBox cboConsoleLogLevel;
        private CheckBox chkConsoleEnabled;
        private TextBox txtGeneralLoggingOptions;
        private Button btnBrowse;
        private CheckBox chkIncludeStackTrace;
        private CheckBox chkPreserveSequence;
        private CheckBox chkAsyncQueue;
        private Label lblMB;
        private TextBox txtFileSize;
        private Label lblMaxFileSize;

        #endregion

        /// <summary>
        /// Set to true in OnValidateContent when any binder reports a change; no code here sets it
        /// back to false.
        /// </summary>
        bool _settingsChanged = false;
        /// <summary>
        /// Set by a failed OnLoadData; while true, OnSaveData writes nothing to any server.
        /// </summary>
        bool _loadFailed = false;
        /// <summary>
        /// Built once in the constructor; the list order is the order in which properties are
        /// loaded, saved and validated.
        /// </summary>
        List<ConfigBinder> _binders;

        #region Construction
        /// <summary>
        /// Public constructer so that it can be instanciated in a Wizard.
        /// </summary>
        public LoggingTab()
        {
            InitializeComponent();

            if (DesignMode == false)
            {
                System.Resources.ResourceManager res = new System.Resources.ResourceManager("SourceCode.Management.SnapIns.K2Management.Dialogs.DialogResources", typeof(GeneralTab).Assembly);
                MapResources(res);
                // Must run after InitializeComponent, because each binder holds a reference to an
                // already created control.
                InitializeBinders();
            }

        }
        #endregion
        /// <summary>
        /// Must be assigned before OnLoadData runs, since loading reads Servers[0] from it.
        /// </summary>
        ServerManager _serverManager = null;

        public ServerManager ServerManager
        {
            get { return _serverManager; }
            set
            {
                _serverManager = value;
            }
        }


        private void btnBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = "Choose path to store K2 Server logs.";
            fbd.ShowNewFolderButton = true;
            // A cancelled dialog or an empty selection leaves the current path unchanged.
            if (fbd.ShowDialog() == DialogResult.OK && !String.IsNullOrEmpty(fbd.SelectedPath))
            {
                txtGeneralLoggingOptions.Text = fbd.SelectedPath;
            }
        }

        /// <summary>
        /// Reads only the first server, so the controls show that server's values even when other
        /// servers in the farm differ.
        /// </summary>
        protected override void OnLoadData()
        {
            // Load data from the first server.
            _loadFailed = false;
            try
            {
                // Throws if the farm has no servers. The catch below then reports the error and
                // stops the defaults from being saved.
                WMIHelper wmihelper = new WMIHelper(@"root\K2", this._serverManager.Servers[0].Host, UserManager.Username);


                // The single ServerLogging object is disposed once every binder has copied its
                // property into a control.
                using (ManagementObject mo = wmihelper.ExecuteQuerySingle("Select * From [Server].[ServerLogging]"))
                {
                    // Load defaults into controls.
                    foreach (ConfigBinder c in _binders)
                    {
                        c.Load(mo);
                    }
                }
            }
            catch (Exception ex)
            {
                _loadFailed = true;
                // The error box shows only the exception message; _loadFailed already stops the
                // later save.
                MessageBox.Show(this, ex.Message, "Logging", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes the same control values to every server. A failure on one server is reported and
        /// the loop goes on with the next server.
        /// </summary>
        protected override void OnSaveData()
        {
            // Save data for all servers.
            if (_loadFailed)
            {
                return;
            }
            // Each server is opened, updated and committed in turn, so servers processed before a
            // failure keep the new values.
            foreach (Server s in _serverManager.Servers)
            {
                try
                {
                    WMIHelper wmihelper = new WMIHelper(@"root\K2", s.Host, UserManager.Username);

                    using (ManagementObject mo = wmihelper.ExecuteQuerySingle("Select * From [Server].[ServerLogging]"))
                    {
                        // Save control values.
                        foreach (ConfigBinder c in _binders)
                        {
                            // Save copies the control's value into the matching property of this
                            // server's object.
                            c.Save(mo);
                            // If the control is set to changed, update the tag to signal that a restart may be required.
                            if (c.SettingChanged)
                            {
                                // The Tag is set on every server pass where a binder reports a
                                // change, and is never cleared here.
                                this.Tag = "changed";
                            }
                        }
                        // Put commits this server's object. A failure on one server is reported
                        // below.
                        mo.Put();
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, s.Host + ": " + ex.Message, "Logging", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

        }

        /// <summary>
        /// Every binder validates into the shared errors list. A change seen on any binder marks
        /// the page as changed even if other binders report errors.
        /// </summary>
        protected override void OnValidateContent(List<ValidationContentError> errors)
        {
            foreach (ConfigBinder c in _binders)
            {
                c.Validate(errors);
                if (c.SettingChanged)
                {
                    _settingsChanged = true;
                }
            }
        }

        /// <summary>
        /// Checkboxes are bound as Boolean and txtFileSize as Int32 (MaxFileSize), while the combo
        /// boxes pass no type. txtGeneralLoggingOptions is not bound, so the Browse result is
        /// neither loaded nor saved.
        /// </summary>
        private void InitializeBinders()
        {
            _binders = new List<ConfigBinder>();

            _binders.Add(new ConfigBinder(chkConsoleEnabled, "ConsoleLogActive", "", typeof(Boolean)));
            _binders.Add(new ConfigBinder(cboConsoleLogLevel, "ConsoleLogLevel", ""));
            _binders.Add(new ConfigBinder(chkFileEnabled, "FileLogActive", "", typeof(Boolean)));
            _binders.Add(new ConfigBinder(cboFileLogLevel, "FileLogLevel", ""));
            _binders.Add(new ConfigBinder(chkArchive, "ArchiveLogActive", "", typeof(Boolean)));
            _binders.Add(new ConfigBinder(cboArchiveLogLevel, "ArchiveLogLevel", ""));
            _binders.Add(new ConfigBinder(chkWindowsEventLog, "EventLogActive", "", typeof(Boolean)));
            _binders.Add(new ConfigBinder(cboWindowsEventLogLevel, "EventLogLevel", ""));
            _binders.Add(new ConfigBinder(txtFileSize, "MaxFileSize", "", typeof(Int32)));
            _binders.Add(new ConfigBinder(chkAsyncQueue, "AsyncQueueEnabled", "", typeof(Boolean)));
            _binders.Add(new ConfigBinder(chkPreserveSequence, "PreserveSequence", "", typeof(Boolean)));
            _binders.Add(new ConfigBinder(chkIncludeStackTrace, "IncludeStackTrace", "", typeof(Boolean)));
        }

        /// <summary>
        /// K2ServerFarmProperties reads this flag in its OnSaveData to decide whether to show the
        /// restart prompt.
        /// </summary>
        public bool SettingsChanged
        {
            get { return _settingsChanged; }
        }
        #region Clean up.
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// The five group boxes are stacked at y = 3, 59, 115, 171 and 227, and each log-level
        /// combo box offers All, Error and Debug.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpGeneralLoggingOptions = new System.Windows.Forms.GroupBox();
            this.chkIncludeStackTrace = new System.Windows.Forms.CheckBox();
            this.chkPreserveSequence = new System.Windows.Forms.CheckBox();
            this.chkAsyncQueue = new System.Windows.Forms.CheckBox();
            this.lblMB = new System.Windows.Forms.Label();
            this.txtFileSize = new System.Windows.Forms.TextBox();
            this.lblMaxFileSize = new System.Windows.Forms.Label();
            this.txtGeneralLoggingOptions = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblFileLocation = new System.Windows.Forms.Label();
            this.grpArchive = new System.Windows.Forms.GroupBox();
            this.lblArchiveLogLevel = new System.Windows.Forms.Label();
            this.cboArchiveLogLevel = new System.Windows.Forms.ComboBox();
            this.chkArchive = new System.Windows.Forms.CheckBox();
            this.grpWindowsEventLog = new System.Windows.Forms.GroupBox();
            this.lblEventLogLevel = new System.Windows.Forms.Label();
            this.cboWindowsEventLogLevel = new System.Windows.Forms.ComboBox();
            this.chkWindowsEventLog = new System.Windows.Forms.CheckBox();
            this.grpFile = new System.Windows.Forms.GroupBox();
            this.lblFileLogLevel = new System.Windows.Forms.Label();
            this.cboFileLogLevel = new System.Windows.Forms.ComboBox();
            this.chkFileEnabled = new System.Windows.Forms.CheckBox();
            this.grpConsole = new System.Windows.Forms.GroupBox();
            this.lblConsoleLevel = new System.Windows.Forms.Label();
            this.cboConsoleLogLevel = new System.Windows.Forms.ComboBox();
            this.chkConsoleEnabled = new System.Windows.Forms.CheckBox();
            this.grpGeneralLoggingOptions.SuspendLayout();
            this.grpArchive.SuspendLayout();
            this.grpWindowsEventLog.SuspendLayout();
            this.grpFile.SuspendLayout();
            this.grpConsole.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpGeneralLoggingOptions
            // 
            this.grpGeneralLoggingOptions.Controls.Add(this.chkIncludeStackTrace);
            this.grpGeneralLoggingOptions.Controls.Add(this.chkPreserveSequence);
            this.grpGeneralLoggingOptions.Controls.Add(this.chkAsyncQueue);
            this.grpGeneralLoggingOptions.Controls.Add(this.lblMB);
            this.grpGeneralLoggingOptions.Controls.Add(this.txtFileSize);
            this.grpGeneralLoggingOptions.Controls.Add(this.lblMaxFileSize);
            this.grpGeneralLoggingOptions.Controls.Add(this.txtGeneralLoggingOptions);
            this.grpGeneralLoggingOptions.Controls.Add(this.btnBrowse);
            this.grpGeneralLoggingOptions.Controls.Add(this.lblFileLocation);
            this.grpGeneralLoggingOptions.Location = new System.Drawing.Point(4, 227);
            this.grpGeneralLoggingOptions.Name = "grpGeneralLoggingOptions";
            this.grpGeneralLoggingOptions.Size = new System.Drawing.Size(404, 124);
            this.grpGeneralLoggingOptions.TabIndex = 9;
            this.grpGeneralLoggingOptions.TabStop = false;
            this.grpGeneralLoggingOptions.Text = "*General Logging Options";
            // 
            // chkIncludeStackTrace
            // 
            this.chkIncludeStackTrace.AutoSize = true;
            this.chkIncludeStackTrace.Location = new System.Drawing.Point(9, 98);
            this.chkIncludeStackTrace.Name = "chkIncludeStackTrace";
            this.chkIncludeStackTrace.Size = new System.Drawing.Size(121, 17);
            this.chkIncludeStackTrace.TabIndex = 8;
            this.chkIncludeStackTrace.Text = "*Include stack trace";
            this.chkIncludeStackTrace.UseVisualStyleBackColor = true;
            // 
            // chkPreserveSequence
            // 
            this.chkPreserveSequence.AutoSize = true;
            this.chkPreserveSequence.Location = new System.Drawing.Point(208, 75);
            this.chkPreserveSequence.Name = "chkPreserveSequence";
            this.chkPreserveSequence.Size = new System.Drawing.Size(124, 17);
            this.chkPreserveSequence.TabIndex = 7;
            this.chkPreserveSequence.Text = "*Preserve Sequence";
            this.chkPreserveSequence.UseVisualStyleBackColor = true;
            // 
            // chkAsyncQueue
            // 
            this.chkAsyncQueue.AccessibleName = "chkAsyncQueue";
            this.chkAsyncQueue.AutoSize = true;
            this.chkAsyncQueue.Location = new System.Drawing.Point(9, 75);
            this.chkAsyncQueue.Name = "chkAsyncQueue";
            this.chkAsyncQueue.Size = new System.Drawing.Size(132, 17);
            this.chkAsyncQueue.TabIndex = 6;
            this.chkAsyncQueue.Text = "*Asynchronous Queue";
            this.chkAsyncQueue.UseVisualStyleBackColor = true;
            // 
            // lblMB
            // 
            this.lblMB.AutoSize = true;
            this.lblMB.Location = new System.Drawing.Point(225, 48);
            this.lblMB.Name = "lblMB";
            this.lblMB.Size = new System.Drawing.Size(21, 13);
            this.lblMB.TabIndex = 5;
            this.lblMB.Text = "KB";
            // 
            // txtFileSize
            // 
            this.txtFileSize.Location = new System.Drawing.Point(103, 45);
            this.txtFileSize.Name = "txtFileSize";
            this.txtFileSize.Size = new System.Drawing.Size(116, 20);
            this.txtFileSize.TabIndex = 4;
            // 
            // lblMaxFileSize
            // 
            this.lblMaxFileSize.AutoSize = true;
            this.lblMaxFileSize.Location = new System.Drawing.Point(6, 48);
            this.lblMaxFileSize.Name = "lblMaxFileSize";
            this.lblMaxFileSize.Size = new System.Drawing.Size(71, 13);
            this.lblMaxFileSize.TabIndex = 3;
            this.lblMaxFileSize.Text = "*Max file size:";
            this.lblMaxFileSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtGeneralLoggingOptions
            // 
            this.txtGeneralLoggingOptions.Location = new System.Drawing.Point(103, 19);
            this.txtGeneralLoggingOptions.Name = "txtGeneralLoggingOptions";
            this.txtGeneralLoggingOptions.Size = new System.Drawing.Size(229, 20);
            this.txtGeneralLoggingOptions.TabIndex = 2;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(338, 17);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(60, 23);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "*Browse...";
            this.btnBrowse.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // lblFileLocation
            // 
            this.lblFileLocation.AutoSize = true;
            this.lblFileLocation.Location = new System.Drawing.Point(6, 22);
            this.lblFileLocation.Name = "lblFileLocation";
            this.lblFileLocation.Size = new System.Drawing.Size(95, 13);
            this.lblFileLocation.TabIndex = 0;
            this.lblFileLocation.Text = "*Log File Location:";
            // 
            // grpArchive
            // 
            this.grpArchive.Controls.Add(this.lblArchiveLogLevel);
            this.grpArchive.Controls.Add(this.cboArchiveLogLevel);
            this.grpArchive.Controls.Add(this.chkArchive);
            this.grpArchive.Location = new System.Drawing.Point(4, 171);
            this.grpArchive.Name = "grpArchive";
            this.grpArchive.Size = new System.Drawing.Size(404, 50);
            this.grpArchive.TabIndex = 8;
            this.grpArchive.TabStop = false;
            this.grpArchive.Text = "*Archive";
            // 
            // lblArchiveLogLevel
            // 
            this.lblArchiveLogLevel.AutoSize = true;
            this.lblArchiveLogLevel.Location = new System.Drawing.Point(127, 21);
            this.lblArchiveLogLevel.Name = "lblArchiveLogLevel";
            this.lblArchiveLogLevel.Size = new System.Drawing.Size(57, 13);
            this.lblArchiveLogLevel.TabIndex = 2;
            this.lblArchiveLogLevel.Text = "*Log level:";
            // 
            // cboArchiveLogLevel
            // 
            this.cboArchiveLogLevel.FormattingEnabled = true;
            this.cboArchiveLogLevel.Items.AddRange(new object[] {
            "All",
            "Error",
            "Debug"});
            this.cboArchiveLogLevel.Location = new System.Drawing.Point(194, 18);
            this.cboArchiveLogLevel.Name = "cboArchiveLogLevel";
            this.cboArchiveLogLevel.Size = new System.Drawing.Size(204, 21);
            this.cboArchiveLogLevel.TabIndex = 1;
            // 
            // chkArchive
            // 
            this.chkArchive.AutoSize = true;
            this.chkArchive.Location = new System.Drawing.Point(6, 20);
            this.chkArchive.Name = "chkArchive";
            this.chkArchive.Size = new System.Drawing.Size(69, 17);
            this.chkArchive.TabIndex = 0;
            this.chkArchive.Text = "*Enabled";
            this.chkArchive.UseVisualStyleBackColor = true;
            // 
            // grpWindowsEventLog
            // 
            this.grpWindowsEventLog.Controls.Add(this.lblEventLogLevel);
            this.grpWindowsEventLog.Controls.Add(this.cboWindowsEventLogLevel);
            this.grpWindowsEventLog.Controls.Add(this.chkWindowsEventLog);
            this.grpWindowsEventLog.Location = new System.Drawing.Point(4, 115);
            this.grpWindowsEventLog.Name = "grpWindowsEventLog";
            this.grpWindowsEventLog.Size = new System.Drawing.Size(404, 50);
            this.grpWindowsEventLog.TabIndex = 7;
            this.grpWindowsEventLog.TabStop = false;
            this.grpWindowsEventLog.Text = "*Windows Event Log";
            // 
            // lblEventLogLevel
            // 
            this.lblEventLogLevel.AutoSize = true;
            this.lblEventLogLevel.Location = new System.Drawing.Point(127, 21);
            this.lblEventLogLevel.Name = "lblEventLogLevel";
            this.lblEventLogLevel.Size = new System.Drawing.Size(57, 13);
            this.lblEventLogLevel.TabIndex = 2;
            this.lblEventLogLevel.Text = "*Log level:";
            // 
            // cboWindowsEventLogLevel
            // 
            this.cboWindowsEventLogLevel.FormattingEnabled = true;
            this.cboWindowsEventLogLevel.Items.AddRange(new object[] {
            "All",
            "Error",
            "Debug"});
            this.cboWindowsEventLogLevel.Location = new System.Drawing.Point(194, 18);
            this.cboWindowsEventLogLevel.Name = "cboWindowsEventLogLevel";
            this.cboWindowsEventLogLevel.Size = new System.Drawing.Size(204, 21);
            this.cboWindowsEventLogLevel.TabIndex = 1;
            // 
            // chkWindowsEventLog
            // 
            this.chkWindowsEventLog.AutoSize = true;
            this.chkWindowsEventLog.Location = new System.Drawing.Point(6, 20);
            this.chkWindowsEventLog.Name = "chkWindowsEventLog";
            this.chkWindowsEventLog.Size = new System.Drawing.Size(69, 17);
            this.chkWindowsEventLog.TabIndex = 0;
            this.chkWindowsEventLog.Text = "*Enabled";
            this.chkWindowsEventLog.UseVisualStyleBackColor = true;
            // 
            // grpFile
            // 
            this.grpFile.Controls.Add(this.lblFileLogLevel);
            this.grpFile.Controls.Add(this.cboFileLogLevel);
            this.grpFile.Controls.Add(this.chkFileEnabled);
            this.grpFile.Location = new System.Drawing.Point(4, 59);
            this.grpFile.Name = "grpFile";
            this.grpFile.Size = new System.Drawing.Size(404, 50);
            this.grpFile.TabIndex = 6;
            this.grpFile.TabStop = false;
            this.grpFile.Text = "*File";
            // 
            // lblFileLogLevel
            // 
            this.lblFileLogLevel.AutoSize = true;
            this.lblFileLogLevel.Location = new System.Drawing.Point(127, 21);
            this.lblFileLogLevel.Name = "lblFileLogLevel";
            this.lblFileLogLevel.Size = new System.Drawing.Size(57, 13);
            this.lblFileLogLevel.TabIndex = 2;
            this.lblFileLogLevel.Text = "*Log level:";
            // 
            // cboFileLogLevel
            // 
            this.cboFileLogLevel.FormattingEnabled = true;
            this.cboFileLogLevel.Items.AddRange(new object[] {
            "All",
            "Error",
            "Debug"});
            this.cboFileLogLevel.Location = new System.Drawing.Point(194, 18);
            this.cboFileLogLevel.Name = "cboFileLogLevel";
            this.cboFileLogLevel.Size = new System.Drawing.Size(204, 21);
            this.cboFileLogLevel.TabIndex = 1;
            // 
            // chkFileEnabled
            // 
            this.chkFileEnabled.AutoSize = true;
            this.chkFileEnabled.Location = new System.Drawing.Point(6, 20);
            this.chkFileEnabled.Name = "chkFileEnabled";
            this.chkFileEnabled.Size = new System.Drawing.Size(69, 17);
            this.chkFileEnabled.TabIndex = 0;
            this.chkFileEnabled.Text = "*Enabled";
            this.chkFileEnabled.UseVisualStyleBackColor = true;
            // 
            // grpConsole
            // 
            this.grpConsole.Controls.Add(this.lblConsoleLevel);
            this.grpConsole.Controls.Add(this.cboConsoleLogLevel);
            this.grpConsole.Controls.Add(this.chkConsoleEnabled);
            this.grpConsole.Location = new System.Drawing.Point(4, 3);
            this.grpConsole.Name = "grpConsole";
            this.grpConsole.Size = new System.Drawing.Size(404, 50);
            this.grpConsole.TabIndex = 5;
            this.grpConsole.TabStop = false;
            this.grpConsole.Text = "*Console";
            // 
            // lblConsoleLevel
            // 
            this.lblConsoleLevel.AutoSize = true;
            this.lblConsoleLevel.Location = new System.Drawing.Point(127, 21);
            this.lblConsoleLevel.Name = "lblConsoleLevel";
            this.lblConsoleLevel.Size = new System.Drawing.Size(57, 13);
            this.lblConsoleLevel.TabIndex = 2;
            this.lblConsoleLevel.Text = "*Log level:";
            // 
            // cboConsoleLogLevel
            // 
            this.cboConsoleLogLevel.FormattingEnabled = true;
            this.cboConsoleLogLevel.Items.AddRange(new object[] {
            "All",
            "Error",
            "Debug"});
            this.cboConsoleLogLevel.Location = new System.Drawing.Point(194, 18);
            this.cboConsoleLogLevel.Name = "cboConsoleLogLevel";
            this.cboConsoleLogLevel.Size = new System.Drawing.Size(204, 21);
            this.cboConsoleLogLevel.TabIndex = 1;
            // 
            // chkConsoleEnabled
            // 
            this.chkConsoleEnabled.AutoSize = true;
            this.chkConsoleEnabled.Location = new System.Drawing.Point(6, 20);
            this.chkConsoleEnabled.Name = "chkConsoleEnabled";
            this.chkConsoleEnabled.Size = new System.Drawing.Size(69, 17);
            this.chkConsoleEnabled.TabIndex = 0;
            this.chkConsoleEnabled.Text = "*Enabled";
            this.chkConsoleEnabled.UseVisualStyleBackColor = true;
            // 
            // LoggingTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpGeneralLoggingOptions);
            this.Controls.Add(this.grpArchive);
            this.Controls.Add(this.grpWindowsEventLog);
            this.Controls.Add(this.grpFile);
            this.Controls.Add(this.grpConsole);
            this.Name = "LoggingTab";
            this.Size = new System.Drawing.Size(412, 358);
            this.grpGeneralLoggingOptions.ResumeLayout(false);
            this.grpGeneralLoggingOptions.PerformLayout();
            this.grpArchive.ResumeLayout(false);
            this.grpArchive.PerformLayout();
            this.grpWindowsEventLog.ResumeLayout(false);
            this.grpWindowsEventLog.PerformLayout();
            this.grpFile.ResumeLayout(false);
            this.grpFile.PerformLayout();
            this.grpConsole.ResumeLayout(false);
            this.grpConsole.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
