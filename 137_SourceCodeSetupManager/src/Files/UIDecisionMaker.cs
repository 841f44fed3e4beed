/*
 * Decides which setup wizard panels come next and which components are selected, each time the
 * wizard's Main form calls ResetPanels. ResetPanels first works out feature-pack state from each
 * component's MSI file and install status. It then branches on the class name of the active panel
 * to helpers that edit dialog show levels, rewrite the install type, select or clear components
 * and fill database connection variables. Nearly all state is shared through Global
 * (ProductConfig, aDialogs, the database connection fields), plus two static fields here that keep
 * their values between calls. The usual order is Config.GetDialogs to rebuild Global.aDialogs,
 * then form.ResetNextPanels to apply that list to the panels after the active one.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.SetupManager.Panels;

namespace SourceCode.SetupManager.Files
{
    /// <summary>
    /// Holds only static members, so an instance carries no state; the two private static fields
    /// keep their values across ResetPanels calls for the life of the process.
    /// </summary>
    public class UIDecisionMaker
    {

        #region Private Variables
        /// <summary>
        /// Set by setCustomInstallPath when an uninstalled component has a custom install level.
        /// Nothing in this class clears it, so once it is true, setCustomInstallPanels keeps hiding
        /// MAINTENANCE dialogs on later Welcome visits.
        /// </summary>
        private static bool bCustom = false;
        /// <summary>
        /// Starts at the enum's default value. CheckDatabaseSettings overwrites it with the current
        /// install type unless it already holds FullNewInstall, so a recorded FullNewInstall sticks
        /// and keeps forcing FullNewInstall.
        /// </summary>
        private static SourceCode.Install.Common.SC_Product.INSTALLTYPE initInstallType = new SC_Product.INSTALLTYPE();
        #endregion

        /// <summary>
        /// Called with the wizard form to adjust panels and selections for the panel now active. An
        /// active index of -1 means no panel is shown yet, and only the initial install-path setup
        /// runs.
        /// </summary>
        public static void ResetPanels(Main form)
        {

            // Feature-pack detection only looks at components whose MSI file exists and whose
            // CustomType is at least Addon. An installed one sets bFeaturePackComponentInstalled
            // and clears bFeaturePackInstaller. An uninstalled one sets bFeaturePackInstaller only
            // while no installed one has been seen. So uninstalled-then-installed ends false,
            // installed-then-uninstalled ends false, and only uninstalled ones alone leave it
            // true. Neither flag is reset here first, and nothing here sets
            // bFeaturePackComponentInstalled back to false.
            foreach (SC_Component comp in Global.ProductConfig.Components)
            {
                if (File.Exists(comp.Msi) && comp.ComponentInstalled == true && comp.CustomType >= CustomInstallLevel.Addon)
                {
                    Global.bFeaturePackComponentInstalled = true;
                    Global.bFeaturePackInstaller = false;
                }
                else
                {
                    if (File.Exists(comp.Msi) && comp.ComponentInstalled == false && comp.CustomType >= CustomInstallLevel.Addon)
                    {
                        if (!Global.bFeaturePackComponentInstalled)
                        {
                            Global.bFeaturePackInstaller = true;
                        }
                    }
                }
            }

            // When this run acts as a feature-pack installer, each already installed component
            // gains the Addon setup-type bits, so later AinB(Addon, ...) tests in setUiPath and
            // checkConfigListPanel treat it as an addon.
            if (Global.bFeaturePackInstaller)
            {
                foreach (SC_Component comp in Global.ProductConfig.Components)
                {
                    if (comp.ComponentInstalled == true)
                    {
                        // The AinB guard keeps the XOR from toggling the Addon bits off again when
                        // ResetPanels runs more than once.
                        if (!AinB(SetupTypes.Addon, comp.SetupType))
                        {
                            comp.SetupType = comp.SetupType ^ SetupTypes.Addon;
                        }
                    }
                }
            }

            // Before any panel is shown, an installed product that is not being patched and has no
            // feature-pack component installed goes through setCustomInstallPath. Otherwise the
            // dialog list is just built for the current install type and UI type.
            if (form._activePanelIndex.Equals(-1))
            {

                if (Global.ProductConfig.ProductInstalled)
                {
                    if (Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.Patch && !Global.bFeaturePackComponentInstalled)
                    {
                        setCustomInstallPath();
                    }
                    else
                    {
                        Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);
                    }
                }

                return;
            }

            // Dispatch is on the runtime class name of the active panel, so renaming a panel class
            // drops it from this switch. Panel names with no case here leave everything unchanged.
            string currentPanelOjbectName = form._panels[form._activePanelIndex].GetType().Name;
            switch (currentPanelOjbectName)
            {
                case "MaintenancePanel":
                    setVersionCheckShowLogic();
                    break;

                case "WelcomePanel":

                    // AppArgs is null-checked first because the Command test would otherwise
                    // dereference it.
                    if (Global.ScenarioHandler.AppArgs != null && Global.ScenarioHandler.AppArgs.Command == CommandSwitch.GenerateSilentXML)
                    {
                        // setGenerateSilentXML runs before GetDialogs so the dialogs are built
                        // with the Std UI type it sets.
                        setGenerateSilentXML();
                        Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);
                    }
                    else if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Patch)
                    {
                        // In Patch mode the limited UI is used, and components are reached through
                        // ComponentTypes and GetComponent rather than the Components list.
                        Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Patch;
                        Global.bLimitedUI = true;
                        foreach (string compType in Global.ProductConfig.ComponentTypes)
                        {
                            // A component is selected for patching when it is already installed,
                            // or when it can install and its MSI file is present; every other
                            // component is cleared.
                            SC_Component component = Global.ProductConfig.GetComponent(compType);
                            // Logic for setting component selected
                            if ((Global.ProductConfig.GetComponent(compType) != null && component.ComponentInstalled) || (component.CanInstall && File.Exists(component.Msi)))
                            {
                                component.ComponentSelected = true;
                                
                                // Logic for determining which components should not be reconfigured or have their assemblies deployed.
                                if (((!File.Exists(component.Msi) || component.ComponentInstalled) && component.Updates.Count > 0))
                                {
                                    // If the component does not have an MSI to upgrade (or is installed) but does have updates, and is not
                                    // marked for re-configureation, remove its assemblies so that it does not get its configuration touched.
                                    if (!component.ReConfigureOnUpgrade)
                                    {
                                        SourceCodeLog.LogMsg("UIDecisionMaker", "Patching mode detected. Removing " + component.ComponentType + " configuration");
                                        // With these assemblies gone, removeUnnecessaryConfigPanel
                                        // on the Summary panel may find no installed component
                                        // holding assemblies and then drop the CONFIGPROGRESS
                                        // dialog.
                                        component.Assemblies.Clear();
                                    }
                                }
                            }
                            else
                            {
                                Global.ProductConfig.GetComponent(compType).ComponentSelected = false;
                            }
                        }
                        Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);
                    }
                    else
                    {
                        // The dialog list is built first because setCustomInstallPanels removes
                        // the MAINTENANCE entry from Global.aDialogs, which must already be
                        // filled. SetSelectedItems then selects exactly the components whose MSI
                        // file exists.
                        Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);
                        setCustomInstallPanels();
                        SetSelectedItems();
                    }

                    // Every Welcome branch ends by applying Global.aDialogs after this panel.
                    // reset then rebuilds once more, but only if the install type no longer
                    // matches Global.CurrentInstallType.
                    form.ResetNextPanels(form._panels[form._activePanelIndex] as BasePanel, Global.aDialogs);
                    reset(form);
                    break;

                case "DestinationPanel":
                    // checkConfigListPanel returns true when it has already rebuilt and reapplied
                    // the dialogs, and reset is then skipped so this does not happen twice.
                    if (checkConfigListPanel(form))
                        break;
                    else
                    {
                        reset(form);
                        break;
                    }

                case "ConfigListPanel":
                    // License transfers skip the database reload, so the license and connection
                    // variables are left untouched on this panel.
                    if (Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Transfer)) ||
                        Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.TransferSilent)))
                    {
                        break;
                    }
                    else
                    {
                        // The connection string is loaded before the calls that read variables and
                        // the database list. The license user and data variables are then blanked,
                        // and setDatabaseConnectionsEx writes the per-database connection tokens
                        // last.
                        Config.GetDbConnectionString();
                        Config.GetVarsFromDb();
                        Config.GetDbListEx();
                        Global.syncDbs();
                        Config.SetVariable("[LICENSEUSER]", string.Empty);
                        Config.SetVariable("[LICENSEDATA]", string.Empty);

                        setDatabaseConnectionsEx();
                    }
                    break;

                case "ComponentsPanel":
                    // Component choices made on this panel can change which dialogs apply, so the
                    // list is rebuilt and reapplied unconditionally, without the install-type
                    // comparison that reset makes.
                    Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);
                    form.ResetNextPanels(form._panels[form._activePanelIndex] as BasePanel, Global.aDialogs);
                    break;

                case "SmtpServer":
                    // Short-circuit evaluation means CheckDatabaseSettings runs only for these
                    // three types. Because it returns false for FullNewInstall, reset runs only
                    // when a FullUpgrade or NewDatabase install was just switched to
                    // FullNewInstall.
                    if ((Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FullNewInstall ||
                        Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FullUpgrade ||
                        Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.NewDatabase) && CheckDatabaseSettings())
                    {
                        reset(form);
                    }
                    else
                    {
                        break;
                    }
                    break;

                case "SummaryPanel":
                    // For these three types the per-database connection tokens are refreshed again
                    // before the summary, unless the license is a transfer.
                    if ((Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FullNewInstall ||
                        Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FullUpgrade ||
                        Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.NewDatabase))
                    {
                        if (!Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Transfer)) 
                            && !Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.TransferSilent)))
                            setDatabaseConnectionsEx();
                    }

                    // For Backout and Patch the CONFIGPROGRESS step may be dropped when nothing is
                    // left to configure, and the remaining dialogs are reapplied after this panel.
                    if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Backout ||
                        Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Patch)
                    {
                        removeUnnecessaryConfigPanel();
                        form.ResetNextPanels(form._panels[form._activePanelIndex] as BasePanel, Global.aDialogs);
                    }
                    break;
            }
        }

        /// <summary>
        /// Removes ".config LOGON progress end" if nothing to configure
        /// </summary>
        private static void removeUnnecessaryConfigPanel()
        {
            // Configuration is kept only if some installed component still has assemblies. For
            // example, if the Patch branch on the Welcome panel cleared the assemblies of every
            // installed component, the step is removed.
            bool componentWithAssembliesIsInstalled = false;
            foreach (SC_Component component in Global.ProductConfig.Components)
            {
                if (component.ComponentInstalled && component.Assemblies.Count > 0)
                {
                    componentWithAssembliesIsInstalled = true;
                }
            }

            if (!componentWithAssembliesIsInstalled)
            {
                // Each Global.aDialogs entry is an ArrayList whose first element names the dialog.
                // Only the first CONFIGPROGRESS entry is removed, and the break also stops the
                // loop from skipping an index after RemoveAt.
                for (int i = 0; i < Global.aDialogs.Count; i++)
                {
                    if (((ArrayList)Global.aDialogs[i])[0].ToString().Equals("CONFIGPROGRESS"))
                    {
                        Global.aDialogs.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Prepares for generating a silent-install XML: it sets the install execution path and the
        /// Std UI, and selects every component whether or not its MSI exists.
        /// </summary>
        private static void setGenerateSilentXML()
        {
            Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Install;
            Global.ProductConfig.UItype = UITYPE.Std;
            foreach (SC_Component component in Global.ProductConfig.Components)
            {
                component.ComponentSelected = true;
            }
        }

        private static void setCustomInstallPanels()
        {
            // Does nothing unless setCustomInstallPath has earlier found an uninstalled component
            // with a custom install level.
            if (bCustom)
            {
                SC_DialogList dialogList;
                SC_Dialog dialogMaintenance;
                //customize show logic for install path panels

                foreach (SC_Component component in Global.ProductConfig.Components)
                {

                    // TryGetValue skips components with no dialog list or no MAINTENANCE dialog.
                    // Both the current and the initial level arrays are set to HIDE_NEXT, one
                    // entry for each existing level, so the two stay in step.
                    if (Global.ProductConfig.Dialogs.ComponentDialogList.TryGetValue(component.ComponentType, out dialogList)
                        && dialogList.DialogList.TryGetValue("MAINTENANCE", out dialogMaintenance))
                    {
                        UILEVEL[] levels = new UILEVEL[dialogMaintenance.DialogLevel.Length];
                        for (int i = 0; i < levels.Length; i++)
                            levels[i] = UILEVEL.HIDE_NEXT;

                        dialogMaintenance.DialogLevel = levels;
                        dialogMaintenance.SetInitDialogLevel(levels);
                    }

                }

                //remove MAINTENANCE from initdialogs
                for (int i = 0; i < Global.aDialogs.Count; i++)
                {
                    // Also drops the first MAINTENANCE entry from the already built
                    // Global.aDialogs, so the change takes effect without calling GetDialogs
                    // again.
                    if (((ArrayList)Global.aDialogs[i])[0].ToString().Equals("MAINTENANCE"))
                    {
                        Global.aDialogs.RemoveAt(i);
                        break;
                    }
                }
                // Global_Setup.bModify is set whenever the custom path applies.
                Global_Setup.bModify = true;
            }
        }

        /// <summary>
        /// Turns an existing installation into a custom maintenance install when any component has
        /// a CustomType other than None and is not yet installed. The scan stops at the first such
        /// component.
        /// </summary>
        private static void setCustomInstallPath()
        {

            foreach (SC_Component comp in Global.ProductConfig.Components)
            {
                if (!comp.CustomType.Equals(CustomInstallLevel.None) && !comp.ComponentInstalled)
                {
                    bCustom = true;
                    break;
                }
            }

            if (bCustom)
            {

                SetSelectedItems();
                // Selection follows MSI presence, and then the install type becomes
                // Maintenance_CustomInstall with the Std UI.
                Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.Maintenance_CustomInstall;
                Global.ProductConfig.UItype = UITYPE.Std;
                foreach (SC_Component comp in Global.ProductConfig.Components)
                {
                    // Every component's WELCOME dialog gets LOAD at all its levels, both current
                    // and initial. Unlike setCustomInstallPanels, this indexes ComponentDialogList
                    // directly, so each component type needs an entry there.
                    if (Global.ProductConfig.Dialogs.ComponentDialogList[comp.ComponentType].DialogList.ContainsKey("WELCOME"))
                    {
                        int s = Global.ProductConfig.Dialogs.ComponentDialogList[comp.ComponentType].DialogList["WELCOME"].DialogLevel.Length;
                        UILEVEL[] loadLvl = new UILEVEL[s];
                        for (int i = 0; i < s; i++)
                            loadLvl[i] = UILEVEL.LOAD;

                        Global.ProductConfig.Dialogs.ComponentDialogList[comp.ComponentType].DialogList["WELCOME"].DialogLevel = loadLvl;
                        Global.ProductConfig.Dialogs.ComponentDialogList[comp.ComponentType].DialogList["WELCOME"].SetInitDialogLevel(loadLvl);
                    }
                }
                // GetDialogs runs only after the install type and the dialog levels have changed,
                // so the list is built for the custom maintenance path.
                Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);
            }
        }

        /// <summary>
        /// Selects a component when its MSI file exists or it has at least one update, and clears
        /// it otherwise. Unlike SetSelectedItems, updates alone are enough to select it.
        /// </summary>
        private static void SetPatchSelectedItems()
        {
            foreach (SC_Component comp in Global.ProductConfig.Components)
            {
                if (File.Exists(comp.Msi) || comp.Updates.Count > 0)
                {
                    comp.ComponentSelected = true;
                }
                else
                {
                    comp.ComponentSelected = false;
                }
            }
        }

        /// <summary>
        /// Selects component if installer exists
        /// </summary>
        private static void SetSelectedItems()
        {
            // File.Exists returns false for a null, empty or missing path, so components without
            // an MSI file on disk are cleared. Selection is recomputed for every component,
            // overwriting earlier choices.
            foreach (SC_Component comp in Global.ProductConfig.Components)
            {
                if (File.Exists(comp.Msi))
                {
                    comp.ComponentSelected = true;
                }
                else
                {
                    comp.ComponentSelected = false;
                }
            }
        }

        /// <summary>
        /// When VersionCheckTimeout is zero or Global.bRemove is set, each component's VERSIONCHECK
        /// dialog is hidden at every level with HIDE_NEXT. Only DialogLevel is replaced here, and
        /// the initial levels are left as they were.
        /// </summary>
        public static void setVersionCheckShowLogic()
        {
            if (Global.ProductConfig.VersionCheckTimeout.Equals(0) || Global.bRemove)
            {
                SC_DialogList dialogList;
                SC_Dialog dialogCheckVersion;
                foreach (KeyValuePair<string, SC_DialogList> dialogs in Global.ProductConfig.Dialogs.ComponentDialogList)
                {
                    // Looking up the enumerated key yields the same list as dialogs.Value;
                    // components without a VERSIONCHECK dialog are skipped.
                    if (Global.ProductConfig.Dialogs.ComponentDialogList.TryGetValue(dialogs.Key, out dialogList)
                        && dialogList.DialogList.TryGetValue("VERSIONCHECK", out dialogCheckVersion))
                    {
                        UILEVEL[] levels = new UILEVEL[dialogCheckVersion.DialogLevel.Length];
                        for (int i = 0; i < levels.Length; i++)
                        {
                            levels[i] = UILEVEL.HIDE_NEXT;
                        }

                        dialogCheckVersion.DialogLevel = levels;
                    }
                }

            }
        }

        /// <summary>
        /// For each database of the current data structure, derives its runtime connection from the
        /// current connection and publishes it through that connection's tokens.
        /// </summary>
        private static void setDatabaseConnectionsEx()
        {
            foreach (SourceCode.Install.Common.Classes.ProductConfig.CfgDatabaseInfo database in Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases)
            {
                // set dbcurrentconnection if missing
                if (Global.dbCurrentConnection.ConnectionString == null)
                {
                    // When no current connection has been set yet (CheckDBConnections sets one),
                    // the master connection parsed from Global.sDbConnectionString is used
                    // instead. Once it is filled, later passes leave it alone.
                    Global.dbCurrentConnection.ConnectionString = DatabaseFunctions.GetDBConnectionInfo(Global.sDbConnectionString).MasterConnectionString;
                }

                // string.Replace is case-sensitive and replaces every "master". For example,
                // Server=S1;Database=master with a DatabaseName of Data1 becomes
                // Server=S1;Database=Data1. The name is read from the existing RuntimeDbInfo,
                // which must therefore already be set, and that object is then replaced by the
                // parsed result.
                database.MainConnection.RuntimeDbInfo = DatabaseFunctions.GetDBConnectionInfo(Global.dbCurrentConnection.ConnectionString.Replace("master", database.MainConnection.RuntimeDbInfo.DatabaseName));

                // The connection string, database name and server are written to the variables
                // named by this connection's three tokens.
                Config.SetVariable(database.MainConnection.ConnectionStringToken, database.MainConnection.RuntimeDbInfo.ConnectionString);
                Config.SetVariable(database.MainConnection.DbNameToken, database.MainConnection.RuntimeDbInfo.DatabaseName);
                Config.SetVariable(database.MainConnection.ServerToken, database.MainConnection.RuntimeDbInfo.Server);
            }
        }

        /// <summary>
        /// Checks database settings. If they are not valid, set the install type to blanket install.
        /// </summary>
        private static bool CheckDatabaseSettings()
        {
            // Returns true only when it has changed the install type to FullNewInstall, which
            // tells the SmtpServer case to rebuild panels. An install that is already
            // FullNewInstall returns false at once, with no database check.
            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FullNewInstall)
            {
                return false;
            }

            // initInstallType is overwritten only while it does not hold FullNewInstall, so a
            // recorded FullNewInstall keeps winning on later calls.
            bool ok = CheckDBConnections();
            if (initInstallType != SC_Product.INSTALLTYPE.FullNewInstall)
            {
                initInstallType = Global.ProductConfig.InstallType;
            }

            // Failing connections or permissions fall back to FullNewInstall. Otherwise the type
            // becomes FullUpgrade and false is returned; for example, NewDatabase with valid
            // connections becomes FullUpgrade with no panel rebuild here.
            if (!ok || Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FullNewInstall || initInstallType == SC_Product.INSTALLTYPE.FullNewInstall)
            {
                Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.FullNewInstall;
            }
            else
            {
                Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.FullUpgrade;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks all system, data, security, and security audit DB connections
        /// </summary>
        /// <returns>
        /// True if db's are all valid. 
        /// False if at least 1 db is invalid.
        /// </returns>
        private static bool CheckDBConnections()
        {
            // Validates against the connection string of the data structure selected by
            // DataStructureType. On success that connection becomes Global.dbCurrentConnection,
            // which setDatabaseConnectionsEx later uses as the base for each database, and
            // userHasDbPermissions decides the result.
            SourceCode.Install.Common.Classes.ProductConfig.CfgDataStructure cfgDataModel = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType];
            bool dbValidationOverall = DatabaseFunctions.ValidDBconnections(cfgDataModel, cfgDataModel.ConnectionString) == DatabaseFunctions.CONNECTION.Valid;

            if (dbValidationOverall)
            {
                Global.dbCurrentConnection = DatabaseFunctions.GetDBConnectionInfo(cfgDataModel.ConnectionString);
                return userHasDbPermissions();
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks all system, data, security, and security audit DB connections
        /// </summary>
        /// <returns>
        /// True if db's are all valid. 
        /// False if at least 1 db is invalid.
        /// </returns>
        private static bool userHasDbPermissions()
        {
            // Runs the same ValidDBconnections call on the same data structure and connection
            // string, and returns whether it reports Valid.
            SourceCode.Install.Common.Classes.ProductConfig.CfgDataStructure cfgDataModel = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType];
            return DatabaseFunctions.ValidDBconnections(cfgDataModel, cfgDataModel.ConnectionString) == DatabaseFunctions.CONNECTION.Valid;
        }

        private static void reset(Main form)
        {
            // Rebuilds and reapplies the dialogs only when the install type differs from
            // Global.CurrentInstallType; with no change it does nothing.
            if (Global.CurrentInstallType != Global.ProductConfig.InstallType)
            {
                Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);
                form.ResetNextPanels(form._panels[form._activePanelIndex] as BasePanel, Global.aDialogs);
            }
        }

        private static bool checkConfigListPanel(Main form)
        {
            // For FullUpgrade, Maintenance, NewDatabase and DatabaseUpgrade, checks that the
            // selected components that need updating can be installed, and downgrades the install
            // type when one cannot. bPass starts true, and the method returns true only when it
            // failed and the dialogs were rebuilt.
            bool bPass = true;

            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FullUpgrade ||
                    Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Maintenance ||
                    Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.NewDatabase ||
                    Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.DatabaseUpgrade)
            {
                // setUiPath first recomputes every selection for the current install type, and the
                // loop below then corrects it.
                setUiPath();

                foreach (SC_Component comp in Global.ProductConfig.Components)
                {
                    bool updateAssemblies = false;

                    // The rule is the same for all four types: a component whose SetupType holds
                    // all of the SetupTypes.All bits or all of the Addon bits needs updating,
                    // unless it has alternate components.
                    if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FullUpgrade ||
                    Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.NewDatabase)
                    {
                        if (AinB(SetupTypes.All, comp.SetupType))
                        {
                            updateAssemblies = true;
                        }
                    }

                    if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Maintenance ||
                       Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.DatabaseUpgrade)
                    {
                        if (AinB(SetupTypes.All, comp.SetupType))
                        {
                            updateAssemblies = true;
                        }
                    }

                    if (AinB(SetupTypes.Addon, comp.SetupType))
                    {
                        updateAssemblies = true;
                    }

                    if (updateAssemblies && comp.AlternateComponents.Count > 0)
                    {
                        updateAssemblies = false;
                    }

                    // && binds tighter than ||, so this branch is reached by a non-installable
                    // component that needs updating and has no alternates, or by any component
                    // with OneChildRequired; only selected ones are then checked.
                    if (comp.CanInstall == false && updateAssemblies && comp.AlternateComponents.Count.Equals(0) || comp.OneChildRequired)
                    {
                        if (comp.ComponentSelected)
                        {
                            if (comp.OneChildRequired)
                            {
                                //need to check for direct dependants.  
                                bool childFound = false;
                                // A direct dependant is one whose DependantType equals this
                                // ComponentType. comp.ComponentSelected is already true here, so a
                                // child counts as found when it can install, and non-installable
                                // children are cleared.
                                foreach (SC_Component comp2 in Global.ProductConfig.Components)
                                {
                                    if (comp2.DependantType == comp.ComponentType)
                                    {
                                        if (comp2.CanInstall && comp.ComponentSelected)
                                        {
                                            childFound = true;
                                        }
                                        else
                                        {
                                            comp2.ComponentSelected = false;
                                        }
                                    }
                                }

                                // When a child is found, each dependant is selected exactly when
                                // it can install, and continue skips the alternates check at the
                                // end of the loop.
                                if (childFound)
                                {
                                    comp.ComponentSelected = true;
                                    foreach (SC_Component comp3 in Global.ProductConfig.Components)
                                    {
                                        if (comp3.DependantType == comp.ComponentType)
                                        {
                                            comp3.ComponentSelected = comp3.CanInstall ? true : false;
                                        }
                                    }
                                    continue;
                                }
                                else
                                {
                                    // With no installable child, a component that needed updating
                                    // fails the whole check and stops the loop; otherwise only
                                    // this component is cleared.
                                    if (updateAssemblies)
                                    {
                                        bPass = false;
                                        break;
                                    }
                                    else
                                    {
                                        comp.ComponentSelected = false;
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                // Reached only by a non-installable component that needs updating
                                // and has no alternates, so the count is zero and bPass fails, but
                                // the loop keeps going instead of breaking.
                                if (comp.AlternateComponents.Count.Equals(0))
                                {
                                    bPass = false;
                                    continue;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                    }

                    // Components that cannot install, are not installed and have alternates are
                    // cleared; components that reached a continue above skip this step.
                    if (comp.CanInstall == false && comp.ComponentInstalled == false && comp.AlternateComponents.Count > 0)
                    {
                        comp.ComponentSelected = false;
                    }
                }

                // On failure FullUpgrade becomes NewDatabase and Maintenance becomes
                // DatabaseUpgrade. NewDatabase and DatabaseUpgrade stay as they are, and the
                // dialogs are rebuilt and reapplied in every case.
                if (!bPass)
                {

                    if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FullUpgrade)
                    {
                        Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.NewDatabase;
                    }
                    if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Maintenance)
                    {
                        Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.DatabaseUpgrade;
                    }

                    Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);
                    form.ResetNextPanels(form._panels[form._activePanelIndex] as BasePanel, Global.aDialogs);
                }
            }

            // Inverted so that true tells the DestinationPanel case the panels were already reset.
            return !bPass;
        }

        /// <summary>
        ///  Sets the component stypes based on install type
        /// </summary>
        public static void setUiPath()
        {
            // cb_Enabled marks a component as fitting the install type: Std setup types for
            // FullUpgrade, NewDatabase and FullNewInstall, Ent types for Maintenance and
            // DatabaseUpgrade, and Addon types for any install type.
            for (int c = 0; c < Global.ProductConfig.Components.Count; c++)
            {
                SC_Component comp = Global.ProductConfig.Components[c];
                bool cb_Enabled = false;

                if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FullUpgrade ||
                    Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.NewDatabase ||
                    Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FullNewInstall)
                {
                    if (AinB(SetupTypes.Std, comp.SetupType))
                    {
                        cb_Enabled = true;
                    }
                }

                if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Maintenance ||
                    Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.DatabaseUpgrade)
                {
                    if (AinB(SetupTypes.Ent, comp.SetupType))
                    {
                        cb_Enabled = true;
                    }
                }

                if (AinB(SetupTypes.Addon, comp.SetupType))
                {
                    cb_Enabled = true;
                }

                // A component with neither an MSI on disk nor an existing installation is never
                // selected. For example, in a Maintenance install an installed component holding
                // all Addon bits is selected, because the Addon test sets cb_Enabled for any
                // install type.
                if (File.Exists(comp.Msi) == false && comp.ComponentInstalled == false)
                {
                    comp.ComponentSelected = false;
                }
                else
                {
                    if (AinB(SetupTypes.All, comp.SetupType) || AinB(SetupTypes.Addon, comp.SetupType))
                    {
                        comp.ComponentSelected = cb_Enabled ? true : false;
                    }
                    else
                    {
                        if (AinB(SetupTypes.None, comp.SetupType) || comp.CanInstall == false)
                        {
                            comp.ComponentSelected = false;
                        }
                        else
                        {
                            if (comp.OneChildRequired == false)
                            {
                                comp.ComponentSelected = cb_Enabled ? true : false;
                            }
                            else
                            {
                                // A OneChildRequired component is selected only when at least one
                                // component that can install names it as DependantType, and even
                                // then only if cb_Enabled is true.
                                bool bChildCanInstall = false;
                                foreach (SC_Component comp2_Children in Global.ProductConfig.Components)
                                {
                                    if (comp2_Children.CanInstall && comp2_Children.DependantType.Equals(comp.ComponentType))
                                    {
                                        bChildCanInstall = true;
                                        break;
                                    }
                                }

                                if (bChildCanInstall)
                                {
                                    comp.ComponentSelected = cb_Enabled ? true : false;
                                }
                                else
                                {
                                    comp.ComponentSelected = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when every bit of A is also set in B: A = Addon with B = Std | Addon gives
        /// true, A = Std | Addon with B = Addon gives false, and an A with no bits set matches any
        /// B. Both parameters are SetupTypes, so the type comparison passes and the mask test
        /// decides.
        /// </summary>
        public static bool AinB(SetupTypes A, SetupTypes B)
        {
            if (A.GetType() != B.GetType())
            {
                return false;
            }
            else
            {
                return (A & B) == A;
            }
        }
    }
}
