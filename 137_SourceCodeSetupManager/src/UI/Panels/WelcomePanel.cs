/*
 * Runs the opening wizard panel: it chooses the greeting text, checks whether setup may continue,
 * and prepares install-type state before later panels run. The constructor shows a SharePoint
 * app-analysis checkbox only when the product configuration defines that dialog, and mirrors its
 * value into Global.ConfigVariables. On Load, Next is disabled and a 100 ms one-shot timer runs
 * canProceed and the version check to set Next and the labels, and may switch to auto mode.
 * ActivatePanel snapshots the install type on the first visit and restores it on later visits.
 * FinishPanel runs its checks in a fixed order and returns false at the first one that fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;
using SourceCode.Install;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Logging;
using SourceCode.Install.Security;
using SourceCode.Install.Validation;
using SourceCode.Install.Windows;
using SourceCode.Install.Windows.InstallChecking;
using InstallChecker = SourceCode.Install.Windows.InstallChecking.InstallCheckingService.InstallChecker;
using SourceCode.SetupManager.UI.Common;
using SourceCode.SetupManager.UI.JSONObjects;
using SourceCode.SetupManager.UI.ThreadFunctions;
using SourceCode.SharePoint2013.Common;
using K2ValidationErrors = SourceCode.SetupManager.Properties.Resources;
using SourceCode.SetupManager.WindowsServiceChecker;

namespace SourceCode.SetupManager.UI.Panels
{
    /// <summary>
    /// Summary description for WelcomePanel.
    /// </summary>
    public class WelcomePanel : IntroEndBasePanel
    {
        bool bValid = false;
        /// <summary>
        /// Together with initialInstallType, this records the install type seen on the first
        /// activation; FinishPanel may rewrite it (REPAIRFORCE becomes MODIFY), so returning to
        /// this panel restores it.
        /// </summary>
        bool hasLoadedOnce = false;
        SC_Product.INSTALLTYPE initialInstallType;

        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public System.Windows.Forms.Label lblWelcome;
        public System.Windows.Forms.CheckBox cbLog;
        private System.Windows.Forms.Label lblValidationSkipped;
        public System.Windows.Forms.Label lblAntiVirus;
        private System.Windows.Forms.PictureBox pictureBox1;
        private Panel panel1;
        public CheckBox chbRunSPAppConfigAnalysis;
        public WelcomePanel()
        {
            Log.WriteIndent("Starting WelcomePanel() Constructor");
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            BringToFront();
            // Both ContainsKey checks must pass before the indexer is used, so a configuration
            // without this dialog never throws here.
            if (Global.ProductConfig.Dialogs.ComponentDialogList.ContainsKey("SP15_SHAREPOINT") && Global.ProductConfig.Dialogs.ComponentDialogList["SP15_SHAREPOINT"].DialogList.ContainsKey("SPAPPDEPLOYMENT"))
            {
                chbRunSPAppConfigAnalysis.Visible = true;
                chbRunSPAppConfigAnalysis.Checked = true;
                // The value is stored as the string "True" or "False"; the handler below
                // overwrites the same key and is attached only in this branch, where the key was
                // added.
                Global.ConfigVariables.Add("RUNCSPONFIGANALYSIS", true.ToString());
                chbRunSPAppConfigAnalysis.CheckStateChanged += chbRunSPAppConfigAnalysis_CheckStateChanged;
            }
            // cbLog is hidden but still carries the log setting: Load copies Global.bLog into it
            // and FinishPanel copies it back.
            cbLog.Checked = true;
            cbLog.Visible = false;
            LocalizePanel();
            Log.WriteUnindent("Done WelcomePanel() Constructor");
        }

        private void chbRunSPAppConfigAnalysis_CheckStateChanged(object sender, EventArgs e)
        {
            if (chbRunSPAppConfigAnalysis.Checked)
            {
                Global.ConfigVariables["RUNCSPONFIGANALYSIS"] = true.ToString();
            }
            else
            {
                Global.ConfigVariables["RUNCSPONFIGANALYSIS"] = false.ToString();
            }
        }

        public void SetInfo(string info)
        {
            lblInfo.Text = info;
        }

        #region Local Methods

        /// <summary>
        /// Over-ride object disposal
        /// </summary>
        /// <param name="disposing"></param>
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

        public override void LocalizePanel()
        {
            // Each font is rebuilt with the localized family name, keeping its existing size and
            // style.
            lblWelcome.Font = new Font(Global.GetString("FONTTYPE"), lblWelcome.Font.Size, lblWelcome.Font.Style);
            cbLog.Font = new Font(Global.GetString("FONTTYPE"), cbLog.Font.Size, cbLog.Font.Style);
            lblWelcome.Text = Global.GetString("WELCOME_MSG");
            lblHeading.Text = Global.GetString("WELCOME_HEADING");
            lblInfo.Text = Global.GetString("WELCOME_INFO");
        }

        public override void ActivatePanel()
        {
            Log.Write("Starting in ActivatePanel() of WelcomePanel");

            // The first activation snapshots the install type; later activations undo any change
            // FinishPanel made, so the user gets the original choice again after pressing Back.
            if (!hasLoadedOnce)
            {
                initialInstallType = Global.ProductConfig.InstallType;

                hasLoadedOnce = true;
            }
            else
            {
                Global.ProductConfig.InstallType = initialInstallType;
            }

            if (!Program.InTestMode)
            {
                InstallForm.btnBack.Visible = true;
                // Back is shown but disabled while this panel is active; FinishPanel re-enables it
                // only after all checks pass.
                InstallForm.btnBack.enabled = false;
                InstallForm.btnNext.ButtonBorderMask = Properties.Resources.left;
            }

            base.ActivatePanel();
            Log.Write("Done in ActivatePanel() of WelcomePanel");
            // The check runs after base activation; if it fails, the whole form is closed,
            // including in test mode.
            if (!canUpgrade())
            {
                InstallForm.Close();
            }

            // AppArgs is checked for null before its Command is read.
            if (Global.ScenarioHandler.AppArgs != null && (Global.ScenarioHandler.AppArgs.Command == CommandSwitch.GenerateSilentXML))
            {
                string kspvPartName = "CALRELIO belbera Setup Manager";

                // The installed product's GUID is looked up by a name fragment, then its version
                // is looked up by that GUID.
                string bpprodGUID = InstallChecker.GetGUIDfromNamePart(new[] { kspvPartName }, false);
                string installedVer = InstallChecker.GetInstallVersionByGUID(bpprodGUID);

                Config.SetVariable("[PREVIOUS_INSTALLED_VERSION]", installedVer);
                // Appends "machine>version|" to the history; for example, "A>1.0|" on host B with
                // version 2.0 becomes "A>1.0|B>2.0|".
                Config.SetVariable("[UPDATE_HISTORY]", Config.GetVariable("[UPDATE_HISTORY]") + Environment.MachineName + ">" + installedVer + "|");
            }
        }

        public override void PanelDeActivate()
        {
            InstallForm.btnNext.ButtonBorderMask = Properties.Resources.middle;
            base.PanelDeActivate();
        }

        bool canUpgrade()
        {

            // Upgrade is refused when Upgrade105bNode is off and the named product is already
            // installed; the message includes the current product version.
            if ((!(Global.ProductConfig.Upgrade105bNode))
                && InstallChecker.IsProductInstalledByName("CALRELIO smartforms Setup Manager"))
            {
                Global.MsgBox(ParentForm, String.Format(Global.GetString("SF_WRONG_VERSION"), Global.ProductConfig.Version), MsgBoxType.Failure);
                return false;
            }
            
            return true;
        }

        public override bool FinishPanel()
        {
            // This warning never blocks; the first check that can stop the panel is the legacy
            // database message.
            CommonMessages.NoDependencyWarning(ParentForm);

            if (CommonMessages.LegacyDbNotSupportedMessage(ParentForm, false))
            {
                return false;
            }

            // The PowerShell check applies only to the product with this exact name.
            if (Global.ProductConfig.Name.Equals("CALRELIO for SharePoint Application Catalog Deployment") && !PowerShellChecks.SharePointPowershellValid(ParentForm))
            {
                return false;
            }

            // REPAIRFORCE is folded into MODIFY, so every later step sees one modify path.
            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.MODIFY || Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.REPAIRFORCE)
            {
                Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Modify;
                Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.MODIFY;
                if (Global_Setup.bAlowModify)
                {
                    foreach (string sType in Global.ProductConfig.ComponentTypes)
                    {
                        // Component types with no defined component are skipped; only installed
                        // components are recorded.
                        if (Global.ProductConfig.GetComponent(sType) != null)
                        {
                            if (Global.ProductConfig.GetComponent(sType).ComponentInstalled)
                            {
                                Global_Setup.InstalledComponents.Add(sType);
                            }
                        }
                    }
                }

                // The dialog list is reloaded for the new install type, and the panels after this
                // one are replaced with it.
                Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);

                if (InstallForm != null)
                {
                    InstallForm.ResetNextPanels(this, Global.aDialogs, -1);
                }
            }

            if (!Program.InTestMode)
            {
                InstallForm.btnNext.ButtonBorderMask = Properties.Resources.middle;
            }

            // This check runs after the modify-path changes, so a non-admin who is refused has
            // already had ExecutionPath and InstallType updated.
            bool bAdmin = Global.CurrentWindowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            if (!bAdmin)
            {
                Global.MsgBox(ParentForm, Global.GetString("WELCOME_NOT_ADMIN_HEADING"), Global.GetString("WELCOME_NOT_ADMIN"), MessageBoxButtons.OK);
                return false;
            }

            // Pending restarts are only queried for belbera-licensed installs or patching.
            if (Global.ProductConfig.BelberaLicense || Global.Patching)
            {

                // Restarts are queried first so that ShowRestartMessage can report the result.
                SystemConfiguration.QueryPendingRestarts();

                Global.ShowRestartMessage();
            }
            else
            {
                Log.Write("Skip pending restart check. No belbera install.");
            }


            if (Global.Patching)
            {
                string net452 = "Microsoft .NET Framework 4.5.2";
                DotNetVersion framework = DotNetVersionChecker.GetDotNetVersion();
                // The detected framework enum is compared by its integer value; anything below 3
                // blocks patching and names the required framework in the message.
                if ((int)framework < 3)
                {
                    string message = string.Format(Global.GetString("NEWER_DOT_NET_VERSION_REQUIRED"), net452);
                    Global.MsgBox(ParentForm, Global.GetString("NEWER_DOT_NET_VERSION_REQUIRED_TITLE"), message, MessageBoxButtons.OK, MsgBoxType.Failure);
                    return false;
                }
            }

            Global.bLog = cbLog.Checked;

            if (!Program.InTestMode)
            {
                // Back is re-enabled only on this success path; every earlier return false leaves
                // it disabled.
                InstallForm.btnBack.enabled = true;
            }

            return true;
        }

        private void WelcomePanel_Load(object sender, EventArgs e)
        {
            // Next stays disabled until the timer tick has checked whether setup can proceed.
            InstallForm.btnNext.enabled = false;
            cbLog.Checked = Global.bLog;
            // The timer tick runs on the UI thread's message loop after Load returns, so the
            // checks happen after the panel has loaded.
            Timer t = new Timer();
            t.Interval = 100;
            t.Tick += t_Tick;
            t.Start();
            Focus();
            BringToFront();
        }

        void t_Tick(object sender, EventArgs e)
        {
            ((Timer)sender).Stop();
            // The tick is stopped first, so the checks run once.
            bool bcanP = canProceed();

            InstallForm.btnNext.enabled = bcanP;
            // A disallowed version overrides canProceed: Next is disabled and only the
            // incompatibility text is shown.
            if (!Global.IsVersionAllowed())
            {
                InstallForm.btnNext.Enabled = false;
                lblWelcome.Text = String.Format(Global.GetString("INCOMPATIBLE_VERSION"), Global.ProductConfig.Version);
                return;
            }
            // Both branches set the same help keys and the log text; only the heading, info and
            // welcome texts differ for upgrades.
            if (bcanP)
            {
                if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.UPGRADE)
                {
                    lblHeading.Text = Global.GetString("WELCOME_UPDATE");
                    lblInfo.Text = Global.GetString("WELCOME_INFO2");

                    lblWelcome.Text = Global.GetString("WELCOME_MSG4");
                    cbLog.Text = Global.GetString("WELCOME_LOG");
                    _helpIndex = Global.GetString("WELCOME_INDEX");
                    _helpTopic = Global.GetString("WELCOME_HELP");
                }
                else
                {
                    lblHeading.Text = Global.GetString("WELCOME_HEADING");
                    lblInfo.Text = Global.GetString("WELCOME_INFO");

                    lblWelcome.Text = Global.GetString("WELCOME_MSG");
                    cbLog.Text = Global.GetString("WELCOME_LOG");
                    _helpIndex = Global.GetString("WELCOME_INDEX");
                    _helpTopic = Global.GetString("WELCOME_HELP");
                }

                if (Global.SkipValidation)
                {
                    lblValidationSkipped.Visible = true;
                    lblValidationSkipped.Text = Global.GetString("WELCOME_NOVAL");
                }

                lblAntiVirus.Text = Global.GetString("WELCOME_ANTIVIRUS");
            }

            // This runs after the canProceed result is applied, so for this product Next is
            // disabled whenever none of the three SharePoint versions is detected.
            if (Global.ProductConfig.Name.Equals("CALRELIO for SharePoint Application Catalog Deployment")
                && !InstallChecker.SharePoint2013Installed && !InstallChecker.SharePoint2016Installed && !InstallChecker.SharePoint2019Installed)
            {
                InstallForm.btnNext.enabled = false;
                lblValidationSkipped.Visible = true;
                lblValidationSkipped.Text = @"No SharePoint 2013 components detected on this machine";
            }

            if (Global.AutoUI && Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.UPGRADE)
            {
                // Auto mode needs both AutoKey and AutoPass; if either is missing,
                // InvokeAutoForSimple is asked, and on failure auto UI is switched off for the
                // rest of setup.
                if (String.IsNullOrEmpty(Global.AutoKey) || String.IsNullOrEmpty(Global.AutoPass))
                {
                    if (Main.InvokeAutoForSimple(ParentForm, false))
                    {
                        ContinueIfAuto("Welcome");
                        return;
                    }
                    else
                    {
                        Global.AutoUI = false;
                    }

                }
            }
        }

        bool canProceed()
        {
            List<string> checkIds = new List<string>();
            List<string> results = new List<string>();

            String guid_part1 = Global.ProductConfig.Components[0].Guid.Substring(0, 8);

            // When generating silent XML, every component is deselected and the install scan is
            // skipped, so the method returns true at once.
            if (Global.bSilentInstall && Global.ScenarioHandler.AppArgs.Command == CommandSwitch.GenerateSilentXML)
            {
                // clear cahced entries, because they are already installed
                // cached entries are used for the UI interface
                foreach (SC_Component component in Global.ProductConfig.Components)
                {
                    component.ComponentSelected = false;
                }
                lblWelcome.Text = Global.GetString("WELCOME_MSG");
                return true;
            }

            // An empty name part is passed, and each returned product GUID is collected into
            // checkIds.
            List<string> productGUIDList = InstallChecker.ListProductGUIDsfromNamePart(string.Empty);
            foreach (string productGUID in productGUIDList)
            {
                checkIds.Add(productGUID);
            }

            // When results has entries, each is listed on its own line under the welcome message,
            // the label grows to 450x60, and false keeps Next disabled.
            if (results.Count > 0)
            {
                lblHeading.Text = lblHeading.Text = Global.ProductConfig.Name;
                lblInfo.Text = Global.GetString("WELCOME_MSG");
                lblWelcome.Text = String.Format(Global.Language.GetVariable("WELCOME_MSG2"), "CALRELIO") + Environment.NewLine;
                lblWelcome.MaximumSize = new Size(450, 60);
                lblWelcome.Size = new Size(450, 60);
                foreach (string result in results)
                {
                    lblWelcome.Text = lblWelcome.Text + Environment.NewLine + result;
                }
                return false;
            }
            else
            {
                foreach (SC_Component component in Global.ProductConfig.Components)
                {
                    if (!component.CustomType.Equals(CustomInstallLevel.Hidden))
                    {
                        if (!component.ComponentInstalled)
                        {
                            break;
                        }
                    }
                }
            }

            return true;
        }
        #endregion

        private void InitializeComponent()
        {
            this.lblWelcome = new System.Windows.Forms.Label();
            this.cbLog = new System.Windows.Forms.CheckBox();
            this.lblValidationSkipped = new System.Windows.Forms.Label();
            this.lblAntiVirus = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.chbRunSPAppConfigAnalysis = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F);
            this.lblHeading.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(106)))), ((int)(((byte)(113)))));
            this.lblHeading.Location = new System.Drawing.Point(21, 23);
            this.lblHeading.Size = new System.Drawing.Size(118, 18);
            this.lblHeading.Text = "CALRELIO belbera";
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblInfo.Location = new System.Drawing.Point(22, 202);
            this.lblInfo.MaximumSize = new System.Drawing.Size(498, 46);
            this.lblInfo.MinimumSize = new System.Drawing.Size(498, 46);
            this.lblInfo.Size = new System.Drawing.Size(498, 46);
            this.lblInfo.Text = "Welcome to the CALRELIO installation manager";
            this.lblInfo.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            // 
            // lblWelcome
            // 
            this.lblWelcome.AutoSize = true;
            this.lblWelcome.BackColor = System.Drawing.Color.Transparent;
            this.lblWelcome.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWelcome.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblWelcome.Location = new System.Drawing.Point(23, 56);
            this.lblWelcome.MaximumSize = new System.Drawing.Size(450, 45);
            this.lblWelcome.MinimumSize = new System.Drawing.Size(450, 45);
            this.lblWelcome.Name = "lblWelcome";
            this.lblWelcome.Size = new System.Drawing.Size(450, 45);
            this.lblWelcome.TabIndex = 13;
            this.lblWelcome.Text = "Welcome to the CALRELIO Setup Manager";
            // 
            // cbLog
            // 
            this.cbLog.AutoSize = true;
            this.cbLog.BackColor = System.Drawing.Color.Transparent;
            this.cbLog.Checked = true;
            this.cbLog.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbLog.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbLog.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.cbLog.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.cbLog.Location = new System.Drawing.Point(26, 166);
            this.cbLog.Name = "cbLog";
            this.cbLog.Size = new System.Drawing.Size(161, 17);
            this.cbLog.TabIndex = 1;
            this.cbLog.Text = "Create configuration log";
            this.cbLog.UseVisualStyleBackColor = false;
            // 
            // lblValidationSkipped
            // 
            this.lblValidationSkipped.BackColor = System.Drawing.Color.Transparent;
            this.lblValidationSkipped.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.lblValidationSkipped.ForeColor = System.Drawing.Color.Red;
            this.lblValidationSkipped.Location = new System.Drawing.Point(22, 150);
            this.lblValidationSkipped.Name = "lblValidationSkipped";
            this.lblValidationSkipped.Size = new System.Drawing.Size(511, 18);
            this.lblValidationSkipped.TabIndex = 14;
            this.lblValidationSkipped.Text = "Warning";
            this.lblValidationSkipped.Visible = false;
            // 
            // lblAntiVirus
            // 
            this.lblAntiVirus.AutoSize = true;
            this.lblAntiVirus.BackColor = System.Drawing.Color.Transparent;
            this.lblAntiVirus.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.lblAntiVirus.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblAntiVirus.Location = new System.Drawing.Point(43, 183);
            this.lblAntiVirus.MaximumSize = new System.Drawing.Size(498, 0);
            this.lblAntiVirus.Name = "lblAntiVirus";
            this.lblAntiVirus.Size = new System.Drawing.Size(435, 13);
            this.lblAntiVirus.TabIndex = 15;
            this.lblAntiVirus.Text = "It is strongly recommended to disable antivirus software during installation";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::SourceCode.SetupManager.Properties.Resources.Info16;
            this.pictureBox1.Location = new System.Drawing.Point(25, 183);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 17;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = global::SourceCode.SetupManager.Properties.Resources.WelcomeScreenGraphic;
            this.panel1.Controls.Add(this.chbRunSPAppConfigAnalysis);
            this.panel1.Controls.Add(this.lblAntiVirus);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.lblValidationSkipped);
            this.panel1.Controls.Add(this.cbLog);
            this.panel1.Controls.Add(this.lblInfo);
            this.panel1.Location = new System.Drawing.Point(0, 129);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(555, 246);
            this.panel1.TabIndex = 17;
            this.panel1.Controls.SetChildIndex(this.lblInfo, 0);
            this.panel1.Controls.SetChildIndex(this.cbLog, 0);
            this.panel1.Controls.SetChildIndex(this.lblValidationSkipped, 0);
            this.panel1.Controls.SetChildIndex(this.pictureBox1, 0);
            this.panel1.Controls.SetChildIndex(this.lblAntiVirus, 0);
            this.panel1.Controls.SetChildIndex(this.chbRunSPAppConfigAnalysis, 0);
            // 
            // chbRunSPAppConfigAnalysis
            // 
            this.chbRunSPAppConfigAnalysis.AutoSize = true;
            this.chbRunSPAppConfigAnalysis.BackColor = System.Drawing.Color.Transparent;
            this.chbRunSPAppConfigAnalysis.Checked = true;
            this.chbRunSPAppConfigAnalysis.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbRunSPAppConfigAnalysis.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chbRunSPAppConfigAnalysis.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.chbRunSPAppConfigAnalysis.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.chbRunSPAppConfigAnalysis.Location = new System.Drawing.Point(24, 131);
            this.chbRunSPAppConfigAnalysis.Name = "chbRunSPAppConfigAnalysis";
            this.chbRunSPAppConfigAnalysis.Size = new System.Drawing.Size(397, 17);
            this.chbRunSPAppConfigAnalysis.TabIndex = 18;
            this.chbRunSPAppConfigAnalysis.Text = "Analyze SharePoint Configuration before looking for app catalogs";
            this.chbRunSPAppConfigAnalysis.UseVisualStyleBackColor = false;
            this.chbRunSPAppConfigAnalysis.Visible = false;
            // 
            // WelcomePanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
            this.Controls.Add(this.lblWelcome);
            this.Controls.Add(this.panel1);
            this.MaximumSize = new System.Drawing.Size(554, 376);
            this.MinimumSize = new System.Drawing.Size(554, 376);
            this.Name = "WelcomePanel";
            this.Size = new System.Drawing.Size(554, 376);
            this.Load += new System.EventHandler(this.WelcomePanel_Load);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.lblWelcome, 0);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
