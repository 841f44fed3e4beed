/*
 * Holds installer-wide state and helpers in static members shared by the setup screens: install
 * flags and paths, a busy popup, message boxes, help, registry edits, process checks and
 * post-removal config edits. ShowBusy builds the StartUp3 popup and runs it on its own thread,
 * centered over the caller's form, and StopBusy closes it; both decide what to do from
 * BusyPopupShowing and the shared start field. DeleteFolderStructure writes a Z.Bat cleanup script
 * and registers it under RunOnce, and RunFolderCleanup later runs or discards it.
 * StopRunningProcesses ends server and devenv processes and reports survivors, while AfterRemove
 * applies the edits listed in Product.Config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Microsoft.Win32;

using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;

namespace SourceCode.SetupManager
{
    /// <summary>
    /// All members are static, so every screen reads and writes the same values for the life of the
    /// process.
    /// </summary>
    class Global_Setup
    {
        #region Variable Declaration

        /// <summary>
        /// Written by ShowBusy on the calling thread just before the popup thread starts, and read
        /// by launchStartup to center the popup; only the latest parent is kept.
        /// </summary>
        private static Form _currentParentForm;

        //Singleton form loader
        public static SysInfo SystemInfo = null;
        public static List<string> InstalledComponents = new List<string>();

        /// <summary>
        /// The popup form shared by ShowBusy and StopBusy. ShowBusy puts a new StartUp3 here each
        /// time a popup opens, and between popups the field still holds the last form.
        /// </summary>
        public static StartUp3 start = new StartUp3();

        public static string sLanguage = "International English";
        public static string sLanguageCode = "1033";

        public static string sWelcomeMessage = "Welcome to the K2 belbera Installation Manager.";

        public enum HelpTopic
        {
            K2_BELBERA_WELCOME_SCREEN = 201,
            EULA = 202,
            INSTALLATION_LOCATION_ACCESSIBILITY = 203,
            K2_CHOOSE_COMPONENTS = 204,
            INSTALLATION_DEPENDENCIES = 205,
            INSTALL_SELECTED_COMPONENTS = 206,
            INSTALLATION_PROGRESS = 206,
            INSTALLATION_COMPLETE = 207
        }

        public static ArrayList aConfigs = new ArrayList();  //Setup Components: Redist, K2 Config, K2 Server, MelneLin, BeltaTia Manager, 
                                                            //K2 Add-Ins ect
        public static ArrayList aVars = new ArrayList(); // Config vars Install, DNS, domain, account, password ect
        public static ArrayList aFilePaths = new ArrayList(); // Installation Progress array - Used to display the files installed and associated logging
        public static ArrayList aConfigVariables = new ArrayList(); // Config_Builder vars
        public static ArrayList aHotfixFlags = new ArrayList(); //Installation Progress array of files identified as hotfixes and value of installation NewerHotfixRegFlag
        public static ArrayList aFlags = new ArrayList(); // Config action flags

        public static bool bAgree = false; // Has the EULA been agreed too?
        public static bool bSP = false; // Were all the pre-reqs confirmed OK?
        public static bool bComponents = false; //Were components selected by the user
        public static bool bVSInstalled = false; //Was Visual Studio Installed before K2
        public static bool bRemove = false; // Are we removing K2?
        public static bool bModify = false; // Are we going to be modifing K2 - reconfiguring the K2?
        public static bool bRepair = false; // Are we going to repairing K2?
        public static bool bErrors = false; // Flag to indicate if errors where encountered during install
        public static bool bLog = true; //Log the screen progress
        public static bool bShowPath = true; //Was a new install path selected?

        public static bool bAlowModify = false;
        public static bool bAlowUpdate = false;
        public static bool bRestart = false;
        public static bool bFixMachineConfig = false;
        
        public static string sPathToConfigFile = "";
        public static string sConfigFolder = "";
        public static string sConfigApp = "";
        public static string sConfigComp = "";
        public static string sConfigDir = "";
        public static string sBatchFile = "";
        public static string sUnBatchFile = "";
        public static string sReBatchFile = "";
        public static string sVS10DIR = "";
        public static string sVS11DIR = "";
        public static string sVS12DIR = "";
        public static string sVS15DIR = "";
        public static string sWaitTitle = "";
        public static string sWaitMsg = "";
        public static int iErrorLevel = 2; //Default Error level, Medium
        public static int iUILevel = 3; //Default UI Level, Full UI
        public static bool bUsePreDefinedParams = false; //Should we use the pre-defined parameters selected during the -record video session
        public static bool bShowingWait = false;
        public static Form fParent = new Form();
        /// <summary>
        /// True from the moment ShowBusy starts opening the popup until StopBusy closes it or a
        /// retry gives up. While it is set ShowBusy only updates text, and while it is clear
        /// StopBusy only clears it again.
        /// </summary>
        public static bool BusyPopupShowing = false;
        //Help File Strings
        public static string sConfig = "Configuration\\" + Global.ProductConfig.Name + " Configuration Manager.exe";
        /// <summary>
        /// The Program Files folder of the running process joined with the product name, for
        /// example C:\Program Files\Foo for a product named Foo.
        /// </summary>
        public static string sPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Global.ProductConfig.Name);
        public static string sUsers = "1";
        #endregion

        //Show busy cursor- flags it to the form
        public static void ShowBusy(System.Windows.Forms.Form parentForm, bool showWheel = false)
        {
            // Passes an empty title and message, so a new popup shows the WELCOME_MSG1 text and a
            // popup that is already open keeps its current text.
            ShowBusy(parentForm, "", "", showWheel);
        }

        //Show busy cursor- flags it to the form
        public static void ShowBusy(System.Windows.Forms.Form parentForm, string title, string message, bool showWheel, int retryCount = 0)
        {
            // Any exception, including one from Invoke or from starting the thread, lands in the
            // catch below and repeats the whole call with the same arguments.
            try
            {
                // Without the wheel only the parent's cursor changes; the popup and
                // BusyPopupShowing are left alone.
                if (showWheel)
                {
                    // An open popup is reused: a non-empty message replaces its text and an empty
                    // one leaves it as it is, so repeated calls do not stack popups.
                    if (BusyPopupShowing)
                    {
                        //Update the content of the busy cursor
                        if (!string.IsNullOrEmpty(message))
                        {
                            // The popup belongs to its own thread, so text changes are posted
                            // there with BeginInvoke, which returns without waiting.
                            if (start.InvokeRequired)
                            {
                                start.BeginInvoke(new Action(() => {
                                    start.Text = message;
                                }));
                            }
                            else
                            {
                                start.Text = message;
                            }
                        }
                    }
                    else
                    {
                        // Set before any form exists, so a second ShowBusy arriving in the
                        // meantime takes the update branch instead of opening another popup.
                        BusyPopupShowing = true;
                        // When start has a handle on another thread, the call is repeated on that
                        // thread with Invoke, which waits. Because the flag is already set, that
                        // repeated call takes the text-update branch.
                        if (start.InvokeRequired)
                        {
                            startDeligate X = new startDeligate(ShowBusy);
                            start.Invoke(X, new object[] { parentForm, title, message, showWheel, retryCount });
                            //Set as working cursor
                            SetCursor(parentForm, Cursors.WaitCursor);
                        }
                        else
                        {
                            // Stored before the thread starts, because launchStartup reads it to
                            // compute the popup position.
                            _currentParentForm = parentForm;
                            //Set as working cursor
                            SetCursor(parentForm, Cursors.WaitCursor);

                            // A new form is made for each popup, and its text is set here before
                            // the popup thread shows it.
                            start = new StartUp3();
                            start.Text = string.IsNullOrEmpty(message) ? Global.GetString("WELCOME_MSG1") : message;

                            // The thread runs launchStartup, which blocks in Application.Run until
                            // the popup closes, so the thread lives as long as the popup. As a
                            // foreground thread it also keeps the process alive while the popup is
                            // open.
                            Thread thread = new Thread(new ThreadStart(launchStartup));
                            thread.Start();
                            // Pauses the caller for half a second so the popup thread can start
                            // showing the form before the caller continues.
                            Thread.Sleep(500);
                        }
                    }
                }
                else
                {
                    //Set as working cursor
                    SetCursor(parentForm, Cursors.WaitCursor);
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Exception occurred while trying to show spinner: {0}", ex.ToString());

                // This branch ends the chain. Starting from 0, the retries carry the counts 1
                // through 4, each after a one-second sleep, so there are at most five attempts in
                // all.
                if (retryCount > 3)
                {
                    SC_Trace.Write("Max retry reached.");
                    // Clearing the flag lets the next ShowBusy try to open a new popup instead of
                    // treating the failed one as open.
                    BusyPopupShowing = false;
                }
                else
                {
                    retryCount++;
                    SC_Trace.Write("Retry: {0}", retryCount);
                    Thread.Sleep(1000);
                    // The retry is a recursive call, so a retry that fails again goes one level
                    // deeper.
                    ShowBusy(parentForm, title, message, showWheel, retryCount);
                }
            }
        }

        //Stop the busy wheel
        public static void StopBusy(Form parentForm, int retryCount = 0)
        {
            try
            {
                // Acts only when a popup is recorded as open; otherwise it just clears the flag,
                // so a second StopBusy changes nothing else.
                if (BusyPopupShowing)
                {
                    // Closing must run on the popup's own thread, so StopBusy is repeated there
                    // with Invoke. The flag is still set during that call, so it takes the closing
                    // branch, and the flag and cursor are reset here afterwards.
                    if (start.InvokeRequired)
                    {
                        stopDeligate X = new stopDeligate(StopBusy);
                        start.Invoke(X, new object[] { parentForm, retryCount });
                        //Clear wait cursor
                        BusyPopupShowing = false;
                        SetCursor(parentForm, Cursors.Default);
                    }
                    else
                    {
                        // Loaded is set before closing. Closing ends Application.Run on the popup
                        // thread, which lets that thread finish.
                        start.Loaded = true;
                        start.SendToBack();
                        start.Close();
                        //Clear wait cursor
                        BusyPopupShowing = false;
                        SetCursor(parentForm, Cursors.Default);
                    }
                }
                else
                {
                    BusyPopupShowing = false;
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Exception occurred while trying to stop spinner: {0}", ex.ToString());

                // Same retry limit as ShowBusy: at most four retries, one second apart, before it
                // gives up and clears the flag.
                if (retryCount > 3)
                {
                    SC_Trace.Write("Max retry reached.");
                    BusyPopupShowing = false;
                }
                else
                {
                    retryCount++;
                    SC_Trace.Write("Retry: {0}", retryCount);
                    Thread.Sleep(1000);
                    StopBusy(parentForm, retryCount);
                }
            }
        }

        #region ThreadSafe Delegates        

        /// <summary>
        /// These signatures match ShowBusy's five-parameter overload and StopBusy, so both methods
        /// can be passed to Control.Invoke with an object array of their arguments.
        /// </summary>
        private delegate void startDeligate(Form fCurrentForm, string sTitle, string sMsg, bool bShowWheel, int retryCount);
        private delegate void stopDeligate(Form fCurrentForm, int retryCount);
        #endregion

        private static void SetCursor(Form parentForm, Cursor cursor)
        {
            // Cursor changes are posted to the parent's thread when the call comes from elsewhere.
            // BeginInvoke does not wait, so the cursor may change after this method returns.
            if (parentForm.InvokeRequired)
            {
                parentForm.BeginInvoke(new Action(() =>
                {
                    parentForm.Cursor = cursor;
                }));
            }
            else
            {
                parentForm.Cursor = cursor;
            }
        }

        private static void launchStartup()
        {
            // Centers the popup on the parent. For example, a parent with Top 100 and Height 600
            // and a popup of Height 200 gives Top 100 + (600 - 200) / 2 = 300; Left is found the
            // same way from the widths.
            var top = _currentParentForm.Top + (_currentParentForm.Height - start.Height) / 2;
            var left = _currentParentForm.Left + (_currentParentForm.Width - start.Width) / 2;

            start.Top = top;
            start.Left = left;
            // Starts a message loop on this thread with start as its main form. It returns only
            // when the popup closes, which StopBusy triggers.
            Application.Run(start);
        }

        public static string GetHeading(string title, MsgBoxType msgBoxType)
        {
            // A title that is empty or only whitespace is replaced by the localized heading for
            // Failure, Question, Success or Warning. Any other type, such as Info, falls through
            // and returns the title unchanged. A null title throws on Trim.
            if (title.Trim().Equals(string.Empty))
            {
                switch (msgBoxType)
                {
                    case MsgBoxType.Failure:
                        return Global.Language.GetVariable("MSGBOX_FAILURE");
                    case MsgBoxType.Question:
                        return Global.Language.GetVariable("MSGBOX_QUESTION");
                    case MsgBoxType.Success:
                        return Global.Language.GetVariable("MSGBOX_SUCCESS");
                    case MsgBoxType.Warning:
                        return Global.Language.GetVariable("MSGBOX_WARNING");
                }
            }

            return title;
        }

        public static DialogResult MsgBox(Form fParent, string sMessage)
        {
            // Shorthand for an OK-only box with an empty title, so the heading becomes the
            // localized warning text.
            return MsgBox(fParent, sMessage, "", MessageBoxButtons.OK);
        }

        public static DialogResult MsgBox(Form fParent, string sMessage, string sTitle, MessageBoxButtons mOpts)
        {
            MsgBox fMsgBox = new MsgBox();

            //Set values form parent form.
            fMsgBox.Top = fParent.Top + (fParent.Height - fMsgBox.Height) / 2;
            // Centers the box on the passed form, which hides the static fParent field. For
            // example, a parent with Left 200 and Width 800 and a box of Width 400 gives Left 400.
            fMsgBox.Left = fParent.Left + (fParent.Width - fMsgBox.Width) / 2;

            // OK shows only the OK button, with the warning image and warning heading. Every other
            // button set, such as YesNo or OKCancel, hides OK and shows Yes and No with the
            // question image.
            if (mOpts == MessageBoxButtons.OK)
            {
                fMsgBox.btnYes.Visible = false;
                fMsgBox.btnNo.Visible = false;
                fMsgBox.pbImage.Image = Properties.Resources.Warning64x64;
                sTitle = GetHeading(sTitle, MsgBoxType.Warning);
            }
            else
            {
                fMsgBox.btnOKl.Visible = false;
                fMsgBox.pbImage.Image = Properties.Resources.InfoQuestion64;
                sTitle = GetHeading(sTitle, MsgBoxType.Question);
            }

            fMsgBox.lblMessage.Text = sMessage;
            fMsgBox.lblTitle.Text = sTitle;
            // Of the two overloads, only this one sets TopMost, so this box stays above windows
            // that are not topmost.
            fMsgBox.TopMost = true;
            fMsgBox.BringToFront();

            // ShowDialog blocks until the box closes, and the result is read before Dispose frees
            // the form.
            DialogResult dr = fMsgBox.ShowDialog();

            fMsgBox.Dispose();

            return dr;
        }

        public static DialogResult MsgBox(Form fParent, string sMessage, string sTitle, MessageBoxButtons mOpts, Image iPic)
        {
            MsgBox fMsgBox = new MsgBox();

            //Set values form parent form.
            fMsgBox.Top = fParent.Top + (fParent.Height - fMsgBox.Height) / 2;
            fMsgBox.Left = fParent.Left + (fParent.Width - fMsgBox.Width) / 2;

            // Same layout as the overload above, but the caller's image is always used. An OK box
            // asks for the Info heading, which GetHeading does not map, so an empty title stays
            // empty.
            if (mOpts == MessageBoxButtons.OK)
            {
                fMsgBox.btnYes.Visible = false;
                fMsgBox.btnNo.Visible = false;
                sTitle = GetHeading(sTitle, MsgBoxType.Info);
            }
            else
            {
                fMsgBox.btnOKl.Visible = false;
                sTitle = GetHeading(sTitle, MsgBoxType.Question);
            }

            fMsgBox.pbImage.Image = iPic;
            fMsgBox.lblMessage.Text = sMessage;
            fMsgBox.lblTitle.Text = sTitle;

            DialogResult dr = fMsgBox.ShowDialog();

            fMsgBox.Dispose();

            return dr;
        }

        public static void ShowHelp(Control c, string sIndex, string sSearchItem)
        {
            // The help file name comes from the language table and is resolved against the current
            // directory, so the file that opens depends on the working directory at the time of
            // the call.
            string sHelpFile = Path.Combine(Environment.CurrentDirectory, Global.Language.GetVariable("HELP_FILE"));
            Help.ShowHelp(c, sHelpFile, HelpNavigator.Index, sSearchItem);
            // Two calls run in order: first an index search for sSearchItem, then a jump to the
            // topic id given as text in sIndex.
            Help.ShowHelp(c, sHelpFile, HelpNavigator.TopicId, sIndex);
        }

        public static int ReSizeControl(Control c, int iPadding, int iMinWidth)
        {
            // The result is clamped to the range iMinWidth to 150, and 150 wins when iMinWidth is
            // larger. For example, text measuring 90.4 pixels with padding 10 gives 100, which
            // stays 100 with iMinWidth 75, while a result of 180 is cut to 150.
            int iMaxWidth = 150;
            int iRetWidth = 23;

            try
            {
                // Measures with a Graphics made from the control's BackgroundImage. A control with
                // no background image throws here, and the catch keeps its current width instead.
                iRetWidth = Convert.ToInt32(Graphics.FromImage(c.BackgroundImage).MeasureString(c.Text, c.Font).Width) + iPadding;
            }
            catch
            {
                iRetWidth = c.Width;
            }

            if (iRetWidth < iMinWidth)
            {
                iRetWidth = iMinWidth;
            }

            if (iRetWidth > iMaxWidth)
            {
                iRetWidth = iMaxWidth;
            }

            return iRetWidth;
        }

        public static void DeleteFolderStructure(string[] sFolderStructures)
        {
            // Setups whose directory contains Control Pack get no cleanup script at all.
            if (Global.ProductConfig.SetupDir.Contains("Control Pack"))
            {
                return;
            }

            int iCount = 0;
            // sFolderStructures must hold at least one entry, and the first must be an existing
            // folder. Both are used before the try, so an empty array or a missing folder throws
            // to the caller.
            string sMainDir = sFolderStructures[0];
            string[] sSubDirs = Directory.GetDirectories(sMainDir);
            ArrayList aDelete = new ArrayList();

            // Each licence branch replaces the subfolder scan with a fixed list and a fixed
            // iCount, and empties sFolderStructures so that it adds no extra rd lines.
            if (Global.ProductConfig.LicenseType.Equals(LicenseType.Developer.GetStringValue()))
            {
                aDelete.Add(Global.ProductConfig.SetupDir);
                iCount = 1;
                sFolderStructures = new string[0];
            }
            else if (Global.ProductConfig.LicenseType.Equals(LicenseType.SmartforcesDesigner.GetStringValue()))
            {
                aDelete.Add(Path.Combine(Global.ProductConfig.InstallDir, "BeltaTia"));
                aDelete.Add(Path.Combine(Global.ProductConfig.InstallDir, "SmartForms Runtime"));
                aDelete.Add(Path.Combine(Global.ProductConfig.InstallDir, "K2 smartforms Designer"));
                aDelete.Add(Path.Combine(Global.ProductConfig.InstallDir, "K2 smartforms Runtime"));
                aDelete.Add(Global.ProductConfig.SetupDir);
                iCount = 3;
                sFolderStructures = new string[0];
            }
            else if (Global.ProductConfig.LicenseType.Equals(LicenseType.Studio.GetStringValue()))
            {
                aDelete.Add(Path.Combine(Global.ProductConfig.InstallDir, "K2 for Visual Studio 2012 Setup"));
                aDelete.Add(Global.ProductConfig.SetupDir);
                iCount = 2;
                sFolderStructures = new string[0];
            }
            else if (Global.ProductConfig.LicenseType.Equals(LicenseType.RuntimeExtended.GetStringValue()) || Global.ProductConfig.LicenseType.Equals(LicenseType.SmartforcesRuntime.GetStringValue()))
            {
                aDelete.Add(Path.Combine(Global.ProductConfig.InstallDir, "Help"));
                iCount = 1;
                sFolderStructures = new string[0];
            }
            else
            {
                // The default branch picks subfolders whose lower-cased full path contains any of
                // the listed words. The test runs on the whole path, so words in sMainDir itself
                // also count.
                for (int i = 0; i < sSubDirs.Length; i++)
                {
                    if (sSubDirs[i].ToLower().Contains("bdc") || sSubDirs[i].ToLower().Contains("bin") || sSubDirs[i].ToLower().Contains("configuration")
                        || sSubDirs[i].ToLower().Contains("host server") || sSubDirs[i].ToLower().Contains("hostserver") || sSubDirs[i].ToLower().Contains("processes")
                        || sSubDirs[i].ToLower().Contains("servicebroker") || sSubDirs[i].ToLower().Contains("webservices") || sSubDirs[i].ToLower().Contains("melnelin")
                        || sSubDirs[i].ToLower().Contains("setup") || sSubDirs[i].ToLower().Contains("workspace"))
                    {
                        aDelete.Add(sSubDirs[i]);
                        iCount++;
                    }
                }
            }

            try
            {
                // The script is written inside the main folder it may delete. Windows runs it
                // once, at the next logon, through the RunOnce value set below.
                string sPath = Path.Combine(sMainDir, "Z.Bat");
                StreamWriter sWrite = new StreamWriter(sPath);
                // Entries after the first are extra folders to remove unconditionally; index 0 is
                // the main folder and is never written in this loop.
                if (sFolderStructures.Length > 1)
                {
                    for (int i = 1; i < sFolderStructures.Length; i++)
                    {
                        sWrite.WriteLine(@"rd /s /q """ + sFolderStructures[i] + @"""");
                    }
                }

                // When every subfolder was counted, the whole main folder is removed, which also
                // removes Z.Bat. Otherwise each listed folder is removed and the script deletes
                // itself. For example, 5 subfolders with 5 counted give one rd of the main folder,
                // while 5 with 3 counted give three rd lines and a del.
                if (iCount == sSubDirs.Length)
                {
                    sWrite.WriteLine(@"rd /s /q """ + sMainDir + @"""");
                }
                else
                {
                    for (int i = 0; i < aDelete.Count; i++)
                    {
                        sWrite.WriteLine(@"rd /s /q """ + (string)aDelete[i] + @"""");
                    }
                    sWrite.WriteLine(@"del /F /Q """ + sPath + @"""");
                }
                sWrite.Flush();
                sWrite.Close();

                // Registered only if the main folder still exists, under a fixed value name that
                // points at the script path. Writing under LocalMachine needs administrator
                // rights.
                if (Directory.Exists(sMainDir))
                    WriteLocalMachine(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce\", "RemoveK2Folder", sPath);
            }
            catch (Exception ex)
            {
                // Failures while writing the script or the registry value are logged, not thrown.
                SourceCodeLog.LogMsg("Config.cs", "Error when creating cleanup batch: " + ex.Message);
            }
        }

        public static void RunFolderCleanup(string sInstallPath)
        {
            string sPath = Path.Combine(sInstallPath, "Z.Bat");
            // Does nothing when sInstallPath holds no Z.Bat. When bAlowUpdate is set, the script
            // is deleted without running, so the folders are kept.
            if (File.Exists(sPath))
            {
                if (bAlowUpdate)
                {
                    File.Delete(sPath);
                }
                else
                {
                    try
                    {
                        // Runs the script directly with a hidden window and captured output;
                        // UseShellExecute must be false for RedirectStandardOutput to work.
                        ProcessStartInfo pStart = new ProcessStartInfo("\"" + sPath + "\"");
                        pStart.RedirectStandardOutput = true;
                        pStart.WindowStyle = ProcessWindowStyle.Hidden;
                        pStart.UseShellExecute = false;
                        Process p = Process.Start(pStart);
                        p.StartInfo.FileName = "cmd";
                        // ReadToEnd blocks until the script closes its output, so this call waits
                        // for the cleanup to finish before logging.
                        string sOutput = p.StandardOutput.ReadToEnd();
                        SourceCodeLog.LogMsg("Config.cs", "Remove old folders: " + sOutput);

                        DeleteLocalMachine(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce\RemoveK2Folder");
                    }
                    catch
                    {
                        // If the script cannot be started or read, it is deleted so that this
                        // method does not try it again.
                        File.Delete(sPath);
                    }
                }
            }
        }

        public static void WriteLocalMachine(string strPath, string sKey, string sValue)
        {
            // CreateSubKey opens the key, or creates it if missing, and then stores sValue as a
            // string value named sKey. Failures, such as missing rights, throw to the caller.
            Registry.LocalMachine.CreateSubKey(strPath).SetValue(sKey, sValue);
        }

        public static void DeleteLocalMachine(string strPath)
        {
            try
            {
                // Removes strPath with all its subkeys if it exists; a missing key or any error is
                // ignored.
                if (Registry.LocalMachine.OpenSubKey(strPath) != null)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(strPath);
                }
            }
            catch { }
        }

        public static void RemoveRegistryKey(string sPath, string sKey)
        {
            // Deletes a value, not a key. OpenSubKey returns null for a missing key, so that case
            // throws NullReferenceException, and a missing value throws ArgumentException.
            Registry.LocalMachine.OpenSubKey(sPath, true).DeleteValue(sKey);
        }

        /// <summary>
        /// An empty requirement always passes, and an empty product version always fails. Otherwise
        /// parts are compared in order: it returns true at the first product part numerically greater
        /// than the part at the same position, and false at the first one smaller. Example: "4.7.1"
        /// against "4.6" is true at the second part, while "4.6"
        /// against "4.6" is false. A non-numeric part throws FormatException.
        /// </summary>
        public static bool CheckVersion(string sProductVersion, string sVersionRequired)
        {
            if (sVersionRequired == "")
            {
                return true;
            }
            if (sProductVersion == "")
            {
                return false;
            }
            string[] aProduct = sProductVersion.Split('.');
            string[] aVersion = sVersionRequired.Split('.');

            // Only positions present in both strings are compared, so extra trailing parts never
            // count: 4.6.1 against 4.6 matches on 4 and 6 and returns false.
            for (int i = 0; i < aProduct.Length && i < aVersion.Length; i++)
            {
                int p = Convert.ToInt32(aProduct[i]), v = Convert.ToInt32(aVersion[i]);
                if (p != v)
                {
                    return p > v;
                }
            }

            return false;
        }

        public static string CheckRunningProcesses()
        {
            // The studio check follows the STUDIO component's installed flag, and both the server
            // and the console checks follow the SERVER component's flag.
            return CheckRunningProcesses(Global.ProductConfig.GetComponent("STUDIO").ComponentInstalled, Global.ProductConfig.GetComponent("SERVER").ComponentInstalled, Global.ProductConfig.GetComponent("SERVER").ComponentInstalled);
        }

        public static string CheckRunningProcesses(bool bStudio, bool bServer, bool bConsole)
        {
            // With all three flags false, nothing is checked and an empty string is returned.
            if (!bStudio && !bServer && !bConsole)
            {
                return "";
            }
            // Found items are joined into one string: the first is prefixed with two newlines and
            // later ones with one. For example, a running server process and devenv give two
            // newlines, the product name with Server, one newline, then the devenv entry.
            string sFound = string.Empty;
            // bFound makes the product server name appear at most once across the process and
            // service checks. The old-name loop and the devenv check do not consult it.
            bool bFound = false;
            
            if (bConsole)
            {
                //Check Process
                try
                {
                    // Lookups that throw are swallowed, so one failing check does not stop the
                    // others.
                    if (Process.GetProcessesByName("K2BelbeRaServer", Environment.MachineName).Length != 0)
                    {
                        if (!bFound)
                        {
                            if (string.IsNullOrEmpty(sFound))
                            {
                                sFound = sFound + "\n\n" + Global.ProductConfig.Name + " Server";
                            }
                            else
                            {
                                sFound = sFound + "\n" + Global.ProductConfig.Name + " Server";
                            }
                            bFound = true;
                        }
                    }
                }
                catch { }

                //Check Process
                try
                {
                    if (Process.GetProcessesByName("K2HostServer", Environment.MachineName).Length != 0)
                    {
                        if (!bFound)
                        {
                            if (string.IsNullOrEmpty(sFound))
                            {
                                sFound = sFound + "\n\n" + Global.ProductConfig.Name + " Server";
                            }
                            else
                            {
                                sFound = sFound + "\n" + Global.ProductConfig.Name + " Server";
                            }
                            bFound = true;
                        }
                    }
                }
                catch { }
            }

            if (bServer)
            {
                //Check Services
                try
                {
                    if (!bFound)
                    {
                        // Services are tried in order: the fixed host server name, then the
                        // product name with Server, then each old name with Server. Only one of
                        // the first two can be reported, while several old names can be.
                        if (Services.IsServiceRunning(Environment.MachineName, "K2HostServer"))
                        {
                            if (string.IsNullOrEmpty(sFound))
                            {
                                sFound = sFound + "\n\n" + Global.ProductConfig.Name + " Server";
                            }
                            else
                            {
                                sFound = sFound + "\n" + Global.ProductConfig.Name + " Server";
                            }
                            bFound = true;
                        }
                        else if (Services.IsServiceRunning(Environment.MachineName, Global.ProductConfig.Name + " Server"))
                        {
                            if (string.IsNullOrEmpty(sFound))
                            {
                                sFound = sFound + "\n\n" + Global.ProductConfig.Name + " Server";
                            }
                            else
                            {
                                sFound = sFound + "\n" + Global.ProductConfig.Name + " Server";
                            }
                            bFound = true;
                        }
                        else //Confirm Running Services with Old Names (some K2 customers checking for running service when executing auto install popped up but install failed)
                        {
                            foreach (string s in Global.ProductConfig.OldNames)
                            {
                                if (Services.IsServiceRunning(Environment.MachineName, s + " Server"))
                                {
                                    if (string.IsNullOrEmpty(sFound))
                                    {
                                        sFound = sFound + "\n\n" + s + " Server";
                                    }
                                    else
                                    {
                                        sFound = sFound + "\n" + s + " Server";
                                    }
                                    bFound = true;
                                }
                            }
                        }
                    }
                }
                catch {}
            }

            if (bStudio)
            {

                //Check VS Process
                try
                {
                    // Any running devenv is reported, whatever bFound holds.
                    if (Process.GetProcessesByName("devenv", Environment.MachineName).Length != 0)
                    {
                        if (string.IsNullOrEmpty(sFound))
                        {
                            sFound = sFound + "\n\n" + "Microsoft Visual Studio";
                        }
                        else
                        {
                            sFound = sFound + "\n" + "Microsoft Visual Studio";
                        }
                    }
                }
                catch { }
            }

            return sFound;
        }

        public static string StopRunningProcesses(bool bStudio, bool bServer, bool bConsole)
        {
            // Works like CheckRunningProcesses, but ends what it finds first and then reports only
            // what is still running. Because errors are swallowed, an empty result can also follow
            // a failed check.
            if (!bStudio && !bServer && !bConsole)
            {
                return "";
            }
            string sFound = string.Empty;
            bool bFound = false;
            if (bConsole)
            {
                //Check Process
                try
                {
                    // Each round of kills is followed by a fresh lookup, and a process still
                    // exiting can show up there and be reported. bFound is never set in this
                    // block, so both process checks can add the server name.
                    Process[] aServers = Process.GetProcessesByName("K2BelbeRaServer", Environment.MachineName);
                    if (aServers.Length != 0)
                    {
                        if (!bFound)
                        {
                            foreach (Process pK2Server in aServers)
                            {
                                // An exception from any Kill skips the rest of this block,
                                // including the remaining processes.
                                pK2Server.Kill();
                            }
                            aServers = Process.GetProcessesByName("K2BelbeRaServer", Environment.MachineName);

                            if (aServers.Length != 0)
                            {
                                if (string.IsNullOrEmpty(sFound))
                                {
                                    sFound = sFound + "\n\n" + Global.ProductConfig.Name + " Server";
                                }
                                else
                                {
                                    sFound = sFound + "\n" + Global.ProductConfig.Name + " Server";
                                }
                            }
                        }
                    }
                }
                catch { }

                //Check Process
                try
                {
                    Process[] aServers = Process.GetProcessesByName("K2HostServer", Environment.MachineName);
                    if (aServers.Length != 0)
                    {
                        if (!bFound)
                        {
                            foreach (Process pK2Server in aServers)
                            {
                                pK2Server.Kill();
                            }
                            aServers = Process.GetProcessesByName("K2HostServer", Environment.MachineName);

                            if (aServers.Length != 0)
                            {
                                if (string.IsNullOrEmpty(sFound))
                                {
                                    sFound = sFound + "\n\n" + Global.ProductConfig.Name + " Server";
                                }
                                else
                                {
                                    sFound = sFound + "\n" + Global.ProductConfig.Name + " Server";
                                }
                            }
                        }
                    }
                }
                catch { }

            }

            if (bServer)
            {
                //Check Services
                try
                {
                    if (!bFound)
                    {
                        if (Services.IsServiceRunning(Environment.MachineName, "K2HostServer"))
                        {
                            // StopService is called with 30 for the first running name, in the
                            // same order as the check. Only the old-name branch can stop several
                            // services.
                            Services.StopService(Environment.MachineName, "K2HostServer", 30);
                        }
                        else if (Services.IsServiceRunning(Environment.MachineName, Global.ProductConfig.Name + " Server"))
                        {
                            Services.StopService(Environment.MachineName, Global.ProductConfig.Name + " Server", 30);
                        }
                        else //Confirm Stop Old Running Services with Old Names (some K2 customers checking for running service when executing auto install popped up but install failed)
                        {
                            foreach (string s in Global.ProductConfig.OldNames)
                            {
                                if (Services.IsServiceRunning(Environment.MachineName, s + " Server"))
                                {
                                    Services.StopService(Environment.MachineName, s + " Server", 30);
                                }
                            }
                        }

                        // Rechecks after stopping and reports the first name still running, in the
                        // same order.
                        if (Services.IsServiceRunning(Environment.MachineName, "K2HostServer"))
                        {
                            if (string.IsNullOrEmpty(sFound))
                            {
                                sFound = sFound + "\n\n" + Global.ProductConfig.Name + " Server";
                            }
                            else
                            {
                                sFound = sFound + "\n" + Global.ProductConfig.Name + " Server";
                            }
                            bFound = true;
                        }
                        else if (Services.IsServiceRunning(Environment.MachineName, Global.ProductConfig.Name + " Server"))
                        {
                            if (string.IsNullOrEmpty(sFound))
                            {
                                sFound = sFound + "\n\n" + Global.ProductConfig.Name + " Server";
                            }
                            else
                            {
                                sFound = sFound + "\n" + Global.ProductConfig.Name + " Server";
                            }
                            bFound = true;
                        }
                        else
                        {
                            foreach (string s in Global.ProductConfig.OldNames)
                            {
                                if (Services.IsServiceRunning(Environment.MachineName, s + " Server"))
                                {
                                    if (string.IsNullOrEmpty(sFound))
                                    {
                                        sFound = sFound + "\n\n" + s + " Server";
                                    }
                                    else
                                    {
                                        sFound = sFound + "\n" + s + " Server";
                                    }
                                    bFound = true;
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            if (bStudio)
            {
                #region Stops VS
                try
                {
                    Process[] aVS = Process.GetProcessesByName("devenv", Environment.MachineName);
                    if (aVS.Length != 0)
                    {
                        foreach (Process pVS in aVS)
                        {
                            pVS.Kill();
                        }
                    }
                    // The lookup repeats even when none were found, so the report reflects the
                    // state after the kills.
                    aVS = Process.GetProcessesByName("devenv", Environment.MachineName);
                    if (aVS.Length != 0)
                    {
                        if (string.IsNullOrEmpty(sFound))
                        {
                            sFound = sFound + "\n\n" + "Microsoft Visual Studio";
                        }
                        else
                        {
                            sFound = sFound + "\n" + "Microsoft Visual Studio";
                        }
                    }
                }
                catch { }
                #endregion
            }

            return sFound;
        }

        public static void AfterRemove()
        {
            // Reads Product.Config from the current directory; if the file is absent, nothing
            // happens.
            string path = Environment.CurrentDirectory + "\\Product.Config";
            if (File.Exists(path))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);

                // Only an AFTERREMOVE element directly under the root is used, and each
                // CONFIGS/CONFIG child below it names one target file to edit.
                XmlNode node = doc.DocumentElement.SelectSingleNode("AFTERREMOVE");
                if (node != null)
                {
                    XmlNodeList nodes = node.SelectNodes("CONFIGS/CONFIG");

                    //Get the location of the config file to be updated
                    ConfigFunctions cfg = new ConfigFunctions(Global.ConfigVariables);

                    foreach (XmlNode n in nodes)
                    {
                        // All CONFIG entries share the one ConfigFunctions built from
                        // Global.ConfigVariables.
                        afterRemoveUpdateConfig(n, cfg);
                    }

                    XmlNodeList regNodes = node.SelectNodes("REGISTRY");
                }
                // The document is saved back to the same path whenever the file exists, even when
                // there is no AFTERREMOVE element.
                doc.Save(path);
            }
        }

        private static void afterRemoveUpdateConfig(XmlNode node, ConfigFunctions ucfg)
        {
            bool bDetermine = false;
            // The determinepath and file attributes are both required: GetNamedItem returns null
            // for a missing one, and reading Value then throws. A determinepath that is not true
            // or false leaves bDetermine false.
            string sDetermine = node.Attributes.GetNamedItem("determinepath").Value;
            bool.TryParse(sDetermine, out bDetermine);

            string sConfig = node.Attributes.GetNamedItem("file").Value;

            XmlNodeList nodeList = node.SelectNodes("NODES/NODE");

            // With determinepath true, the file attribute is a name relative to a folder found
            // below; otherwise it is used as given.
            if (bDetermine)
            {
                XmlNode nodeDetermine = node.SelectSingleNode("DETERMINEPATH");
                if (nodeDetermine != null)
                {
                    string sPath = string.Empty;
                    // Children are tried in order until sPath names an existing folder. The empty
                    // starting value never exists, so the first child is always tried. If no child
                    // yields a folder, the last result is kept, and an empty result leaves the
                    // file name unchanged through Path.Combine.
                    for (int i = 0; i < nodeDetermine.ChildNodes.Count && !Directory.Exists(sPath); i++)
                    {
                        XmlNode node1 = nodeDetermine.ChildNodes[i];
                        switch (node1.Name)
                        {
                            // FROMGUIDS asks InstallChecker for the path registered for a product
                            // GUID and component GUID pair.
                            case "FROMGUIDS":
                                string sProductGUID = node1.Attributes.GetNamedItem("productguid").Value;
                                string sComponentGUID = node1.Attributes.GetNamedItem("componentguid").Value;
                                sPath = InstallChecker.GetComponentPath(sProductGUID, sComponentGUID);
                                break;
                            case "FROMPRODUCTNAME":
                                // FROMPRODUCTNAME looks up the product GUID from its name, then
                                // takes the folder, with its trailing backslash, of the first
                                // component path ending in rssrvpolicy.config. For example,
                                // C:\A\B\rssrvpolicy.config gives C:\A\B\.
                                ArrayList servicePacks = InstallChecker.GetProductComponentPaths(InstallChecker.GetGUIDfromName(node1.Attributes.GetNamedItem("name").Value));
                                for (int j = 0; j < servicePacks.Count; j++)
                                {
                                    if (servicePacks[j].ToString().ToLower().EndsWith("rssrvpolicy.config"))
                                    {
                                        try
                                        {
                                            sPath = servicePacks[j].ToString().Substring(0, servicePacks[j].ToString().LastIndexOf("\\") + 1);
                                        }
                                        catch { continue; }
                                        // Leaves the inner loop after the first match.
                                        break;
                                    }
                                }
                                break;
                        }
                    }
                    sConfig = Path.Combine(sPath, sConfig);
                }
            }

            //UPDATE CONFIG
            if (File.Exists(sConfig))
            {
                // Nothing is changed when the resolved file does not exist. Each NODE element
                // becomes one ConfigUpdateEntry added to this settings object.
                ConfigUpdateSettings entries = new ConfigUpdateSettings(sConfig);

                foreach (XmlNode nodeConfigEntry in nodeList)
                {
                    ConfigUpdateEntry entry = new ConfigUpdateEntry();

                    // Missing attributes come back as null, so a NODE may omit any of them.
                    entry.XPath = GetAttributeNamedItem(nodeConfigEntry, "node");
                    entry.Attribute = GetAttributeNamedItem(nodeConfigEntry, "att");
                    entry.AttributeValue = GetAttributeNamedItem(nodeConfigEntry, "attval");
                    entry.NewAttribute = GetAttributeNamedItem(nodeConfigEntry, "newatt");
                    entry.NodeValue = GetAttributeNamedItem(nodeConfigEntry, "nodeval");
                    entry.SetNodeActions( GetAttributeNamedItem(nodeConfigEntry, "actions"));
                    bool bValue = false;
                    // A missing or unparsable create attribute means false.
                    bool.TryParse(GetAttributeNamedItem(nodeConfigEntry, "create"), out bValue);
                    entry.Create = bValue;

                    entries.ConfigEntries.Add(entry);
                    // UpdateConfig runs inside the loop after each entry is added, each time with
                    // the whole list collected so far.
                    ucfg.UpdateConfig(entries);
                }
            }
        }

        /// <summary>
        /// Returns the attribute's value, or null when the attribute is absent, where reading Value
        /// directly from GetNamedItem would throw.
        /// </summary>
        private static string GetAttributeNamedItem(XmlNode node, string item)
        {
            XmlNode attvalue = node.Attributes.GetNamedItem(item);
            if (attvalue != null)
            {
                return attvalue.Value;
            }
            return null;
        }
    }

    /// <summary>
    /// Carries one component's outcome to event handlers: the component, its Index, the Action text
    /// and whether it succeeded.
    /// </summary>
    public class ComponentEventHandlerArgs : EventArgs
    {
        /// <summary>
        /// Successful defaults to false when it is not given.
        /// </summary>
        public ComponentEventHandlerArgs(SC_Component component, int index, string action)
            : this(component, index, action, false)
        {
            //No Code
        }

        public ComponentEventHandlerArgs(SC_Component component, int index, string action, bool successful)
        {
            Component = component;
            Index = index;
            Action = action;
            Successful = successful;
        }

        public bool Successful { get; set; }
        public int Index { get; set; }
        public SC_Component Component { get; set; }
        public string Action { get; set; }
    }

    public class ProgressUpdateEventHandlerArgs : EventArgs
    {
        /// <summary>
        /// The parameterless form means a step of 1.
        /// </summary>
        public ProgressUpdateEventHandlerArgs() : this(1)
        {
            //No Code
        }

        public ProgressUpdateEventHandlerArgs(int increment)
        {
            Increment = increment;
        }

        public int Increment { get; set; }
    }
}
