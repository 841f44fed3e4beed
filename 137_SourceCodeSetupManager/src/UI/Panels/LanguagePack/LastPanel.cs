/*
 * Final page of the language pack wizard, which reports the outcome and does the closing cleanup.
 * On activation it blocks Back and Cancel and relabels Next as Finish. It also copies the log into
 * the install folder and shows its path with an error, warning or success icon and message.
 * FinishPanel removes registry entries for languages that FirstPanel's shared lists mark as
 * installed but no longer selected. It then rewrites the Start Menu shortcut if any pack is still
 * installed, or else deletes the pack folders and schedules RunOnce commands to remove the rest,
 * and exits. The cleanup and shortcut methods are public and are also called by the console
 * install path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using SourceCode.Licensing.TrialKey;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.SQL;
using SourceCode.Install.Security;
using SourceCode.SetupManager.Common;
using SourceCode.Install.Windows.IIS;
using SourceCode.SetupManager.Properties;
using SourceCode.SetupManager.Panels;
using SourceCode.Install.Windows;
using SourceCode.Install.Package.Components;
using SourceCode.Licensing.KeyManagement;
using SourceCode.Licensing.Manager;
using SourceCode.Install.Windows.ConfigurationElements;

namespace SourceCode.SetupManager.UI.Panels.LanguagePack
{
    public class LastPanel : IntroEndBasePanel
    {
        #region defaults

        /// <summary>
        /// Both paths are read once, when the type is first used, and shared by every instance;
        /// folder is the base for all Start Menu paths below.
        /// </summary>
        public  static string folder = DefaultFolderPaths.GetStartMenuProgramsDir();
        public static string installdir = DefaultFolderPaths.InstallDir;
        #endregion
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private Container components = null;
        private PictureBox pictureBox1;
        private Label lblMessage;

        private Label lblLogHead;
       
        private Label lblLogFile;

        public LastPanel()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

           
           
        }



        /// <summary>
        /// Back and Cancel are disabled and Next becomes the Finish button; button and heading text
        /// are looked up by key through Global.GetString.
        /// </summary>
        protected override void LocalizePanel()
        {
            ((Main)ParentForm).btnBack.enabled = false;
            ((Main)ParentForm).btnCancel.enabled = false;
            ((Main)ParentForm).btnNext.ForeColor = Color.White;
            ((Main)ParentForm).btnNext.enabled= true;
            ((Main) ParentForm).btnNext.Enabled = true;
            ((Main) ParentForm).btnNext.text = Global.GetString("BTN_FINISH");
            lblHeading.Text = Global.GetString("THANKS_HEADING");
            

        }

       
        /// <summary>
        /// Navigation flags are set before the base activation runs; then the buttons are
        /// relabelled and LogInfo fills the result labels.
        /// </summary>
        public override void ActivatePanel()
        {
            //can't navigate back
            ((Main)ParentForm).CanNavigateBack = false;
            //can navigate next
            ((Main)ParentForm).CanNavigateNext = true;
            //no need to continue with back nav events
            ((Main)ParentForm).CancelBackNavEvent = true;

            base.ActivatePanel();

            LocalizePanel();
            LogInfo();
            ((Main)ParentForm).btnNext.enabled = true;
            ((Main)ParentForm).btnNext.Enabled = true;
            

        }

      

       
        /// <summary>
        /// Any exception is logged and the method still returns true; if the exception is thrown
        /// before Application.Exit, the application is not closed here.
        /// </summary>
        public override bool FinishPanel()
        {
           
                try
                {
                //Remove registry Entries
                RegistryCleanup();

                // An empty list means every pack has been removed, which leads to deleting folders
                // and scheduling RunOnce commands instead of creating a shortcut.
                List<string> InstalledLPs = FirstPanel.GetInstalledLanguagePacks();

                    Log.Write("InstalledLanguages count: {0}", InstalledLPs.Count);
                    //Add shortcut
                    if (InstalledLPs.Count > 0)
                    {
                        Log.Write("Creating Start Menu Shortcuts");
                        CreateStartMenuShortcut();
                    }
                    else
                    {
                        Log.Write("All languages have been removed. Performing Cleanup...");
                        FileCleanup();
                        RemoveOnRestart();
                    }

                    Application.Exit();
                }
                catch (Exception ex)
                {
                    Log.Write("Exception occurred whilst trying to close the application..{0}", ex);
                }
           
          
            return true;
        }

        /// <summary>
        /// Makes a new WorkerPanel on each call and passes it the whole list.
        /// </summary>
        private void UninstallEntries(List<string> uninstallList)
        {
            WorkerPanel worker = new WorkerPanel();
            worker.RemoveRegistryKeys(uninstallList);
 
        }

        /// <summary>
        /// Deletion is deferred to the next logon through HKLM RunOnce, which needs administrator
        /// rights; a failed registry write throws to the caller.
        /// </summary>
        public void RemoveOnRestart()
        {
            // Shadows the static installdir and is built by concatenation, so it expects
            // InstallDir to end with a path separator.
            var installdir = DefaultFolderPaths.InstallDir + @"CALRELIO Language Pack Setup\";
            var lanpack = Path.Combine(folder, @"CALRELIO belbera\CALRELIO Language Pack");

            // Creating this child key also creates RunOnce when it is absent, so the OpenSubKey
            // below finds it; the values themselves are written on RunOnce, not on this child.
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce\LanguagePack");
            var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce\",true);
          
            
            // Each value runs cmd with rd /s /q and quotes the path so spaces survive, e.g.
            // cmd.exe /c (rd "<shortcut folder>" /s /q ).
            key.SetValue("RemoveLPAShortcut", @"cmd.exe /c (rd """ + lanpack + @""" /s /q ) ", Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("RemoveLPDir", @"cmd.exe /c (rd """ + installdir + @""" /s /q )", Microsoft.Win32.RegistryValueKind.String);


        }
       

        /// <summary>
        /// A language is uninstalled when it is in InstalledLanguages but not in SelectedLanguages;
        /// languages found only in AllLanguages are left alone.
        /// </summary>
        public void RegistryCleanup()

        {

            Log.Write("Start Language Pack clean up");
            var toRemove = new List<string>();

            foreach (var language in FirstPanel.AllLanguages)
            {
                if (!FirstPanel.SelectedLanguages.Contains(language) && FirstPanel.InstalledLanguages.Contains(language))
                {
                    Log.Write("{0} Uninstalled. Remove entry from SOFTWARE\\Microsoft\\Windows", language);
                    toRemove.Add(language);
                    // toRemove keeps growing and is passed in full on every match, so if A and B
                    // are both removed the calls receive [A] and then [A, B].
                    UninstallEntries(toRemove);

                }
            }
        }


        /// <summary>
        /// Each folder is handled in its own try, so a missing or locked folder only logs a warning
        /// and the remaining folders are still tried.
        /// </summary>
        public void FileCleanup()
        {

            var k2dir = Path.Combine(installdir, @"CALRELIO Language Pack");
            var setupDir = Path.Combine(installdir, @"CALRELIO Language Pack Setup");
            var shortcutdir = Path.Combine(folder, @"CALRELIO belbera\CALRELIO Language Pack");
            Log.Write("ShortCut Directory: {0}", shortcutdir);
            List<string> dirOfInterest = new List<string>
            {
                setupDir, shortcutdir,k2dir
            };

            foreach (string dir in dirOfInterest)
            {
                try
                {
                    if (Directory.Exists(dir))
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(dir);

                        // Attributes are reset to Normal on the folder and everything beneath it,
                        // because Delete(true) fails on read-only entries.
                        dirInfo.Attributes = FileAttributes.Normal;
                        foreach (System.IO.FileSystemInfo fsi in dirInfo.GetFileSystemInfos("*", SearchOption.AllDirectories))
                        {
                            fsi.Attributes = FileAttributes.Normal;
                        }
                        Log.Write("Deleting Directory {0}:", dirInfo);
                        dirInfo.Delete(true);
                    }
                }

                catch (Exception e)
                {
                    Log.WriteWarning("Couldnt remove entries after full uninstall. Exception occurred {0}", e);
                }
            }
        }


        public void CreateStartMenuShortcut()
        {
            // Under "CALRELIO", whereas FileCleanup and RemoveOnRestart target "CALRELIO
            // belbera", so this shortcut is not removed by them.
            string exe = Path.Combine(folder, @"CALRELIO\CALRELIO Language Pack\CALRELIO Language Pack Setup Manager.lnk");

            //rewrite shortcut    
            if (File.Exists(exe))
                File.Delete(exe);
            // The shortcut targets Setup.exe under the install folder and takes its icon from the
            // current working directory at the time of the call.
            WSHFunctions.CreateShortcut(exe, Path.Combine(installdir, @"CALRELIO Language Pack Setup\\Setup.exe"), Environment.CurrentDirectory + @"\Configuration.ico");

        }

	
        /// <summary>
        /// The log is copied into the setup's Log folder; the copy is shown if it exists, otherwise
        /// the original trace file. Errors while choosing the path are ignored, leaving
        /// FinalDestination as last set.
        /// </summary>
        private void LogInfo()
        {
            string logFilesDir = Path.Combine(DefaultFolderPaths.InstallDir, @"CALRELIO Language Pack Setup\Log");
            Log.CopyLog(logFilesDir);

            try
            {
                // Fall back to the original trace file when the copied one is missing
                Log.FinalDestination = Path.Combine(logFilesDir, Log.Logger.TraceFileName);
                if (!File.Exists(Log.FinalDestination))
                {
                    Log.FinalDestination = Log.Logger.TraceFile;
                }
            }
            catch
            {
            }

          
            lblLogHead.Text = Global.GetString("PROGRESS_CONFIG_MSG");
            lblLogFile.Text = Log.FinalDestination;
            lblLogFile.ForeColor = Color.FromArgb(0, 113, 198);
            lblLogFile.Cursor = Cursors.Hand;
            lblLogFile.Font = new System.Drawing.Font(lblLogFile.Font.FontFamily, lblLogFile.Font.Size, FontStyle.Underline);
            lblLogFile.MouseClick += new MouseEventHandler(FinishedPanel.TraceFileLinkClick);
            // Errors take precedence over warnings; only the error and success branches set the
            // message colour, so a warning keeps the designer colour.
            if (Log.HasLoggedError || Log.HasLoggedError)
            {

                pictureBox1.Image = Resources.Error16;
                lblMessage.ForeColor = Color.Red;
                lblMessage.Text = Global.GetString("PROGRESS_CONFIG_COMPLETED_ERRORS");
 
            }
            // Verify success and show warning.
            else if (Log.HasLoggedWarning || Log.HasLoggedWarning)
            {

                pictureBox1.Image = Resources.Warning16;
                lblMessage.Text = Global.GetString("PROGRESS_SETUP_COMPLETED_WARNING");
            }
            else
            {
                pictureBox1.Image = Resources.approve24x24;
                lblMessage.Text = Global.GetString("PROGRESS_CONFIG_COMPLETED_SUCCESSFULLY");
                lblMessage.ForeColor = Color.Black;

            }
      

        }
        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // When disposing is true, only the designer container is disposed here; the child
            // controls are disposed by the base class.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        /// <summary>
        /// Fixes the panel at 554 by 376 with no autoscaling. Each SetChildIndex(…, 0) moves a
        /// control to the front, so lblLogFile, set last, ends up on top.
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
