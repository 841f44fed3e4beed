/*
 * Drives the maintenance step of a setup wizard, where the user picks repair, remove, modify,
 * configure, upgrade, patch or license update for an existing install. The constructor checks the
 * radio button that matches the execution path the scenario handler already chose, and lays out
 * notices that only appear for an upgrade. Each radio handler rewrites the shared execution path,
 * install type and Global_Setup flags as the user clicks. ActivatePanel runs when the wizard shows
 * the panel. FinishPanel runs on Next: it confirms risky choices, sets which components are
 * selected and rebuilds the wizard panels that follow for the chosen install type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using SourceCode.Configuration.Checklist;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common.Classes.Network;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.SQL;
using SourceCode.Install.Windows;
using SourceCode.Install.Windows.InstallChecking;
using SourceCode.SetupManager.Common;
using SourceCode.SetupManager.KistConfig;
using SourceCode.SetupManager.Panels;
using SourceCode.SetupManager.Properties;
using SourceCode.SetupManager.UI.Common;
using SourceCode.Install.VariableStore;
using INSTALLTYPE = SourceCode.Install.Common.SC_Product.INSTALLTYPE;

namespace SourceCode.SetupManager.UI.Panels
{
    /// <summary>
    /// Wizard page for an existing install. All of its decisions are stored in shared state
    /// (Global, Global_Setup, Config, ProductConfig) rather than in the panel itself, so later
    /// panels read the result from there.
    /// </summary>
    public class MaintenancePanel : ContentBasePanel
    {
        /// <summary>
        /// Set once the user accepts the repair warning in FinishPanel, so that going Next again
        /// from this panel instance does not query the update history or ask a second time.
        /// </summary>
        private bool _shownWarning;
        private IContainer components;
        private RadioButton rbRepair;
        private RadioButton rbRemove;
        private RadioButton rbModify;
        private RadioButton rbUpdate;
        private RadioButton rbConfigure;
        /// <summary>
        /// Quick-upgrade checkbox; it only becomes visible for an enterprise license on the upgrade
        /// path, and FinishPanel copies its state to SkipPanels only while it is visible.
        /// </summary>
        private CheckBox cbHidePanels;
        /// <summary>
        /// License update option. Its handler switches the path to Patch, not UpdateLicense.
        /// </summary>
        private RadioButton UpdateButton;
        /// <summary>
        /// Red message label that is reused both for the skipped-validation notice and for the
        /// incompatible-version notice.
        /// </summary>
        private Label lblValidationSkipped;
        public Label lblAntiVirus;
        private PictureBox pictureBox1;
        /// <summary>
        /// Container for the database backup warning; ActivatePanel shows it only for upgrades that
        /// include the server component.
        /// </summary>
        private Panel pnlDbWarning;
        private Label lblBackupWarning2;
        private LinkLabel knowledgeCenterLink2;
        private LinkLabel knowledgeCenterLink1;
        private Label lblBackupWarning1;
        /// <summary>
        /// Lower area holding the antivirus hint, validation message, backup warning and database
        /// consolidation notice.
        /// </summary>
        private Panel panel1;
        /// <summary>
        /// Icon of the consolidation notice; LocalizePanel hides it and the constructor shows it
        /// again only for legacy data structures.
        /// </summary>
        private PictureBox imgConsolidated;
        public Label lblConsolidatedHeader;
        public Label lblConsolidatedBody;
        private LinkLabel lblConsolidatedLink;

        /// <summary>
        /// Builds the controls, localizes them, then puts the panel into the state for the path the
        /// scenario handler detected. The restart check runs only when the license flag is set, and
        /// only for repair, upgrade and modify.
        /// </summary>
        public MaintenancePanel()
        {
            BringToFront();
            Focus();

            InitializeComponent();
            // Captured before LocalizePanel because checking rbRemove there fires
            // rdRemove_CheckedChanged, which overwrites the shared execution path and install type
            // with Remove.
            var detectedPath = Global.ScenarioHandler.ExecutionPath;
            var detectedInstallType = Global.ProductConfig.InstallType;
            LocalizePanel();

            // Restores the detected values so the switch below acts on the real scenario, not on
            // the side effects of localizing.
            Global.ScenarioHandler.ExecutionPath = detectedPath;
            Global.ProductConfig.InstallType = detectedInstallType;

            // Checking a radio button here raises its CheckedChanged handler. Each handler does
            // nothing when the path already matches its own option.
            switch (Global.ScenarioHandler.ExecutionPath)
            {
                case ExecutionPaths.Remove:
                    rbRemove.Checked = true;
                    break;
                case ExecutionPaths.Repair:
                    rbRepair.Checked = true;
                    if (Global.ProductConfig.BelberaLicense)
                    {
                        SystemConfiguration.QueryPendingRestarts();
                        Global.ShowRestartMessage();
                    }
                    else
                    {
                        Log.Write("Skip pending restart check. No belbera install.");
                    }
                    break;
                case ExecutionPaths.Configure:
                    rbConfigure.Checked = true;
                    break;
                case ExecutionPaths.Upgrade:
                    // For the upgrade path, update takes the place of configure on screen, and
                    // repair and modify are hidden, leaving only update and remove.
                    Global.ProductConfig.ResetDialogLevels();
                    rbUpdate.Checked = true;
                    rbUpdate.Location = rbConfigure.Location;
                    rbConfigure.Visible = false;
                    rbUpdate.Visible = true;
                    rbRepair.Visible = false;
                    rbModify.Visible = false;
                    rbUpdate.Checked = true;
                    // Only enterprise licenses get the quick-upgrade checkbox. Remove is shifted
                    // down to make room for it; otherwise remove moves up into the freed slot at
                    // y=76.
                    if (Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Enterprise)))
                    {
                        cbHidePanels.Top = rbUpdate.Bottom + 2;
                        cbHidePanels.Left = 21;
                        cbHidePanels.Visible = true;
                        cbHidePanels.Text = Global.GetString("CDB_PANEL_HIDE");
                        cbHidePanels.Location = new Point(43, 77);
                        rbRemove.Location = new Point(25, 98);

                        // A legacy data structure adds a consolidation notice at the top of the
                        // lower panel and pushes the backup warning down to y=60 beneath it.
                        if (Global.ProductConfig.DataStructureType == ProductConfig.StructureType.Legacy)
                        {
                            //Change backup panel and default upgrade warning
                            panel1.Location = new Point(0, 166);
                            pnlDbWarning.Location = new Point(24, 51);
                            imgConsolidated.Visible = true;
                            imgConsolidated.Image = Resources.Warning16;
                            lblConsolidatedHeader.Visible = true;
                            lblConsolidatedHeader.Text = "Important";
                            lblConsolidatedBody.Text = "You have not consolidated your CALRELIO databases. In order to upgrade in the future, you must have a single, consolidated CALRELIO database. For more information about database consolidation, please see ";
                            lblConsolidatedBody.Visible = true;
                            lblConsolidatedLink.Visible = true;
                            pnlDbWarning.Location = new Point(24, 60);
                            lblConsolidatedLink.Text = "KB001628.";
                        }
                    }
                    else
                    {
                        rbRemove.Location = new Point(25, 76);
                    }
                    // Overrides the info text LocalizePanel chose, because the upgrade option is
                    // checked only after localization ran.
                    lblInfo.Text = string.Format(Global.Language.GetVariable("MAINT_INFO_UPDATE"), Global.ProductConfig.CurrentInstalledProduct);
                    if (Global.ProductConfig.BelberaLicense)
                    {
                        SystemConfiguration.QueryPendingRestarts();
                        Global.ShowRestartMessage();
                    }
                    else
                    {
                        Log.Write("Skip pending restart check. No belbera install.");
                    }
                    break;
                case ExecutionPaths.Modify:
                    rbModify.Checked = true;
                    // Marks modify as allowed so the block below records which components are
                    // currently installed.
                    Global_Setup.bAlowModify = true;
                    if (Global.ProductConfig.BelberaLicense)
                    {
                        SystemConfiguration.QueryPendingRestarts();
                        Global.ShowRestartMessage();                        
                    }
                    else
                    {
                        Log.Write("Skip pending restart check. No belbera install.");
                    }
                    break;
            }
            // Builds Global_Setup.InstalledComponents from every component type that has a
            // component object that reports itself installed. Types with no component are skipped.
            if (Global_Setup.bAlowModify)
            {
                foreach (string sInst in Global.ProductConfig.ComponentTypes)
                {
                    if (Global.ProductConfig.GetComponent(sInst) != null &&
                        Global.ProductConfig.GetComponent(sInst).ComponentInstalled)
                    {
                        Global_Setup.InstalledComponents.Add(sInst);
                    }
                }
            }
            // Turns on setup logging for everything that runs after this panel has been built.
            Global_Setup.bLog = true;

            // When validation was skipped, the red label warns the user; ActivatePanel may later
            // reuse the same label for a version error.
            if (Global.SkipValidation)
            {
                lblValidationSkipped.Visible = true;
                lblValidationSkipped.Text = Global.GetString("WELCOME_NOVAL");
            }
        }

        #region " Overrides "

        /// <summary>
        /// Called each time the wizard shows the panel. Back is shown but disabled here and is only
        /// enabled again after FinishPanel succeeds.
        /// </summary>
        public override void ActivatePanel()
        {
            (ParentForm as Main).btnBack.Visible = true;
            (ParentForm as Main).btnBack.enabled = false;
            (ParentForm as Main).btnNext.Enabled = true;
            (ParentForm as Main).btnNext.ButtonBorderMask = Resources.left;
            (ParentForm as Main).btnNext.Text = Global.Language.GetVariable("BTN_NEXT");

            lblAntiVirus.Text = Global.GetString("WELCOME_ANTIVIRUS");

            // Runs the base activation after the buttons and antivirus text are set and before the
            // warnings below are decided.
            base.ActivatePanel();

            // The backup warning applies only to an upgrade where the server component is present;
            // in every other case its panel is hidden.
            if (Global.ProductConfig.InstallType == INSTALLTYPE.Upgrade && Global.AnyComponentPresent(new[] { "SERVER" }))
            {
                ShowBackupWarning();
            }
            else
            {
                pnlDbWarning.Visible = false;
            }

            // An installed version that is not allowed leaves remove as the only usable choice.
            // The red label is moved to y=286 and grown by 15 pixels to fit the longer message.
            if (!Global.IsVersionAllowed())
            {
                rbConfigure.Enabled = false;
                rbModify.Enabled = false;
                rbRepair.Enabled = false;
                rbRemove.Checked = true;
                lblValidationSkipped.Top = 286;
                lblValidationSkipped.Height += 15;
                lblValidationSkipped.Visible = true;
                lblValidationSkipped.Text = string.Format(Global.GetString("INCOMPATIBLE_VERSION"), Global.ProductConfig.Version);
            }

            // bO mirrors Upgrade467Node, and the result is written to the log.
            bool bO = true;
            Log.Write("Maintenance", "Continue GUID match");
            if (!Global.ProductConfig.Upgrade467Node)
            {
                bO = false;
                Log.Write("Maintenance", "Installed: false");
            }
            else
            {
                Log.Write("Maintenance", "Installed: true");
            }

            // An upgrade without that flag cannot continue: the user is told the version is wrong
            // and the main wizard form is closed.
            if (Global.ProductConfig.InstallType == INSTALLTYPE.Upgrade && !bO)
            {
                Global.MsgBox(ParentForm, Global.GetString("WELCOME_TITLE"), Global.GetString("BP_WRONG_VERSION"),
                   MessageBoxButtons.OK);
                Log.WriteError("Program.cs");
                (ParentForm as Main).Close();
            }
            // In unattended UI mode the panel continues on its own with the Welcome key instead of
            // waiting for Next.
            if (Global.AutoUI)
                ContinueIfAuto("Welcome");
        }

        /// <summary>
        /// Runs on Next. It returns false to keep the wizard on this panel, either when a check
        /// fails or when the user cancels a confirmation. It returns true after the following
        /// panels have been rebuilt for the chosen action.
        /// </summary>
        public override bool FinishPanel()
        {
            // Shown before any state changes. A legacy database that is not supported stops the
            // wizard here.
            CommonMessages.NoDependencyWarning(ParentForm);

            if (CommonMessages.LegacyDbNotSupportedMessage(ParentForm, false))
                return false;


            // Clears every mode flag first, then sets remove, modify and repair from whichever
            // radio button is checked, so no flag survives from an earlier pass.
            Global.bConfigurationOnly = false;
            Global_Setup.bAlowModify = false;
            Global_Setup.bRepair = false;
            Global_Setup.bAlowUpdate = false;
            Global_Setup.bRemove = false;
            Global.bReconfigure = false;
            Global_Setup.bRemove = rbRemove.Checked;
            Global_Setup.bModify = rbModify.Checked;
            Global_Setup.bRepair = rbRepair.Checked;
            bool bOk = true;

            // Repair lists each entry in the host server's update history table, read with a 5
            // second timeout, so the user sees which updates will be lost.
            if (rbRepair.Checked && !_shownWarning)
            {
                string backupText = "Running Repair resets CALRELIO to default settings. Any changes to these settings will be lost. ";
                DBQueryResultList queryResult = DBQuery.RunQuery("SELECT [UpdateName] FROM [Hostserver].[UpdateHistory]",
                    DefaultFolderPaths.GetHostServerConnectionString(), 5);

                if (queryResult.Any())
                {
                    backupText += "The following updates will be removed:\n\n";
                    foreach (DBQueryResultRow row in queryResult)
                    {
                        backupText += $"\t{row.FirstValue}\n";
                    }
                }
                backupText += "\nDo you want to continue?";

                // Answering No checks configure instead; its handler moves the execution path to
                // Configure before the panel stays open.
                if (Global.MsgBox(ParentForm, "Warning", backupText, MessageBoxButtons.YesNo, MsgBoxType.Warning) == DialogResult.No)
                {
                    rbConfigure.Checked = true;
                    return false;
                }
                
                _shownWarning = true;
            }

            string sGUID;
            string sName = "CALRELIO belbera Setup Manager";

            // Looks up the installed setup manager's product GUID by part of its display name,
            // then reads that product's version.
            sGUID = InstallCheckingService.InstallChecker.GetGUIDfromNamePart(new[] { sName }, false);

            string sVersion = InstallCheckingService.InstallChecker.GetInstallVersionByGUID(sGUID);
            Config.SetVariable("[PREVIOUS_INSTALLED_VERSION]", sVersion);
            if (Config.VariableEmpty("[PREVIOUS_INSTALLED_VERSION]"))
            {
                Config.SetVariable("[PREVIOUS_INSTALLED_VERSION]", "99.0.0.0");
            }            
            // Appends "machine>version|" to the history using the version as looked up, not the
            // fallback. Example: history "A>1.0|" on machine B with version 2.0 becomes
            // "A>1.0|A>2.0|" only if the machine is A; on B it becomes "A>1.0|B>2.0|".
            Config.SetVariable("[UPDATE_HISTORY]", Config.GetVariable("[UPDATE_HISTORY]") + System.Environment.MachineName + ">" + sVersion + "|");
            
            // Cleared here so that only the Patch case below leaves patching switched on.
            Global.Patching = false;
            // Branches on the execution path the radio handlers last wrote, which is not
            // necessarily the button checked at this moment.
            switch (Global.ScenarioHandler.ExecutionPath)
            {
                // Patch keeps the installed components selected and uses the configure dialog set.
                case ExecutionPaths.Patch:
                    if (Global.ProductConfig.InstallType != INSTALLTYPE.Patch)
                    {
                        Global.ProductConfig.InstallType = INSTALLTYPE.Patch;
                    }
                    Global.Patching = true;
                    Log.Write("Patch Selected");
                    setSelectedInstalledItems(true);
                    Global.ProductConfig.UItype = UITYPE.Configure;
                    break;

                // Modify passes false to setSelectedInstalledItems, which selects the components
                // that are not installed and deselects those that are.
                case ExecutionPaths.Modify:
                    if (Global.ProductConfig.InstallType != INSTALLTYPE.Modify)
                    {
                        Global.ProductConfig.InstallType = INSTALLTYPE.Modify;
                    }

                    // Only allow modify if no other installer is running
                    if (!Program.IsInstallerMutexRunning(1000))
                    {
                        Global.MsgBox(ParentForm, Global.GetString("WELCOME_INSTALLER_RUN_HEADING"),
                                Global.GetString("WELCOME_INSTALLER_RUNNING_MSG"), MessageBoxButtons.OK);
                        Log.Write(
                            "Another installation process has been detected. Wait for the installation process to finish.");
                        bOk = false;
                        return false;
                    }
                    Log.Write("Modify Selected");
                    Global_Setup.bAlowModify = true;

                    setSelectedInstalledItems(false);
                    bOk = true;
                    Global.ProductConfig.UItype = UITYPE.Configure;
                    break;

                // The mutex check runs before the first selection call here, whereas the other
                // cases check before they touch the selection.
                case ExecutionPaths.Repair:

                    bool isRunning = Program.IsInstallerMutexRunning(1000);

                    setSelectedInstalledItems(true);

                    // Only allow repair if no other installer is running
                    if (!isRunning)
                    {
                        Global.MsgBox(ParentForm, Global.GetString("WELCOME_INSTALLER_RUN_HEADING"),
                                Global.GetString("WELCOME_INSTALLER_RUNNING_MSG"), MessageBoxButtons.OK);
                        Log.WriteError("Another installation process has been detected. Wait for the installation process to finish.");
                        bOk = false;
                        return false;
                    }
                    Log.Write("Repair Selected");
                    Global_Setup.bRepair = true;

                    setSelectedInstalledItems(true);

                    Global.ProductConfig.UItype = UITYPE.Configure;
                    Global.ProductConfig.InstallType = INSTALLTYPE.Repair;
                    
                    // Loads the repair dialog list at once; it is loaded again after the switch
                    // with the same arguments.
                    Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);
                    
                    break;

                case ExecutionPaths.Upgrade:
                    // Only allow upgrade if no other installer is running
                    if (!Program.IsInstallerMutexRunning(1000))
                    {
                        Global.MsgBox(ParentForm, Global.GetString("WELCOME_INSTALLER_RUN_HEADING"),
                                Global.GetString("WELCOME_INSTALLER_RUNNING_MSG"), MessageBoxButtons.OK);
                        Log.WriteError("Another installation process has been detected. Wait for the installation process to finish.");
                        bOk = false;
                        return false;
                    }

                    // SkipPanels is only taken from the checkbox while it is visible, that is, for
                    // an enterprise upgrade; otherwise its existing value is kept and logged.
                    if (cbHidePanels.Visible)
                    {
                        Global.SkipPanels = cbHidePanels.Checked;
                        Config.SetVariable("[SKIP_PANELS]", Global.SkipPanels);
                    }
                    Log.Write("Panel skip checked: {0}", Global.SkipPanels);
                    Log.Write("Upgrade Selected");
                    Global_Setup.bAlowUpdate = true;

                    setSelectedInstalledItems(true);

                    Global.ProductConfig.UItype = UITYPE.Configure;
                    Global.ProductConfig.InstallType = INSTALLTYPE.Upgrade;
                    // Loads stored variables from the database so the upgrade panels start from
                    // the values already configured.
                    Config.GetVarsFromDb();

                    break;

                case ExecutionPaths.Remove:
                    // Only allow remove if no other installer is running
                    if (!Program.IsInstallerMutexRunning(1000))
                    {
                        Global.MsgBox(ParentForm, Global.GetString("WELCOME_INSTALLER_RUN_HEADING"),
                                Global.GetString("WELCOME_INSTALLER_RUNNING_MSG"), MessageBoxButtons.OK);
                        Log.WriteError("Another installation process has been detected. Wait for the installation process to finish.");
                        bOk = false;
                        return false;
                    }
                    setSelectedInstalledItems(true);

                    // Remove asks for a final confirmation after the installed components have
                    // been selected; answering No keeps the wizard on this panel.
                    if (DialogResult.No == Global_Setup.MsgBox(ParentForm,
                            Global.Language.GetVariable("PROGRESS_REMOVE_WARN"),
                            Global.Language.GetVariable("PROGRESS_REMOVE_WARN_TITLE"), MessageBoxButtons.YesNo))
                    {
                        Cursor = Cursors.Default;
                        Global.ProductConfig.UItype = UITYPE.Configure;

                        return false;
                    }
                    Log.Write("Remove Selected");

                    Global.ProductConfig.InstallType = INSTALLTYPE.Remove;
                    Global_Setup.bRemove = true;

                    break;

                // Reconfiguration marks the run as configuration only and keeps the current
                // component selection.
                case ExecutionPaths.Configure:
                    Global.bConfigurationOnly = true;
                    Global.bReconfigure = true;
                    Log.Write("Reconfigure Selected");

                    setSelectedInstalledItems(true);
                    Global.ProductConfig.UItype = UITYPE.Upgrade;
                    Global.ProductConfig.InstallType = INSTALLTYPE.Configure;

                    break;
                // License update works on Global.aSelectedItems, where each entry is an ArrayList
                // whose element 0 is the selected flag and element 1 the component name.
                case ExecutionPaths.UpdateLicense:
                    Global.bLicenseUpdate = true;
                    Global.ProductConfig.InstallType = INSTALLTYPE.UpdateLicense;
                    Log.Write("Update license selected");
                    for (int i = 0; i < Global.aSelectedItems.Count; i++)
                    {
                        ArrayList aTemp = (ArrayList)Global.aSelectedItems[i];
                        try
                        {
                            string componentName = aTemp[1].ToString();
                            SC_Component component = Global.ProductConfig.GetComponentFromName(componentName);
                            // Only an installed component of type WEB_SF stays selected. Any
                            // failure, such as an unknown name or a short entry, deselects that
                            // entry.
                            if (component.ComponentType.Equals("WEB_SF") && component.ComponentInstalled)
                            {
                                component.ComponentSelected = true;
                                aTemp[0] = true;
                            }
                            else
                            {
                                component.ComponentSelected = false;
                                aTemp[0] = false;
                            }
                        }
                        catch
                        {
                            aTemp[0] = false;
                        }
                        Global.aSelectedItems[i] = aTemp;
                    }

                    break;
            }
            // Builds the dialog list for the final install type and UI type, then replaces the
            // wizard's following panels with it.
            Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);
            (ParentForm as Main).ResetNextPanels(this, Global.aDialogs);
            if (bOk)
            {
                (ParentForm as Main).btnNext.ButtonBorderMask = Resources.middle;
                Cursor = Cursors.Default;
                // USRMGRTYPE must hold an enum name, since Enum.Parse throws on an unknown name.
                // An empty or missing value means no user manager.
                var uType = Config.GetVariable("[USRMGRTYPE]");
                if (!String.IsNullOrEmpty(uType))
                    Global.UType = (UserManagerType)Enum.Parse(typeof(UserManagerType), uType);
                else
                    Global.UType = UserManagerType.None;
                Cursor = Cursors.Default;
                (ParentForm as Main).btnBack.enabled = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Disposes the designer component container, if one was created, before the base class
        /// disposes the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region " Private Methods "

        /// <summary>
        /// Sets option captions, default help topics and the info text. Outside the upgrade path it
        /// also checks remove, which fires the remove handler and changes the shared path; the
        /// constructor works around this.
        /// </summary>
        protected override void LocalizePanel()
        {
            rbModify.Text = Global.Language.GetVariable("MAINT_MODIFY");

            // The consolidation notice starts hidden; only the legacy upgrade case in the
            // constructor shows it.
            imgConsolidated.Visible = false;
            lblConsolidatedHeader.Visible = false;
            lblConsolidatedBody.Visible = false;
            lblConsolidatedLink.Visible = false;

            if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Upgrade)
            {
                // On upgrade, the remove caption is filled with the installed version and with one
                // of two product names, picked by whether UpgradeItems has any entries.
                rbRemove.Text = string.Format(Global.Language.GetVariable("MAINT_REMOVE"), Global.ProductConfig.InstalledVersion, (Global.ProductConfig.UpgradeItems.Count > 0) ? "CALRELIO blackpoint" : "CALRELIO belbera");
            }
            else
            {
                rbRemove.Text = Global.Language.GetVariable("MAINT_REMOVE_CURRENT");
            }

            // Configure is only offered outside upgrade. If setting it up throws, it is hidden.
            if (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Upgrade)
            {
                try
                {
                    rbConfigure.Visible = true;
                    rbRemove.Checked = true;
                }
                catch
                {
                    rbConfigure.Visible = false;
                }
            }
            else
            {
                rbConfigure.Visible = false;
            }

            UpdateButton.Text = "Update";

            rbUpdate.Text = Global.GetString("MAINT_UPDATE");
            
            rbRepair.Text = Global.Language.GetVariable("MAINT_REPAIR");
            rbConfigure.Text = Global.Language.GetVariable("MAINT_CONFIGURE");

            lblHeading.Text = Global.Language.GetVariable("MAINT_HEADING");

            // Help and info text follow the checked option. When none is checked, generic help is
            // used and the UI type is set to Upgrade.
            if (rbModify.Checked)
            {
                _helpIndex = Global.Language.GetVariable("MAINT_MODIFY_INDEX");
                _helpTopic = Global.Language.GetVariable("MAINT_MODIFY_HELP");
                lblInfo.Text = Global.Language.GetVariable("MAINT_INFO_MODIFY");
            }
            else if (rbRemove.Checked)
            {
                lblInfo.Text = string.Format(Global.Language.GetVariable("MAINT_INFO_REMOVE"), Global.ProductConfig.CurrentInstalledProduct);
                _helpIndex = Global.Language.GetVariable("MAINT_REMOVE_INDEX");
                _helpTopic = Global.Language.GetVariable("MAINT_REMOVE_HELP");
            }
            else if (rbRepair.Checked)
            {
                lblInfo.Text = Global.Language.GetVariable("MAINT_INFO_REPAIR");
                _helpIndex = Global.Language.GetVariable("MAINT_REPAIR_INDEX");
                _helpTopic = Global.Language.GetVariable("MAINT_REPAIR_HELP");
            }
            else if (rbUpdate.Checked)
            {
                lblInfo.Text = string.Format(Global.Language.GetVariable("MAINT_INFO_UPDATE"), Global.ProductConfig.CurrentInstalledProduct);
                _helpIndex = Global.Language.GetVariable("MAINT_UPDATE_INDEX");
                _helpTopic = Global.Language.GetVariable("MAINT_UPDATE_HELP");
            }
            else if (rbConfigure.Checked)
            {
                lblInfo.Text = Global.Language.GetVariable("MAINT_INFO_CONFIGURE");
                _helpIndex = Global.Language.GetVariable("MAINT_CONFIGURE_INDEX");
                _helpTopic = Global.Language.GetVariable("MAINT_CONFIGURE_HELP");
            }
            else
            {
                _helpIndex = Global.Language.GetVariable("MAINT_INDEX");
                _helpTopic = Global.Language.GetVariable("MAINT_HELP");
                Global.ProductConfig.UItype = UITYPE.Upgrade;
            }
        }
        /// <summary>
        /// Opens a help search page with the default shell handler; both parts of the backup hint
        /// link use this handler.
        /// </summary>
        private void knowledgeCenterLink1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo("http://help.vendor.example/search?q=backup%20database"));
        }

        /// <summary>
        /// Opens the consolidation help article with the default shell handler.
        /// </summary>
        private void lblConsolidatedLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo("http://help.vendor.example/KB001628"));
        }

        /// <summary>
        /// Like the other radio handlers, this one does not read Checked. It runs whenever the
        /// button is checked or unchecked, and only the path guard stops it from acting twice.
        /// </summary>
        private void rbConfigure_CheckedChanged(object sender, EventArgs e)
        {
            if (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Configure)
            {
                Global_Setup.bRepair = false;
                Global_Setup.bRemove = false;
                Global_Setup.bModify = false;
                Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Configure;
                Global.ProductConfig.InstallType = INSTALLTYPE.Configure;
                _helpIndex = Global.Language.GetVariable("MAINT_CONFIGURE_INDEX");
                _helpTopic = Global.Language.GetVariable("MAINT_CONFIGURE_HELP");
                lblInfo.Text = Global.Language.GetVariable("MAINT_INFO_CONFIGURE");
            }
        }

        /// <summary>
        /// Selecting repair sets the repair flag, clears remove and modify, and switches path and
        /// install type to Repair.
        /// </summary>
        private void rbRepair_CheckedChanged(object sender, EventArgs e)
        {
            if (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Repair)
            {
                Global_Setup.bRepair = true;
                Global_Setup.bRemove = false;
                Global_Setup.bModify = false;
                Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Repair;
                Global.ProductConfig.InstallType = INSTALLTYPE.Repair;
                _helpIndex = Global.Language.GetVariable("MAINT_REPAIR_INDEX");
                _helpTopic = Global.Language.GetVariable("MAINT_REPAIR_HELP");
                lblInfo.Text = Global.Language.GetVariable("MAINT_INFO_REPAIR");
            }
        }

        /// <summary>
        /// Enables quick upgrade while update is checked. This only happens on the pass that moves
        /// the path to Upgrade.
        /// </summary>
        private void rbUpdate_CheckedChanged(object sender, EventArgs e)
        {

            if (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Upgrade)
            {
                Global_Setup.bAlowUpdate = true;
                Global_Setup.bRepair = false;
                Global_Setup.bRemove = false;
                Global_Setup.bModify = false;
                Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Upgrade;
                Global.ProductConfig.InstallType = INSTALLTYPE.Upgrade;
                _helpIndex = Global.Language.GetVariable("MAINT_UPDATE_INDEX");
                _helpTopic = Global.Language.GetVariable("MAINT_UPDATE_HELP");
                lblInfo.Text = string.Format(Global.Language.GetVariable("MAINT_INFO_UPDATE"), Global.ProductConfig.CurrentInstalledProduct);

                if (cbHidePanels.Visible)
                {
                    cbHidePanels.Enabled = rbUpdate.Checked;
                }
            }
        }
        
        /// <summary>
        /// Switches the path and install type to Patch and shows the modify help and info text.
        /// </summary>
        private void UpdateButtonChecked(object sender, EventArgs e)
        {

            if (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Patch)
            {
                Global_Setup.bModify = false;
                Global_Setup.bRemove = false;
                Global_Setup.bRepair = false;
                Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Patch;
                Global.ProductConfig.InstallType = INSTALLTYPE.Patch;
                _helpIndex = Global.Language.GetVariable("MAINT_MODIFY_INDEX");
                _helpTopic = Global.Language.GetVariable("MAINT_MODIFY_HELP");
                lblInfo.Text = Global.Language.GetVariable("MAINT_INFO_MODIFY");
            }
        }

        /// <summary>
        /// Selecting modify sets the modify flag, clears remove and repair, and switches path and
        /// install type to Modify.
        /// </summary>
        private void rdModify_CheckedChanged(object sender, EventArgs e)
        {
            if (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Modify)
            {
                Global_Setup.bModify = true;
                Global_Setup.bRemove = false;
                Global_Setup.bRepair = false;
                Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Modify;
                Global.ProductConfig.InstallType = INSTALLTYPE.Modify;
                _helpIndex = Global.Language.GetVariable("MAINT_MODIFY_INDEX");
                _helpTopic = Global.Language.GetVariable("MAINT_MODIFY_HELP");
                lblInfo.Text = Global.Language.GetVariable("MAINT_INFO_MODIFY");
            }
        }

        /// <summary>
        /// While remove is checked the quick-upgrade checkbox is disabled, but only if it is
        /// visible.
        /// </summary>
        private void rdRemove_CheckedChanged(object sender, EventArgs e)
        {

            if (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Remove)
            {
                Global_Setup.bRemove = true;
                Global_Setup.bRepair = false;
                Global_Setup.bModify = false;
                Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Remove;
                Global.ProductConfig.InstallType = INSTALLTYPE.Remove;
                _helpIndex = Global.Language.GetVariable("MAINT_REMOVE_INDEX");
                _helpTopic = Global.Language.GetVariable("MAINT_REMOVE_HELP");
                lblInfo.Text = string.Format(Global.Language.GetVariable("MAINT_INFO_REMOVE"), Global.ProductConfig.CurrentInstalledProduct);

                if (cbHidePanels.Visible)
                {
                    cbHidePanels.Enabled = !rbRemove.Checked;
                }

            }
        }

        /// <summary>
        /// Sets each component's selected state from its installed state: equal when bSame is true,
        /// inverted when false. A Components switch on the command line skips all of this so that
        /// the given selection is kept.
        /// </summary>
        private void setSelectedInstalledItems(bool bSame)
        {
            if (Global.ScenarioHandler.AppArgs != null && Global.ScenarioHandler.AppArgs.Switches.ContainsKey(AdditionalSwitch.Components))
            {
                return;
            }

            foreach (SC_Component SCC in Global.ProductConfig.Components)
            {
                if (bSame)
                {
                    SCC.ComponentSelected = SCC.ComponentInstalled;
                }
                else
                {
                    SCC.ComponentSelected = !SCC.ComponentInstalled;
                }
            }
        }

        /// <summary>
        /// Fills the backup warning with the newest backup date of the host server database. Any
        /// failure, such as no connection or a date that cannot be parsed, is logged and leaves the
        /// label text as it was.
        /// </summary>
        private void ShowBackupWarning()
        {
            Log.WriteIndent("Start ShowBackupWarning");
            try
            {
                string dbName = Config.GetVariable("[HOSTSERVERDBNAME]");
                // Single quotes are doubled so the name can sit inside a SQL string literal; for
                // example O'Brien becomes O''Brien.
                string safeDbName = dbName == null ? null : dbName.Replace("'", "''");
                string query = $"SELECT TOP 100 s.database_name, s.backup_finish_date, " +
                    $"CASE s.[type] WHEN 'D' THEN 'Full' " +
                    $"WHEN 'I' THEN 'Differential' WHEN 'L' THEN 'Transaction Log' END " +
                    $"AS BackupType FROM msdb.dbo.backupset s INNER JOIN msdb.dbo.backupmediafamily m " +
                    $"ON s.media_set_id = m.media_set_id WHERE s.database_name = '{safeDbName}' " +
                    $"ORDER BY backup_start_date DESC, backup_finish_date";
                // Reads up to 100 backup records from the SQL Server msdb history with a 5 second
                // timeout.
                DBQueryResultList queryResult = SourceCode.Install.SQL.DBQuery.RunQuery(query, Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]"), 5);
                // DateTime.MinValue stands for no backup found. The loop keeps the latest finish
                // time, whatever the row order; for example, finish times of 10:00 and 12:00 yield
                // 12:00.
                DateTime mostRecentBackup = DateTime.MinValue;
                foreach (DBQueryResultRow row in queryResult)
                {
                    // Parsed with the current culture's date rules.
                    DateTime rowFinish = DateTime.Parse(row["backup_finish_date"]);
                    Log.Write("Finish date: {0}", rowFinish);
                    if (rowFinish > mostRecentBackup)
                        mostRecentBackup = rowFinish;
                }
                Log.Write("Newest back found: {0}", mostRecentBackup);

                if (mostRecentBackup == DateTime.MinValue)
                {
                    lblBackupWarning1.Text = "CALRELIO recommends backing up the database before upgrading. This database has never been backed up.";
                }
                else
                {
                    // The "g" format is the short date and time pattern of the current culture.
                    lblBackupWarning1.Text = $"CALRELIO recommends backing up the database before upgrading. The last time any CALRELIO database was backed up was on {mostRecentBackup.ToString("g")}.";
                }
            }
            catch (Exception ex)
            {
                Log.Write("Unable to determine last database backup: {0}", ex.ToString());
            }
            Log.WriteUnindent("End ShowBackupWarning");
        }

        /// <summary>
        /// Designer layout of the panel. Handlers are attached after rbConfigure's initial Checked
        /// value is set, so that value fires no handler. Each SetChildIndex call moves its control
        /// to the front, so the last one, UpdateButton, ends up on top. lblHeading and lblInfo
        /// belong to the base panel.
        /// </summary>
        private void InitializeComponent()
        {
            rbRepair = new RadioButton();
            rbRemove = new RadioButton();
            rbModify = new RadioButton();
            rbUpdate = new RadioButton();
            rbConfigure = new RadioButton();
            cbHidePanels = new CheckBox();
            UpdateButton = new RadioButton();
            lblValidationSkipped = new Label();
            lblAntiVirus = new Label();
            pictureBox1 = new PictureBox();
            pnlDbWarning = new Panel();
            lblBackupWarning2 = new Label();
            knowledgeCenterLink2 = new LinkLabel();
            knowledgeCenterLink1 = new LinkLabel();
            lblBackupWarning1 = new Label();
            panel1 = new Panel();
            lblConsolidatedLink = new LinkLabel();
            lblConsolidatedBody = new Label();
            lblConsolidatedHeader = new Label();
            imgConsolidated = new PictureBox();
            ((ISupportInitialize)pictureBox1).BeginInit();
            pnlDbWarning.SuspendLayout();
            panel1.SuspendLayout();
            ((ISupportInitialize)imgConsolidated).BeginInit();
            SuspendLayout();
            // 
            // lblHeading
            // 
            lblHeading.Location = new Point(20, 23);
            lblHeading.Size = new Size(227, 18);
            lblHeading.Text = "CALRELIO belbera Maintenance";
            // 
            // rbRepair
            // 
            rbRepair.AutoSize = true;
            rbRepair.BackColor = Color.Transparent;
            rbRepair.FlatStyle = FlatStyle.Flat;
            rbRepair.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rbRepair.ForeColor = Color.FromArgb(51, 63, 76);
            rbRepair.Location = new Point(25, 97);
            rbRepair.Name = "rbRepair";
            rbRepair.Size = new Size(64, 18);
            rbRepair.TabIndex = 5;
            rbRepair.Text = "Repair";
            rbRepair.UseVisualStyleBackColor = false;
            rbRepair.CheckedChanged += new EventHandler(rbRepair_CheckedChanged);
            // 
            // rbRemove
            // 
            rbRemove.AutoSize = true;
            rbRemove.BackColor = Color.Transparent;
            rbRemove.FlatStyle = FlatStyle.Flat;
            rbRemove.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rbRemove.ForeColor = Color.FromArgb(51, 63, 76);
            rbRemove.Location = new Point(25, 118);
            rbRemove.Name = "rbRemove";
            rbRemove.Size = new Size(74, 18);
            rbRemove.TabIndex = 3;
            rbRemove.Text = "Remove";
            rbRemove.UseVisualStyleBackColor = false;
            rbRemove.CheckedChanged += new EventHandler(rdRemove_CheckedChanged);
            // 
            // rbModify
            // 
            rbModify.AutoSize = true;
            rbModify.BackColor = Color.Transparent;
            rbModify.FlatStyle = FlatStyle.Flat;
            rbModify.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rbModify.ForeColor = Color.FromArgb(51, 63, 76);
            rbModify.Location = new Point(25, 76);
            rbModify.Name = "rbModify";
            rbModify.Size = new Size(64, 18);
            rbModify.TabIndex = 4;
            rbModify.Text = "Modify";
            rbModify.UseVisualStyleBackColor = false;
            rbModify.CheckedChanged += new EventHandler(rdModify_CheckedChanged);
            // 
            // rbUpdate
            // 
            rbUpdate.AutoSize = true;
            rbUpdate.BackColor = Color.Transparent;
            rbUpdate.FlatStyle = FlatStyle.Flat;
            rbUpdate.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rbUpdate.ForeColor = Color.FromArgb(51, 63, 76);
            rbUpdate.Location = new Point(25, 55);
            rbUpdate.Name = "rbUpdate";
            rbUpdate.Size = new Size(70, 18);
            rbUpdate.TabIndex = 1;
            rbUpdate.Text = "Update";
            rbUpdate.UseVisualStyleBackColor = false;
            rbUpdate.Visible = false;
            rbUpdate.CheckedChanged += new EventHandler(rbUpdate_CheckedChanged);
            // 
            // rbConfigure
            // 
            rbConfigure.AutoSize = true;
            rbConfigure.BackColor = Color.Transparent;
            rbConfigure.Checked = true;
            rbConfigure.FlatStyle = FlatStyle.Flat;
            rbConfigure.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rbConfigure.ForeColor = Color.FromArgb(51, 63, 76);
            rbConfigure.Location = new Point(25, 55);
            rbConfigure.Name = "rbConfigure";
            rbConfigure.Size = new Size(85, 18);
            rbConfigure.TabIndex = 2;
            rbConfigure.TabStop = true;
            rbConfigure.Text = "Configure";
            rbConfigure.UseVisualStyleBackColor = false;
            rbConfigure.CheckedChanged += new EventHandler(rbConfigure_CheckedChanged);
            // 
            // cbHidePanels
            // 
            cbHidePanels.AutoSize = true;
            cbHidePanels.BackColor = Color.Transparent;
            cbHidePanels.Checked = true;
            cbHidePanels.CheckState = CheckState.Checked;
            cbHidePanels.FlatStyle = FlatStyle.Flat;
            cbHidePanels.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cbHidePanels.ForeColor = Color.FromArgb(51, 63, 76);
            cbHidePanels.Location = new Point(138, 60);
            cbHidePanels.Name = "cbHidePanels";
            cbHidePanels.Size = new Size(115, 18);
            cbHidePanels.TabIndex = 91;
            cbHidePanels.Text = "Quick Upgrade";
            cbHidePanels.UseVisualStyleBackColor = false;
            cbHidePanels.Visible = false;
            // 
            // UpdateButton
            // 
            UpdateButton.AutoSize = true;
            UpdateButton.FlatStyle = FlatStyle.Flat;
            UpdateButton.Font = new Font("Verdana", 9F);
            UpdateButton.Location = new Point(25, 139);
            UpdateButton.Name = "UpdateButton";
            UpdateButton.Size = new Size(121, 18);
            UpdateButton.TabIndex = 96;
            UpdateButton.Text = "Update License";
            UpdateButton.UseVisualStyleBackColor = true;
            UpdateButton.CheckedChanged += new EventHandler(UpdateButtonChecked);
            // 
            // lblValidationSkipped
            // 
            lblValidationSkipped.BackColor = Color.Transparent;
            lblValidationSkipped.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblValidationSkipped.ForeColor = Color.Red;
            lblValidationSkipped.Location = new Point(23, 131);
            lblValidationSkipped.Name = "lblValidationSkipped";
            lblValidationSkipped.Size = new Size(494, 20);
            lblValidationSkipped.TabIndex = 15;
            lblValidationSkipped.Text = "Warning";
            lblValidationSkipped.Visible = false;
            // 
            // lblAntiVirus
            // 
            lblAntiVirus.AutoSize = true;
            lblAntiVirus.BackColor = Color.Transparent;
            lblAntiVirus.Font = new Font("Verdana", 8.25F);
            lblAntiVirus.ForeColor = Color.FromArgb(51, 63, 76);
            lblAntiVirus.Location = new Point(49, 154);
            lblAntiVirus.MaximumSize = new Size(450, 0);
            lblAntiVirus.MinimumSize = new Size(450, 0);
            lblAntiVirus.Name = "lblAntiVirus";
            lblAntiVirus.Size = new Size(450, 13);
            lblAntiVirus.TabIndex = 93;
            lblAntiVirus.Text = "It is strongly recommended to disable antivirus software during installation";
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Resources.Info16;
            pictureBox1.Location = new Point(27, 154);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(16, 16);
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox1.TabIndex = 94;
            pictureBox1.TabStop = false;
            // 
            // pnlDbWarning
            // 
            pnlDbWarning.BackColor = Color.Transparent;
            pnlDbWarning.Controls.Add(lblBackupWarning2);
            pnlDbWarning.Controls.Add(knowledgeCenterLink2);
            pnlDbWarning.Controls.Add(knowledgeCenterLink1);
            pnlDbWarning.Controls.Add(lblBackupWarning1);
            pnlDbWarning.Location = new Point(25, 22);
            pnlDbWarning.Name = "pnlDbWarning";
            pnlDbWarning.Size = new Size(512, 77);
            pnlDbWarning.TabIndex = 97;
            // 
            // lblBackupWarning2
            // 
            lblBackupWarning2.BackColor = Color.Transparent;
            lblBackupWarning2.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblBackupWarning2.ForeColor = Color.FromArgb(51, 63, 76);
            lblBackupWarning2.Location = new Point(-1, 40);
            lblBackupWarning2.Name = "lblBackupWarning2";
            lblBackupWarning2.Size = new Size(418, 14);
            lblBackupWarning2.TabIndex = 99;
            lblBackupWarning2.Text = "For more information about backing up your database search the";
            // 
            // knowledgeCenterLink2
            // 
            knowledgeCenterLink2.AutoSize = true;
            knowledgeCenterLink2.Font = new Font("Verdana", 9F);
            knowledgeCenterLink2.LinkColor = Color.FromArgb(5, 99, 193);
            knowledgeCenterLink2.Location = new Point(-1, 54);
            knowledgeCenterLink2.Name = "knowledgeCenterLink2";
            knowledgeCenterLink2.Size = new Size(52, 14);
            knowledgeCenterLink2.TabIndex = 97;
            knowledgeCenterLink2.TabStop = true;
            knowledgeCenterLink2.Text = "Center.";
            knowledgeCenterLink2.VisitedLinkColor = Color.FromArgb(5, 99, 193);
            knowledgeCenterLink2.LinkClicked += new LinkLabelLinkClickedEventHandler(knowledgeCenterLink1_LinkClicked);
            // 
            // knowledgeCenterLink1
            // 
            knowledgeCenterLink1.AutoSize = true;
            knowledgeCenterLink1.Font = new Font("Verdana", 9F);
            knowledgeCenterLink1.LinkColor = Color.FromArgb(5, 99, 193);
            knowledgeCenterLink1.Location = new Point(414, 40);
            knowledgeCenterLink1.Name = "knowledgeCenterLink1";
            knowledgeCenterLink1.Size = new Size(97, 14);
            knowledgeCenterLink1.TabIndex = 96;
            knowledgeCenterLink1.TabStop = true;
            knowledgeCenterLink1.Text = "CALRELIO Knowledge";
            knowledgeCenterLink1.VisitedLinkColor = Color.FromArgb(5, 99, 193);
            knowledgeCenterLink1.LinkClicked += new LinkLabelLinkClickedEventHandler(knowledgeCenterLink1_LinkClicked);
            // 
            // lblBackupWarning1
            // 
            lblBackupWarning1.BackColor = Color.Transparent;
            lblBackupWarning1.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblBackupWarning1.ForeColor = Color.FromArgb(51, 63, 76);
            lblBackupWarning1.Location = new Point(-1, -2);
            lblBackupWarning1.Name = "lblBackupWarning1";
            lblBackupWarning1.Size = new Size(510, 42);
            lblBackupWarning1.TabIndex = 95;
            lblBackupWarning1.Text = "CALRELIO recommends backing up the database before upgrading. The last time any CALRELIO database was backed up was on {DATE/TIME}";
            // 
            // panel1
            // 
            panel1.BackgroundImage = Resources.WelcomeScreenGraphic;
            panel1.Controls.Add(lblConsolidatedLink);
            panel1.Controls.Add(lblConsolidatedBody);
            panel1.Controls.Add(lblConsolidatedHeader);
            panel1.Controls.Add(imgConsolidated);
            panel1.Controls.Add(pnlDbWarning);
            panel1.Controls.Add(pictureBox1);
            panel1.Controls.Add(lblAntiVirus);
            panel1.Controls.Add(lblValidationSkipped);
            panel1.Location = new Point(0, 166);
            panel1.Name = "panel1";
            panel1.Size = new Size(555, 205);
            panel1.TabIndex = 95;
            // 
            // lblConsolidatedLink
            // 
            lblConsolidatedLink.AutoSize = true;
            lblConsolidatedLink.Font = new Font("Verdana", 9F);
            lblConsolidatedLink.LinkColor = Color.FromArgb(5, 99, 193);
            lblConsolidatedLink.Location = new Point(363, 29);
            lblConsolidatedLink.Name = "lblConsolidatedLink";
            lblConsolidatedLink.Size = new Size(0, 14);
            lblConsolidatedLink.TabIndex = 100;
            lblConsolidatedLink.VisitedLinkColor = Color.FromArgb(5, 99, 193);
            lblConsolidatedLink.LinkClicked += new LinkLabelLinkClickedEventHandler(lblConsolidatedLink_LinkClicked);
            // 
            // lblConsolidatedBody
            // 
            lblConsolidatedBody.AutoSize = true;
            lblConsolidatedBody.BackColor = Color.Transparent;
            lblConsolidatedBody.Font = new Font("Verdana", 9F);
            lblConsolidatedBody.ForeColor = Color.FromArgb(51, 63, 76);
            lblConsolidatedBody.Location = new Point(23, 1);
            lblConsolidatedBody.MaximumSize = new Size(500, 0);
            lblConsolidatedBody.MinimumSize = new Size(500, 0);
            lblConsolidatedBody.Name = "lblConsolidatedBody";
            lblConsolidatedBody.Size = new Size(500, 14);
            lblConsolidatedBody.TabIndex = 99;
            // 
            // lblConsolidatedHeader
            // 
            lblConsolidatedHeader.AutoSize = true;
            lblConsolidatedHeader.BackColor = Color.Transparent;
            lblConsolidatedHeader.Font = new Font("Verdana", 9F, FontStyle.Bold);
            lblConsolidatedHeader.ForeColor = Color.FromArgb(51, 63, 76);
            lblConsolidatedHeader.Location = new Point(49, 0);
            lblConsolidatedHeader.MaximumSize = new Size(450, 0);
            lblConsolidatedHeader.MinimumSize = new Size(450, 0);
            lblConsolidatedHeader.Name = "lblConsolidatedHeader";
            lblConsolidatedHeader.Size = new Size(450, 14);
            lblConsolidatedHeader.TabIndex = 100;
            // 
            // imgConsolidated
            // 
            imgConsolidated.InitialImage = Resources.Warning16;
            imgConsolidated.Location = new Point(23, -9);
            imgConsolidated.Name = "imgConsolidated";
            imgConsolidated.Size = new Size(17, 23);
            imgConsolidated.TabIndex = 98;
            imgConsolidated.TabStop = false;
            // 
            // MaintenancePanel
            // 
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.FromArgb(249, 250, 248);
            Controls.Add(UpdateButton);
            Controls.Add(cbHidePanels);
            Controls.Add(rbRepair);
            Controls.Add(rbConfigure);
            Controls.Add(rbUpdate);
            Controls.Add(rbRemove);
            Controls.Add(panel1);
            Controls.Add(rbModify);
            MaximumSize = new Size(554, 376);
            MinimumSize = new Size(554, 376);
            Name = "MaintenancePanel";
            Size = new Size(554, 376);
            Controls.SetChildIndex(lblInfo, 0);
            Controls.SetChildIndex(rbModify, 0);
            Controls.SetChildIndex(panel1, 0);
            Controls.SetChildIndex(rbRemove, 0);
            Controls.SetChildIndex(rbUpdate, 0);
            Controls.SetChildIndex(rbConfigure, 0);
            Controls.SetChildIndex(rbRepair, 0);
            Controls.SetChildIndex(cbHidePanels, 0);
            Controls.SetChildIndex(lblHeading, 0);
            Controls.SetChildIndex(UpdateButton, 0);
            ((ISupportInitialize)pictureBox1).EndInit();
            pnlDbWarning.ResumeLayout(false);
            pnlDbWarning.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((ISupportInitialize)imgConsolidated).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
