/*
 * Shows the final wizard screen and carries out the language pack's end-of-setup cleanup. On
 * activation it disables Back and Cancel, turns Next into Finish, copies the trace log into the
 * setup folder and reports success, warnings or errors with a link to the log. On Finish it passes
 * languages that are installed but no longer selected to WorkerPanel for registry key removal. If
 * any language is still installed, it then recreates the Start menu shortcut. Otherwise it deletes
 * the setup, Start menu and install folders and queues run-once commands for the folders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Windows;
using SourceCode.SetupManager.Panels;
using Panel = SourceCode.SetupManager.Panels.Panel;

namespace SourceCode.SetupManager.UI.Panels.Simple
{
    public class LastPanel : IntroEndBasePanel
    {
        private const string location = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        private const string altLocation = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        private IContainer components;
        private PictureBox pictureBox1;
        


        /// <summary>
        /// These are static and set once when the type is first used; the cleanup, run-once and
        /// shortcut methods build their paths from them.
        /// </summary>
        public static string folder = DefaultFolderPaths.GetStartMenuProgramsDir();
        public static string installdir = DefaultFolderPaths.InstallDir;
        /// <summary>
        /// FinishPanel reads isLanguagesInstalled from this instance, while registryCleanup builds
        /// its own FirstPanel.
        /// </summary>
        private FirstPanel firstPanel = new FirstPanel();
        private WorkerPanel workerPanel = new WorkerPanel();
		private Label lblMessage;
		private Label lblLogHead;
		private Label lblLogFile;

        public LastPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The panel must be hosted in a Main form, since every cast result is used without a null
        /// check.
        /// </summary>
        protected override void LocalizePanel()
        {
            (ParentForm as Main).btnBack.enabled = false;
            (ParentForm as Main).btnCancel.enabled = false;

            (ParentForm as Main).btnNext.ForeColor = Color.White;
            (ParentForm as Main).btnNext.enabled = true;
            (ParentForm as Main).btnNext.Enabled = true;
            (ParentForm as Main).btnNext.text = Global.GetString("BTN_FINISH");

            lblHeading.Text = Global.GetString("THANKS_HEADING");
        }

        /// <summary>
        /// The navigation flags are set before the base activation, and Next is enabled again at
        /// the end, so it stays enabled whatever the base call, LocalizePanel or LogInfo left.
        /// </summary>
        public override void ActivatePanel()
        {
            (ParentForm as Main).CanNavigateBack = false;
            (ParentForm as Main).CanNavigateNext = true;
            (ParentForm as Main).CancelBackNavEvent = true;

            base.ActivatePanel();
            LocalizePanel();
            LogInfo();

            (ParentForm as Main).btnNext.enabled = true;
            (ParentForm as Main).btnNext.Enabled = true;

        }

        /// <summary>
        /// Cleanup and exit share one try, so an exception in any step skips Application.Exit and
        /// is only traced; true is returned either way.
        /// </summary>
        public override bool FinishPanel()
        {
            try
            {
                registryCleanup();

                SC_Trace.Write("InstalledLanguages count: {0}", firstPanel.isLanguagesInstalled.Count);
                if (firstPanel.isLanguagesInstalled.Count > 0)
                {
                    SC_Trace.Write("Creating Start Menu Shortcuts");
                    CreateStartMenuShortcut();
                }
                else
                {
                    SC_Trace.Write("All languages have been removed. Performing Cleanup...");
                    fileCleanup();
                    RemoveOnRestart();
                }
                Application.Exit();

            }
            catch (Exception ex)
            {
                SC_Trace.Write("Exception occurred whilst trying to close the application..{0}", ex);
            }
            return true;
        }

        private void UninstallEntries(List<string> uninstallList)
        {
            WorkerPanel workerPanel = new WorkerPanel();
            workerPanel.RemoveRegistryKeys(uninstallList);
        }

        public void RemoveOnRestart()
        {
            // The local folder hides the static field of the same name, so the Start menu path
            // below is read through LastPanel.folder.
            var folder = DefaultFolderPaths.InstallDir + @"CALRELIO Language Pack Setup\";
            var cachefolder = Path.Combine(LastPanel.folder, @"CALRELIO belbera\CALRELIO Language Pack");

            // This creates an empty LanguagePack subkey under RunOnce, and the using block closes
            // its handle at once.
            using (var regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce\LanguagePack"))
            {

            }

            // Windows runs each RunOnce value once at the next logon and removes it; each value
            // here runs rd /s /q on a quoted folder, which deletes it and its contents without
            // asking.
            RegistryKey runonce = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce\", true);
            runonce.SetValue("RemoveLPAShortcut",
                "cmd.exe /c (rd \"" + cachefolder + "\" /s /q ) ",
                RegistryValueKind.String);
            runonce.SetValue("RemoveLPDir",
                "cmd.exe /c (rd \"" + folder + "\" /s /q )",
                RegistryValueKind.String);
        }

        /// <summary>
        /// For example, with AllLanguages {A, B, C}, SelectedLanguages {B} and InstalledLanguages
        /// {A, B, C}, the loop passes [A] and then [A, C] to UninstallEntries, so the list grows
        /// and earlier entries are passed again.
        /// </summary>
        public void registryCleanup()
        {
            SC_Trace.Write("Start Language Pack clean up");
            FirstPanel firstPanel = new FirstPanel();
            var uninstallList = new List<string>();

            foreach (var lang in firstPanel.AllLanguages)
            {

                if (!firstPanel.SelectedLanguages.Contains(lang) && firstPanel.InstalledLanguages.Contains(lang))
                {
                    SC_Trace.Write(@"{0} Uninstalled. Remove entry from SOFTWARE\Microsoft\Windows", lang);
                    uninstallList.Add(lang);
                    UninstallEntries(uninstallList);
                }
            }
        }

        public void fileCleanup()
        {
            // Each folder is checked for existence first, so missing folders are skipped. A
            // failure on one folder logs a warning and the loop goes on to the next.
            var setupDir = Path.Combine(installdir, @"CALRELIO Language Pack");
            // The folders are deleted in the order they are added: the Setup folder, the Start
            // menu folder, then the language pack folder.
            var uninstallDir = Path.Combine(installdir, @"CALRELIO Language Pack Setup");
            var shortcutDir = Path.Combine(folder, @"CALRELIO belbera\CALRELIO Language Pack");

            SC_Trace.Write("ShortCut Directory: {0}", shortcutDir);
            var files = new List<string>();
            files.Add(uninstallDir);
            files.Add(shortcutDir);
            files.Add(setupDir);
            foreach (string file in files)
            {
                try
                {
                    if (Directory.Exists(file))
                    {
                        var setupFiles = new DirectoryInfo(file);
                        // Attributes on the folder and everything under it are set to Normal
                        // first, because a recursive delete fails on read-only entries.
                        setupFiles.Attributes = FileAttributes.Normal;
                        foreach (var f in setupFiles.GetFileSystemInfos("*", SearchOption.AllDirectories))
                            f.Attributes = FileAttributes.Normal;

                        SC_Trace.Write("Deleting Directory {0}:", setupFiles);
                        setupFiles.Delete(true);
                    }
                }
                catch (Exception ex)
                {
                    SC_Trace.WriteWarning("Couldnt remove entries after full uninstall. Exception occurred {0}", ex);
                }
            }
        }

        /// <summary>
        /// Returns the text between the first "(" and the last ")", so "Name (Inner)" gives
        /// "Inner". A string with no "(", or with "(" at the very start, comes back unchanged, and
        /// a "(" with no later ")" makes Substring throw.
        /// </summary>
        private string getLanguageName(string s)
        {
            int indexOfParanthesis = s.IndexOf("(");
            int indexOfCloseParanthesis = s.LastIndexOf(")");

            if (indexOfParanthesis > 0)
            {
                s = s.Substring(indexOfParanthesis + 1, indexOfCloseParanthesis - indexOfParanthesis - 1);
            }

            return s;
        }

        public void CreateStartMenuShortcut()
        {
            // Any existing shortcut is deleted first. The new one points at Setup.exe under the
            // install folder and takes its icon from the current working directory.
            var shortcutPath = Path.Combine(folder, @"CALRELIO belbera\CALRELIO Language Pack\CALRELIO Language Pack Setup Manager.lnk");
			if (File.Exists(shortcutPath))
				File.Delete(shortcutPath);

            WSHFunctions.CreateShortcut(shortcutPath,
                Path.Combine(installdir, @"CALRELIO Language Pack Setup\\Setup.exe"), System.Environment.CurrentDirectory + @"\Configuration.ico");
        }

        private void LogInfo()
        {
            // The trace log is copied into the setup folder's Log directory before the displayed
            // path is worked out.
            SC_Trace.CopyLog(Path.Combine(DefaultFolderPaths.InstallDir, @"CALRELIO Language Pack Setup\Log"));

            string traceFilePath = "";
			try
			{
				// The trace file in the product log directory is used if it exists, otherwise
				// SC_Trace.TraceFile; an exception while building the path leaves it empty.
				traceFilePath = Path.Combine(Global.ProductConfig.LogDirectory, SC_Trace.TraceFileName);
				if (!File.Exists(traceFilePath))
					traceFilePath = SC_Trace.TraceFile;
			}
			catch
			{
			}

			lblLogHead.Text = Global.GetString("PROGRESS_CONFIG_MSG");
			lblLogFile.Text = traceFilePath;
			lblLogFile.ForeColor = Color.FromArgb(0,113,198);
			lblLogFile.Cursor = Cursors.Hand;       
			lblLogFile.Font = new Font(lblLogFile.Font.FontFamily, lblLogFile.Font.Size, System.Drawing.FontStyle.Underline);
			FinishedPanel fpanel = new FinishedPanel();
			// The path label is styled as a blue underlined link, and clicks go to
			// TraceFileLinkClick on a new FinishedPanel instance.
			lblLogFile.MouseClick += new MouseEventHandler(fpanel.TraceFileLinkClick);

            // Errors outrank warnings, and either log can raise them. The warning branch keeps
            // lblMessage's current color, which starts as the designer blue.
            if (SC_Trace.HasLoggedError || Log.HasLoggedError)
            {
                pictureBox1.Image = global::SourceCode.SetupManager.Properties.Resources.Error16;
				lblMessage.ForeColor = Color.Red;
                lblMessage.Text = Global.GetString("PROGRESS_CONFIG_COMPLETED_ERRORS");
            }
            else if (SC_Trace.HasLoggedWarning || Log.HasLoggedWarning)
            {
                pictureBox1.Image = global::SourceCode.SetupManager.Properties.Resources.Warning16;
                lblMessage.Text = Global.GetString("PROGRESS_SETUP_COMPLETED_WARNING");
            }
            else
            {
                pictureBox1.Image = global::SourceCode.SetupManager.Properties.Resources.approve24x24;
				lblMessage.Text = Global.GetString("PROGRESS_CONFIG_COMPLETED_SUCCESSFULLY");
				lblMessage.ForeColor = Color.Black;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lblMessage = new System.Windows.Forms.Label();
			this.lblLogHead = new System.Windows.Forms.Label();
			this.lblLogFile = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// lblHeading
			// 
			this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F);
			this.lblHeading.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(106)))), ((int)(((byte)(113)))));
			this.lblHeading.Location = new System.Drawing.Point(21, 23);
			this.lblHeading.Size = new System.Drawing.Size(149, 25);
			this.lblHeading.Text = "CALRELIO belbera";
			// 
			// pictureBox1
			// 
			this.pictureBox1.ErrorImage = global::SourceCode.SetupManager.Properties.Resources.Error16;
			this.pictureBox1.Image = global::SourceCode.SetupManager.Properties.Resources.Error16;
			this.pictureBox1.InitialImage = global::SourceCode.SetupManager.Properties.Resources.errors;
			this.pictureBox1.Location = new System.Drawing.Point(26, 70);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(19, 19);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 26;
			this.pictureBox1.TabStop = false;
			// 
			// lblMessage
			// 
			this.lblMessage.AutoSize = true;
			this.lblMessage.BackColor = System.Drawing.Color.Transparent;
			this.lblMessage.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblMessage.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(113)))), ((int)(((byte)(198)))));
			this.lblMessage.Location = new System.Drawing.Point(48, 70);
			this.lblMessage.MaximumSize = new System.Drawing.Size(490, 35);
			this.lblMessage.MinimumSize = new System.Drawing.Size(490, 35);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(490, 35);
			this.lblMessage.TabIndex = 27;
			this.lblMessage.Text = "Panel message";
			// 
			// lblLogHead
			// 
			this.lblLogHead.AutoSize = true;
			this.lblLogHead.Location = new System.Drawing.Point(23, 105);
			this.lblLogHead.Name = "lblLogHead";
			this.lblLogHead.Size = new System.Drawing.Size(0, 17);
			this.lblLogHead.TabIndex = 28;
			// 
			// lblLogFile
			// 
			this.lblLogFile.AutoSize = true;
			this.lblLogFile.Location = new System.Drawing.Point(23, 131);
			this.lblLogFile.MaximumSize = new System.Drawing.Size(500, 70);
			this.lblLogFile.MinimumSize = new System.Drawing.Size(500, 70);
			this.lblLogFile.Name = "lblLogFile";
			this.lblLogFile.Size = new System.Drawing.Size(500, 70);
			this.lblLogFile.TabIndex = 29;
			// 
			// LastPanel
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
			this.Controls.Add(this.lblLogFile);
			this.Controls.Add(this.lblLogHead);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.pictureBox1);
			this.MaximumSize = new System.Drawing.Size(554, 376);
			this.MinimumSize = new System.Drawing.Size(554, 376);
			this.Name = "LastPanel";
			this.Size = new System.Drawing.Size(554, 376);
			this.Controls.SetChildIndex(this.lblHeading, 0);
			this.Controls.SetChildIndex(this.lblInfo, 0);
			this.Controls.SetChildIndex(this.pictureBox1, 0);
			this.Controls.SetChildIndex(this.lblMessage, 0);
			this.Controls.SetChildIndex(this.lblLogHead, 0);
			this.Controls.SetChildIndex(this.lblLogFile, 0);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion
    }
}
