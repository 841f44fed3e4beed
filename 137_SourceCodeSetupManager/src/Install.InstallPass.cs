/*
 * Runs one complete setup pass for the chosen scenario (install, upgrade, patch, repair, modify or
 * remove), all on the worker thread. It first records scenario values in the Config variable
 * store: legacy authentication modes, trust levels and the database version. It then saves
 * settings from existing web.config, server and registry locations before any MSI touches them,
 * and starts or stops services and installs Windows features and redistributables. Next it walks
 * the supplied component list, installing, patching, repairing or removing each MSI. Finally it
 * restores the saved settings, rewrites connection strings and removes leftovers. Failures are
 * logged through the outer catch, and WorkerProcessFinishedEvent is raised either way.
 */
using System;
using System.Collections.Generic;
using SourceCode.Install.Common;
using System.ServiceProcess;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using SourceCode.Install.VariableStore;
using SourceCode.Install;
using SourceCode.Install.Windows;
using System.Data.SqlClient;
using SourceCode.Configuration;
using SourceCode.SetupManager.Files;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Classes;
using IO = SourceCode.Install.Common.Classes.IO;
using System.Windows;

namespace SourceCode.SetupManager
{
    internal partial class Install
    {
        /// <summary>
        /// Entry point for the worker thread. components is the list to process, in order. Its
        /// index, counted by iCounter, is what every ComponentEventHandlerArgs and iInstallingItem
        /// report back to the UI. instWkr is used only when the unconfigure routines run in the
        /// remove and modify scenarios. State is shared with the rest of the class through Config
        /// variables and the static Global and Global_Setup fields, not through return values.
        /// </summary>
        public void install(InstallerWorker instWkr, List<SourceCode.Install.Common.SC_Component> components)
        {
            // Caching is switched off before any InstallChecker lookup. Later checks such as
            // IsProductInstalledByGUID and GetInstallDirectoryByGUID are made right after this
            // pass installs or removes MSIs, and their answers must reflect those changes rather
            // than the state seen at startup.
            InstallChecker.CachingEnabled = false;

            // Stores the scenario name (for example Upgrade or Remove) as text, so any later code
            // that reads [CURRENT_INSTALL_STATE] from the variable store sees the same path that
            // this method branches on.
            Config.SetVariable("[CURRENT_INSTALL_STATE]", Global.ScenarioHandler.ExecutionPath.ToString());

            // Enroll the build
            SourceCode.SetupManager.Files.PatchHelper.EnrollBuild(Global.LicenseFolderPath);

            // Opens an indented trace block. It is closed by the WriteUnindent at the end of the
            // try on success, or by the one in the catch when an exception escapes.
            SourceCode.Install.Common.Classes.SC_Trace.WriteIndent("Starting main installer thread...");

            try
            {
                // [LICENSEDPRODUCT] is filled only when it is still empty, so any value set
                // earlier is kept. It is set only for the two base license types, as the license
                // text with spaces removed: a license string "Some Type" would be stored as
                // "SomeType".
                if (Config.VariableEmpty("[LICENSEDPRODUCT]"))
                {
                    // The double cast leaves the enum value unchanged. Helper.GetStringValue turns
                    // the enum member into the string that is compared, case-sensitively, with
                    // ProductConfig.LicenseType. The same comparison is repeated for every license
                    // check in this method.
                    if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.belbera))
                        || Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.blackpoint)))
                    {
                        Config.SetVariable("[LICENSEDPRODUCT]", Global.ProductConfig.LicenseType.Replace(" ", string.Empty));
                    }
                }

                // The build number and product version go into the store before StartLogging
                // below, so they appear in the logged variable dump.
                Config.SetVariable("[BUILDNUMBER]", Global.ProductConfig.BuildNumber);
                Config.SetVariable("[PRODUCTVERSION]", Global.ProductConfig.Version);

                //This is a workaround for reinstalling the the CALRELIO Portal that was removed during the previous
                //remove/modify/repair transaction.
                //Work-around: force removal of all installed aspx files from gac
                if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.belbera_smartforms))
                    && Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Configure)
                {
                    // This branch runs only for the belbera_smartforms license type, and never on
                    // the Configure path, which skips it and only traces that the GAC files are
                    // kept.
                    SC_Trace.Write("Remove gac files.");
                    // The key is opened writable because matching values are deleted from it. Its
                    // values list assemblies that Windows Installer has registered in the GAC.
                    var openSubKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Installer\Assemblies\Global", true);
                    // GetValueNames returns a copy of the names as an array, so deleting values
                    // inside the loop does not disturb the iteration.
                    foreach (var key in openSubKey.GetValueNames())
                    {
                        if (key.Contains("SourceCode.WebDesigner.WebForms"))
                        {
                            // Every value whose name contains the WebForms assembly name is
                            // removed, not just the first one. The installer's registration is
                            // cleared before the assembly files themselves are taken out of the
                            // GAC.
                            openSubKey.DeleteValue(key);
                            SC_Trace.Write("Remove file installer gac lock");
                        }
                    }

                    // Runs after the registry values are gone. RemoveGACFiles is given the same
                    // assembly name filter used in the registry loop.
                    FileRegister.RemoveGACFiles("SourceCode.WebDesigner.WebForms");
                }
                else
                {
                    SC_Trace.Write("Do not remove gac files.");
                }


                // Only on upgrade: the current authentication mode of each existing web
                // application is read before the new MSIs replace the sites, so the configure
                // steps can reapply it.
                if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Upgrade)
                {
                    // Each [*_LEGACY_AUTH] variable is computed only when it is still empty and
                    // its component is present, so a value supplied earlier wins. For the
                    // workspace entry, the mode is read from the ViewFlow application of the site
                    // named in the variable store.
                    if (Config.VariableEmpty("[VIEWFLOW_LEGACY_AUTH]") && Global.ProductConfig.GetComponent("WORKSPACE").ComponentPresent)
                    {
                        Config.SetVariable("[VIEWFLOW_LEGACY_AUTH]", IIS7WebFunctions.GetAuthTypeSingle(Config.GetVariable("[K2SITENAME]"), "ViewFlow"));
                    }

                    if (Config.VariableEmpty("[DESIGNER_LEGACY_AUTH]") && Global.ProductConfig.GetComponent("WEB_SF").ComponentPresent)
                    {
                        // If the designer site still exists, its real mode is read. If not, the
                        // mode defaults to "Windows" on a domain-joined machine and to "Forms"
                        // otherwise. For example, a workgroup server with no site gets "Forms".
                        if (IIS7WebFunctions.SiteNameExists(Config.GetVariable("[K2SFSITENAME]")))
                            Config.SetVariable("[DESIGNER_LEGACY_AUTH]", IIS7WebFunctions.GetAuthTypeSingle(Config.GetVariable("[K2SFSITENAME]"), "Designer"));
                        else
                            Config.SetVariable("[DESIGNER_LEGACY_AUTH]", SourceCode.Install.Common.Classes.Network.IsInDomain() ? "Windows" : "Forms");
                    }

                    if (Config.VariableEmpty("[RUNTIME_LEGACY_AUTH]") && Global.ProductConfig.GetComponent("RUNTIME_SF").ComponentPresent)
                    {
                        // The same rule as for the designer, applied to the runtime site and its
                        // Runtime application.
                        if (IIS7WebFunctions.SiteNameExists(Config.GetVariable("[K2RUNTIMESITENAME]")))
                            Config.SetVariable("[RUNTIME_LEGACY_AUTH]", IIS7WebFunctions.GetAuthTypeSingle(Config.GetVariable("[K2RUNTIMESITENAME]"), "Runtime"));
                        else
                            Config.SetVariable("[RUNTIME_LEGACY_AUTH]", SourceCode.Install.Common.Classes.Network.IsInDomain() ? "Windows" : "Forms");
                    }
                }

                // The database version is read from a different key depending on the license:
                // "VERSION" for the belbera license and "SF_VERSION" for all others. Both read the
                // host server connection string, and the result is stored as text in
                // [CURRENTDBVERSION].
                if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.belbera)))
                {
                    Config.SetVariable("[CURRENTDBVERSION]", SourceCode.Install.Common.DatabaseFunctions.GetDbVersion(Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]"), "VERSION").ToString());
                }
                else
                {
                    Config.SetVariable("[CURRENTDBVERSION]", SourceCode.Install.Common.DatabaseFunctions.GetDbVersion(Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]"), "SF_VERSION").ToString());
                }


                // Each trust value is looked up in the existing web.config of a present web
                // component. Its result is stored lower-cased, so a Boolean result would appear as
                // "true" or "false". Components that are not present leave their [TRUSTFOUND_*]
                // variable untouched.
                if (Global.AnyComponentPresent(new string[] { "WEB_SF" }))
                {
                    Config.SetVariable("[TRUSTFOUND_DESIGNER]", GetTrust(System.IO.Path.Combine(Global.ProductConfig.InstallDir, "CALRELIO smartforms Designer\\Web.config")).ToString().ToLower());
                }

                if (Global.AnyComponentPresent(new string[] { "RUNTIME_SF" }))
                {
                    Config.SetVariable("[TRUSTFOUND_RUNTIME]", GetTrust(System.IO.Path.Combine(Global.ProductConfig.InstallDir, "CALRELIO smartforms Runtime\\Web.config")).ToString().ToLower());
                }

                if (Global.AnyComponentPresent(new string[] { "WORKSPACE" }))
                {
                    Config.SetVariable("[TRUSTFOUND_VIEWFLOW]", GetTrust(System.IO.Path.Combine(Global.ProductConfig.InstallDir, "WebServices\\ViewFlow\\Web.config")).ToString().ToLower());
                }

                // The total progress count grows by one for each upgrade item, because each
                // upgrade item later reports one progress step when its old product code is
                // uninstalled. With 10 steps already counted and 3 upgrade items, the total
                // becomes 13.
                TotalProgressSetEvent(iTotalProgress + Global.ProductConfig.UpgradeItems.Count);

                // [POINTTOPEARLUPGRADE] is set only when there is at least one old product to
                // upgrade and the license is the belbera type. Otherwise the variable keeps
                // whatever value it had.
                if (Global.ProductConfig.UpgradeItems.Count > 0 && Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.belbera)))
                {
                    Config.SetVariable("[POINTTOPEARLUPGRADE]", "true");
                }

                // Print out all variables from the variable store.
                Config.StartLogging();

                // We need to do the conversion before we put in the license file..
                // Some of the old licenses have < 3 contributors and caused an issue.
                if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Upgrade)
                {
                    // The claims conversion runs only on the upgrade path and only for present
                    // components. A false result is logged as an error, but the install carries on
                    // with the unconverted file.
                    if (Global.ProductConfig.GetComponent("RUNTIME_SF").ComponentPresent)
                    {
                        SC_Trace.Write("Do runtime conversion");
                        if (!ConvertClaimsConfig.ConvertWebConfigClaims(System.IO.Path.Combine(Global.ProductConfig.InstallDir, "CALRELIO SmartForms Runtime\\Web.config"), Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]")))
                        {
                            SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(), "Unable to Convert Web Config Claims", SourceCode.Install.Common.SourceCodeLog.MSG_ID.Error);
                        }
                    }

                    // Same conversion for the designer web.config, which uses the same host server
                    // connection string.
                    if (Global.ProductConfig.GetComponent("WEB_SF").ComponentPresent)
                    {
                        SC_Trace.Write("Do designer conversion");
                        if (!ConvertClaimsConfig.ConvertWebConfigClaims(System.IO.Path.Combine(Global.ProductConfig.InstallDir, "CALRELIO SmartForms Designer\\Web.config"), Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]")))
                        {
                            SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(), "Unable to Convert Web Config Claims", SourceCode.Install.Common.SourceCodeLog.MSG_ID.Error);
                        }
                    }

                }
                else
                {
                    SC_Trace.Write("Skip claims converison");
                }


                // Starts empty. It is filled by the update, remove, repair and modify block below,
                // used to read the host server connection string, and used again in the component
                // loop to work out the old install path.
                string oldConfigFilePath = string.Empty;
                // Path.GetDirectoryName returns the parent of the install directory, and a
                // trailing backslash is added when missing. For example, C:\Prog\App gives
                // C:\Prog\. A root path such as C:\ gives null, and the padding is then skipped.
                string installDirSansConfig = System.IO.Path.GetDirectoryName(Global.ProductConfig.InstallDir);
                if (!string.IsNullOrEmpty(installDirSansConfig))
                {
                    if (!installDirSansConfig.EndsWith(@"\"))
                        installDirSansConfig = installDirSansConfig + @"\";
                }
                //Reg keys cleanup (for CALRELIO Setup manager V4)
                cleanupKeysIterator();
                //ensure we have a CALRELIO temp folder to run recon in
                ensureTempPathExists();

                // GAC maintenance runs only when updating is allowed and the scenario is not
                // Remove. The total count is raised by one extra step, and that step is reported
                // at once.
                if (Global_Setup.bAlowUpdate && Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Remove)
                {
                    TotalProgressSetEvent(iTotalProgress + Global.ProductConfig.UpgradeItems.Count + 1);
                    TotalProgressUpdateEvent(new ProgressUpdateEventHandlerArgs(1));

                    // Each branch below ends with StopProgTimer, so the timer started here is
                    // stopped whichever license type applies.
                    StartProgTimer();
                    ProgressMessageUpdateEvent("Global Assembly Cache Maintenance ");
                    

                    // Unload current GAC assemblies
                    if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.belbera))
                        || Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.blackpoint)))
                    {
                        // For the two base license types, all of the product's GAC assemblies are
                        // removed, and the returned list is written to the log. The smartforms
                        // license type uses its own removal routine.
                        string fileRemoveList = FileRegister.RemoveGACFiles();
                        StopProgTimer();
                        SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(), "GAC files removed: " + fileRemoveList, SourceCode.Install.Common.SourceCodeLog.MSG_ID.Information);
                    }
                    else if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.blackpoint_smartforms)))
                    {
                        string fileRemoveList = FileRegister.RemoveSmartFormsGACFiles();
                        StopProgTimer();
                        SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(), "GAC files removed: " + fileRemoveList, SourceCode.Install.Common.SourceCodeLog.MSG_ID.Information);
                    }
                    else
                        StopProgTimer();
                }

                // On upgrade with a base license, the desktop icon is backed up before the old
                // MSIs are uninstalled later in this pass.
                if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Upgrade)
                {
                    if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.belbera))
                        || Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.blackpoint)))
                    {
                        BackupDesktopIcon();
                    }
                }

                // Claims-related sections are copied out of each web.config before the MSIs
                // rewrite those files. Removal skips this step because nothing is reinstalled.
                if (Global.ProductConfig.InstallType != SourceCode.Install.Common.SC_Product.INSTALLTYPE.Removal)
                {
                    // Preserve designer client AUXILLARY security settings
                    List<string> xmlPathFilter = new List<string>()
                    {
                        "configSections|First",
                        "appSettings/add[@key='FederationMetadataLocation']",
                        "location[@path='FederationMetadata']|After:connectionStrings",
                        "system.webServer/modules/add[@name='WSFederationAuthenticationModule']",
                        "system.webServer/modules/add[@name='SessionAuthenticationModule']",
                        "system.web/httpModules/add[@name='WSFederationAuthenticationModule']",
                        "system.web/httpModules/add[@name='SessionAuthenticationModule']",
                        "microsoft.identityModel",
                        "system.identityModel.services|After:configSections",
                        "system.identityModel|After:configSections",
                    };

                    // Entries without a '|' are plain paths. The others carry a suffix after the
                    // '|', such as First or After:connectionStrings, which PreserveConfigNodes
                    // reads. The saved nodes are returned through out parameters into Global
                    // fields, so code outside this method can reattach them later.
                    if (Global.ProductConfig.GetComponent("WEB_SF").ComponentPresent)
                    {
                        string designerConfig = System.IO.Path.Combine(Global.ProductConfig.InstallDir, "CALRELIO smartforms Designer\\web.config");
                        string ewDesignerConfig = System.IO.Path.Combine(Global.ProductConfig.InstallDir, @"CALRELIO smartforms Designer\Workflow\web.config");
                        PreserveConfigNodes(xmlPathFilter, designerConfig, out Global.DesignerClaimsNodes);
                        PreserveConfigNodes(xmlPathFilter, ewDesignerConfig, out Global.WebDesignerClaimsNodes);
                    }
                    // The runtime keeps only one web.config set, stored in
                    // Global.RuntimeClaimsNodes. The designer keeps two: the site itself and its
                    // Workflow subfolder.
                    if (Global.ProductConfig.GetComponent("RUNTIME_SF").ComponentPresent)
                    {
                        string runtimeConfig = System.IO.Path.Combine(Global.ProductConfig.InstallDir, "CALRELIO smartforms Runtime\\web.config");
                        PreserveConfigNodes(xmlPathFilter, runtimeConfig, out Global.RuntimeClaimsNodes);
                    }
                }

                // Preserve Client CALRELIO Web Service custom entires on upgrade.
                List<string> webConfigFiles = new List<string>();

                // The list is built only from components that are already installed. Some files
                // are added only when the previously installed version is at least the version in
                // the condition. For example, a previous version 4.12060.1580.0 or later also adds
                // the ViewFlow file.
                if (Global.ProductConfig.GetComponent("WORKSPACE").ComponentInstalled)
                {
                    webConfigFiles.Add(System.IO.Path.Combine(Global.ProductConfig.InstallDir, @"WorkSpace\Site\web.config"));
                    webConfigFiles.Add(System.IO.Path.Combine(Global.ProductConfig.InstallDir, @"WebServices\RuntimeServices\web.config"));
                    webConfigFiles.Add(System.IO.Path.Combine(Global.ProductConfig.InstallDir, @"Webservices\K2Services\Web.config"));

                    if (VersionChecker.IsValidUpgradePath(Config.GetVariable("[PREVIOUS_INSTALLED_VERSION]"), VersionChecker.VersionCompare.GreaterThanEqualTo, "4.12060.1580.0"))
                    {
                        webConfigFiles.Add(System.IO.Path.Combine(Global.ProductConfig.InstallDir, @"Webservices\ViewFlow\Web.config"));
                    }
                }

                // The designer and runtime files are included only when the previous install is at
                // least 4.12165.1615.0. With an older previous version, their security settings
                // are not preserved.
                if (Global.ProductConfig.GetComponent("WEB_SF").ComponentInstalled && VersionChecker.IsValidUpgradePath(Config.GetVariable("[PREVIOUS_INSTALLED_VERSION]"), VersionChecker.VersionCompare.GreaterThanEqualTo, "4.12165.1615.0"))
                {
                    webConfigFiles.Add(System.IO.Path.Combine(Global.ProductConfig.InstallDir, @"CALRELIO smartforms Designer\web.config"));
                    webConfigFiles.Add(System.IO.Path.Combine(Global.ProductConfig.InstallDir, @"CALRELIO smartforms Designer\Workflow\web.config"));
                    webConfigFiles.Add(System.IO.Path.Combine(Global.ProductConfig.InstallDir, @"CALRELIO smartforms Designer\Workflow\EventWeb\web.config"));
                }

                if (Global.ProductConfig.GetComponent("RUNTIME_SF").ComponentInstalled && VersionChecker.IsValidUpgradePath(Config.GetVariable("[PREVIOUS_INSTALLED_VERSION]"), VersionChecker.VersionCompare.GreaterThanEqualTo, "4.12165.1615.0"))
                {
                    webConfigFiles.Add(System.IO.Path.Combine(Global.ProductConfig.InstallDir, @"CALRELIO smartforms Runtime\web.config"));
                }

                // Starts as an empty map, so RestoreWebSecuritySettings after the component loop
                // gets nothing to restore on any path other than Upgrade.
                Dictionary<string, List<XmlNode>> preservedWebSecuritySettings = new Dictionary<string, List<XmlNode>>();
                if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Upgrade)
                    preservedWebSecuritySettings = PreserveWebSecuritySettings(webConfigFiles);
                else
                    SC_Trace.Write("Skip preserve web security settings, execution path not upgrade: {0}", Global.ScenarioHandler.ExecutionPath);
                // Only components flagged ComponentPresent have their XML file entries saved. The
                // matching restore runs near the end with the EndOfInstall window.
                ProductConfig.XMLPreserve.PreserveComponentsXMLFileEntries(Global.ProductConfig.Components.Where(com => com.ComponentPresent), Global.ConfigVariables);

                // Preserve Host Server ConfigFiles
                Global.PreservedConnectionstrings = new List<Dictionary<string, string>>();
                // The host server connection strings are read from the existing config now, while
                // it still holds the old values.
                Global.PreservedConnectionstrings = Global.GetHostServerConfigConnectionStringsToPreserve();
                // && binds tighter than ||. The block runs when (updating is allowed or this is a
                // PatchUpdate) and the scenario is not Remove, or whenever the install type is
                // Repair. So a Repair enters even if its path were Remove.
                if ((Global_Setup.bAlowUpdate || Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate) && Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Remove ||
                     Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Repair)
                {
                    // Workspace custom entries are saved only when the workspace component is
                    // installed, with the progress timer running for the duration.
                    if (Global.ProductConfig.GetComponent("WORKSPACE").ComponentInstalled)
                    {
                        StartProgTimer();
                        ProgressMessageUpdateEvent("Preserving Workspace Settings");
                        PreserveWorkspaceCustomEntries();
                        StopProgTimer();
                    }

                    // For an installed server component, the mail template and the host server
                    // configuration are saved. They are restored in the later block that calls
                    // RestoreMailTemplate and RenameHostServerConfig.
                    if (Global.ProductConfig.GetComponent("SERVER").ComponentInstalled)
                    {
                        StartProgTimer();
                        ProgressMessageUpdateEvent("Preserving Server Settings");
                        PreserveMailTemplate();
                        PreserveHostServerConfig();
                        StopProgTimer();
                    }

                    // A second workspace step saves the web service custom entries. They are
                    // restored by the matching Restore call after installation.
                    if (Global.ProductConfig.GetComponent("WORKSPACE").ComponentInstalled)
                    {
                        StartProgTimer();
                        ProgressMessageUpdateEvent("Preserving K2Services Settings");
                        PreserveK2ServicesCustomEntries();
                        StopProgTimer();
                    }

                    // The toolbox registry is saved whenever this block runs, whatever components
                    // are present. RestoreVSToolboxRegistry puts it back later.
                    PreserveVSToolboxRegistry();
                }

                //Preserve settings in the K2ForSharePoint.Config file to stop the SPC Designer2010 registration from failing
                XmlNodeList preservedNodes = null;
                // The first default path is tried first, and the second is used when the first
                // file is missing. If neither exists, preservedNodes stays null and the later
                // restore of Solution nodes is skipped entirely.
                string sharePointConfigPath = DefaultFolderPaths.K2ForSharepoint12;

                if (!System.IO.File.Exists(sharePointConfigPath))
                {
                    SC_Trace.Write("12 path does not exist, using 14 path.");
                    sharePointConfigPath = DefaultFolderPaths.K2ForSharepoint14;
                }

                if (System.IO.File.Exists(sharePointConfigPath))
                {
                    SC_Trace.Write("File found to preserve: {0}.", sharePointConfigPath);

                    XmlDocument initXmlDoc = new XmlDocument();
                    initXmlDoc.Load(sharePointConfigPath);

                    // //Solution selects every Solution element anywhere in the document. The
                    // nodes still belong to initXmlDoc, which is why the restore step imports them
                    // into the freshly loaded document before appending.
                    preservedNodes = initXmlDoc.SelectNodes("//Solution");
                    SC_Trace.Write("Flagged {0} nodes to preserve.", preservedNodes.Count);
                }
                else
                {
                    SC_Trace.Write("{0} file does not exists, will not preserve.", sharePointConfigPath);
                }


                // Folder cleanup of the install directory runs for every scenario except Remove.
                if (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Remove)
                {
                    StartProgTimer();
                    ProgressMessageUpdateEvent("Folder Cleanup");
                    Global_Setup.RunFolderCleanup(Global.ProductConfig.InstallDir);
                    StopProgTimer();
                }

                SC_Trace.WriteIndent("Start Silent Service Stop/Start");

                // For each configured service, a [SERVICE_NAME] placeholder is first resolved from
                // the variable store. The component types are then checked in order. The first
                // present one decides the action: start when RunningState is true, stop otherwise,
                // each with a 60-second limit. The break ensures each service is acted on once. A
                // service with no present component is left untouched.
                foreach (SC_Services service in Global.ProductConfig.ProductServices)
                {
                    string serviceName = service.ServiceName;
                    if (serviceName.Equals("[SERVICE_NAME]", StringComparison.OrdinalIgnoreCase))
                        serviceName = Config.GetVariable(serviceName);

                    try
                    {
                        foreach (string componentType in service.ComponentType)
                        {
                            if (Global.ProductConfig.GetComponent(componentType).ComponentPresent)
                            {
                                if (service.RunningState)
                                {
                                    Services.StartService(System.Environment.MachineName, serviceName, new TimeSpan(0, 0, 60));
                                }
                                else
                                {
                                    Services.StopService(System.Environment.MachineName, serviceName, 60);
                                }
                                break;
                            }
                        }
                    }
                    catch
                    {
                        // An exception for one service is only traced. The loop moves on, so one
                        // missing or stuck service does not stop the others from being handled.
                        SC_Trace.Write("Could not start/stop service: {0}", serviceName);
                    }
                }

                SC_Trace.WriteUnindent("End Silent Service Stop/Start");

                SC_Trace.WriteIndent("Start Silent Feature Install");

                // A feature is considered only if at least one entry in its comma-separated
                // Components passes ActionOk. It is then installed only when IsRelevant is true
                // and IsInstalled is false, so features that are already installed are never
                // reinstalled.
                foreach (SourceCode.Install.Common.Classes.ProductConfig.WindowsFeature feature in Global.ProductConfig.WindowsFeatures)
                {
                    if (!feature.Components.Split(',').Any(Panels.Actions.ActionOk))
                    {
                        SC_Trace.Write("No compatible components selected for feature, Components: {0}", feature.Components);
                        continue;
                    }

                    SC_Trace.Write("Feature required. Checking state.");

                    if (feature.IsRelevant() && !feature.IsInstalled())
                    {
                        SC_Trace.Write("State check passed, installing.");
                        feature.Install();
                    }
                    else
                    {
                        SC_Trace.Write("Skipping install, feature not relevant or already installed");
                    }
                    
                }

                SC_Trace.WriteUnindent("End Silent Feature Install");

                SC_Trace.WriteIndent("Start Silent Redist Install");

                // Each value array has this layout. [0] is handed to RedistInstalled and
                // InstallRedistibutable. [1] is the requirement. With more than three entries, [2]
                // is the detection filter and [3] the third RedistInstalled argument. With three
                // entries, [0] doubles as the filter and [2] is the third argument.
                foreach (KeyValuePair<string, string[]> keyValue in Global.ProductConfig.Redistributables)
                {
                    // Do not install prelaunch redistributables here
                    if (keyValue.Value[1].Equals("prelaunch"))
                        continue;

                    SC_Trace.Write("Installing {0}", keyValue.Key);

                    if (!keyValue.Value[1].Equals("prelaunch"))
                    {
                        // Check if the component is a set
                        bool setRequirement = false;

                        // A plain list such as "SERVER,WORKSPACE" is met when any one entry passes
                        // ActionOk. An "AND(...)" list needs all entries. For example,
                        // "AND(SERVER,WORKSPACE)" loses "AND(" and the closing ')', becomes
                        // "SERVER,WORKSPACE", and then both must pass.
                        if (!keyValue.Value[1].StartsWith("AND("))
                        {
                            if (keyValue.Value[1].Split(',').Any(Panels.Actions.ActionOk))
                            {
                                setRequirement = true;
                            }
                        }
                        else
                        {
                            setRequirement = keyValue.Value[1].Replace("AND(", string.Empty).TrimEnd(')').Trim().Split(',').All(Panels.Actions.ActionOk);
                        }

                        // Check if we need to install this component
                        if (setRequirement)
                        {
                            // For a four-element array {x, req, f1,f2, y}, the filter splits into
                            // f1 and f2, and y is the third argument. For a three-element array
                            // {x, req, y}, the filter is x itself.
                            string detectionFilter = keyValue.Value.Length > 3 ? keyValue.Value[2] : keyValue.Value[0];

                            // First check if the component is installed
                            if (!Global.ProductConfig.RedistInstalled(detectionFilter.Split(','), keyValue.Value[0], keyValue.Value.Length > 3 ? keyValue.Value[3] : keyValue.Value[2]))
                            {
                                // Now proceed with the install
                                if (Program.InstallRedistibutable(keyValue.Key, keyValue.Value[0]) == false)
                                {
                                    SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(),
                                            string.Concat("The redistributable ", keyValue.Key, " failed to install. Please install this manually to ensure that CALRELIO functions correctly"), 
                                            SourceCode.Install.Common.SourceCodeLog.MSG_ID.Warning);
                                }
                            } // End try install redist
                        } // End set Requirement
                    } // End prelaunch check
                } // End redist loop

                SC_Trace.WriteUnindent("End Silent Redist Install");

                // For update, remove, repair and modify runs, this block finds the previous
                // Configuration.config and, for most paths, reads the host server connection
                // string from it.
                if (Global_Setup.bAlowUpdate || Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Remove || Global_Setup.bRepair || Global_Setup.bAlowModify)
                {
                    if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.blackpoint_smartforms)))
                    {
                        // Smartforms takes the config tool's folder as it is, lower-cased, with
                        // doubled backslashes collapsed. The other license types also strip the
                        // config directory name. For example, ConfigAppPath
                        // C:\Prog\App\Configuration\Tool.exe with ConfigDirectory "Configuration"
                        // gives c:\prog\app\, which is then combined with Configuration.config.
                        sOldInstallPath = System.IO.Path.GetDirectoryName(Global.ProductConfig.ConfigAppPath).ToLower().Replace(@"\\", @"\");
                    }
                    else
                    {
                        sOldInstallPath = System.IO.Path.GetDirectoryName(Global.ProductConfig.ConfigAppPath).ToLower().Replace(Global.ProductConfig.ConfigDirectory.ToLower(), "").Replace(@"\\", @"\");
                    }
                    oldConfigFilePath = System.IO.Path.Combine(sOldInstallPath, "Configuration.config");
                    SC_Trace.Write("Using configuration.config file: {0}", oldConfigFilePath);
                    // Fallback order: first the derived path, then
                    // ProductConfig.OldConfigurationConfig, then a search through the component
                    // paths of the first upgrade item whose type is CONFIGURATION. If nothing
                    // matches, oldConfigFilePath keeps the OldConfigurationConfig value.
                    if (!System.IO.File.Exists(oldConfigFilePath))
                    {
                        SC_Trace.Write("Using configuration.config file: {0}", oldConfigFilePath);

                        // Last resort - load from config builder location
                        oldConfigFilePath = Global.ProductConfig.OldConfigurationConfig;
                        if (!System.IO.File.Exists(oldConfigFilePath))
                        {
                            // Find the existing installed configuration component
                            SC_Trace.Write("Using configuration.config file: {0}", oldConfigFilePath);
                            UpdateComponentProgressEvent(2,100,1);

                            foreach (string[] prevProduct in Global.ProductConfig.UpgradeItems)
                            {
                                if (prevProduct[1].Equals("CONFIGURATION"))
                                {
                                    // A component path matches either when it is a folder
                                    // containing Configuration.config or when it is itself that
                                    // file, compared case-insensitively. The inner break takes the
                                    // first hit, and the outer break stops after the first
                                    // CONFIGURATION item whether or not anything was found.
                                    foreach (string compPath in InstallChecker.GetProductComponentPaths(prevProduct[0]))
                                    {
                                        if (System.IO.File.Exists(System.IO.Path.Combine(compPath, "Configuration.config")))
                                        {
                                            oldConfigFilePath = System.IO.Path.Combine(compPath, "Configuration.config");
                                            break;
                                        }
                                        if (System.IO.File.Exists(compPath) && compPath.EndsWith("Configuration.config", StringComparison.OrdinalIgnoreCase))
                                        {
                                            oldConfigFilePath = compPath;
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(oldConfigFilePath))
                    {
                        SC_Trace.Write("Using configuration.config file: {0}", oldConfigFilePath);
                        // The connection string is read only on paths other than Remove and
                        // Upgrade. Global.sDbConnectionString, set here, is later written back
                        // into the new Configuration.config.
                        if (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Remove && Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Upgrade)
                        {
                            XmlDocument oldConfigFileXML = new XmlDocument();
                            oldConfigFileXML.Load(oldConfigFilePath);
                            XmlNode sDatabaseConfigServer = oldConfigFileXML.DocumentElement.SelectSingleNode("configurationdatabase");
                            XmlNode sDatabaseConfigNode = sDatabaseConfigServer.SelectSingleNode("add [@key = 'connectionString']").Attributes.GetNamedItem("value");
                            // When the connectionString entry has no value attribute, a default
                            // string is used: localhost, the HostServer catalog and integrated
                            // security.
                            Global.sDbConnectionString = (sDatabaseConfigNode != null) ? sDatabaseConfigNode.Value : "Data Source=localhost;Initial Catalog=HostServer;integrated security=sspi";

                            string loggedConnectionString = Global.sDbConnectionString;
                            try
                            {
                                // Only a masked copy is logged. The string is parsed, and any
                                // non-empty password is replaced with *****. If the string cannot
                                // be parsed, a fixed placeholder is logged instead of the raw
                                // text. Global.sDbConnectionString itself keeps the real value.
                                SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder(loggedConnectionString);
                                if (!string.IsNullOrEmpty(connectionBuilder.Password))
                                    connectionBuilder.Password = "*****";
                                loggedConnectionString = connectionBuilder.ConnectionString;
                            }
                            catch (Exception)
                            {
                                loggedConnectionString = "(unreadable connection string)";
                            }

                            SourceCodeLog.LogMsg(ToString(), String.Concat("Host Server Connection: ", loggedConnectionString), SourceCodeLog.MSG_ID.Information, true);
                        }
                    }
                }

                // For a removal, the start time is logged, the package components for local
                // patches are loaded into Global.InstallPackageComponents, and the registered
                // controls are deregistered before anything is unconfigured.
                if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Remove)
                {
                    SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(), "Remove start time: " + DateTime.Now, SourceCode.Install.Common.SourceCodeLog.MSG_ID.Information);
                    //get K2Package for deploy 
                    Global.InstallPackageComponents = PatchHelper.LoadComponentsForLocalPatches(false);
                    //deregister hooker for smart portal
                    DeregisterControls();
                }
                else
                {
                    SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(), "Installation start time: " + DateTime.Now, SourceCode.Install.Common.SourceCodeLog.MSG_ID.Information);
                }

                // One step of overall progress is reported for the preparation done so far.
                TotalProgressUpdateEvent(new ProgressUpdateEventHandlerArgs(1));

                // Clean up any concurrent references to MSI to clear Service Locks
                Msi = new MsiAccess();

                // A new MsiAccess is created and initialised for this run. The same instance
                // handles every SetInstallLevel and Install call below.
                Msi.Init(Log, 2);
                //Not sure if this is an issue or not as the .lnk file will only get removed if it exists....
                UnInstall.GenericDeleteShortcut(@"{0}\{1}\{2}", @"CALRELIO for Visual Studio 2012\CALRELIO for Visual Studio 2012.lnk", false);
                // Two fixed shortcut files are deleted. As the earlier comment notes, a missing
                // .lnk file is simply left alone.
                UnInstall.GenericDeleteShortcut(@"{0}\{1}\{2}", @"CALRELIO for Visual Studio 2012\CALRELIO for Visual Studio 2012 Setup Manager.lnk", false);

                // Remove the configuration
                if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Remove || Global_Setup.bModify)
                {
                    // Unconfiguration runs for a full Remove and for a modify. A removal sets the
                    // remove-all flags. A modify clears aSmartUnconfigure and refills it with
                    // every component that is both selected and installed. RunUnconfigures then
                    // acts on those globals.
                    SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(), "Removing configuration settings", SourceCode.Install.Common.SourceCodeLog.MSG_ID.Information);
                    ProgressMessageUpdateEvent(Global.Language.GetVariable("PROGRESS_REMOVE_START"));
                    try
                    {
                        ProgressMessageUpdateEvent("Removing configuration settings");

                        if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Remove)
                        {
                            Global.bRemove = true;
                            Global.bUnconfigureAll = true;
                        }
                        else
                        {
                            Global.aSmartUnconfigure.Clear();
                            Global.bUnconfigureSilently = true;

                            foreach (SC_Component configureComponent in Global.ProductConfig.Components)
                            {
                                if (configureComponent.ComponentSelected && configureComponent.ComponentInstalled)
                                {
                                    Global.aSmartUnconfigure.Add(configureComponent.ComponentType);
                                }
                            }
                        }
                        UnInstall.RunUnconfigures(instWkr);
                        SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(), "Configuration settings removed successfully", SourceCode.Install.Common.SourceCodeLog.MSG_ID.Information);
                    }
                    catch (Exception configError)
                    {
                        // A failure is logged, but the uninstall or modify still goes ahead with
                        // the file steps below.
                        SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(), "Configuration settings failed to remove: " + configError.Message, SourceCode.Install.Common.SourceCodeLog.MSG_ID.Error);
                    }
                }
                else
                {
                    // Remove the CALRELIO Folder and CALRELIO Server Service (when repairing)        
                    if (!Global.ProductConfig.ProductInstalled)
                        Global_Setup.RunFolderCleanup(Global.ReadLocalMachine(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce\", "RemoveK2Folder"));
                }

                // Upgrade, PatchUpdate and Repair take a configuration backup whose folder goes
                // into Global.sBackupPath. Repair also meets the modify-backup condition further
                // down, so for Repair the second backup's path replaces this one.
                if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Upgrade ||
                    Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate ||
                    Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Repair)
                {
                    ConfigurationBackup backup = new ConfigurationBackup();
                    Global.sBackupPath = backup.Backup();
                }

                // Set inside the component loop. repairRequired turns on the repair pass after the
                // loop in the modify case. repairOnlyRequiredComponents limits that pass to
                // components with the Custom setup type.
                bool repairRequired = false;
                bool repairOnlyRequiredComponents = false;

                // Remove Obsolete Components
                RemoveObsoleteComponents();

                // (TFS 56630) Check for upgrade or uninstall of individual hotfix install
                if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Upgrade)
                {
                    // Distinct, non-empty component types are taken from element [2] of each
                    // upgrade item and unconfigured once each. For example, items with types
                    // SERVER, SERVER and "" unconfigure SERVER once. aSmartUnconfigure holds the
                    // list while this runs and is cleared afterwards.
                    List<string> customUpgradeComponentTypes = new List<string>();

                    if (Global.ProductConfig.UpgradeItems.Count > 0)
                    {
                        Global.aSmartUnconfigure.Clear();

                        foreach (string[] prevProduct in Global.ProductConfig.UpgradeItems)
                        {
                            // Need to compare by component type:
                            if (!prevProduct[2].Equals(string.Empty) && !customUpgradeComponentTypes.Contains(prevProduct[2]))
                            {
                                customUpgradeComponentTypes.Add(prevProduct[2]);
                                Global.aSmartUnconfigure.Add(prevProduct[2]);
                            }
                        }
                    }

                    foreach (string componentType in customUpgradeComponentTypes)
                    {
                        SC_Trace.WriteIndent("Unconfiguring custom upgrade component: " + componentType);
                        ProgressMessageUpdateEvent("Removing " + Global.ProductConfig.GetComponent(componentType).Name + " settings");
                        UnInstall.RunUnconfigure(componentType);
                        SC_Trace.WriteUnindent("Finished unconfiguring custom upgrade component: " + componentType);
                    }

                    Global.aSmartUnconfigure.Clear();

                    if (Global.ProductConfig.InstallType != SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate
                        && Global.ProductConfig.UpgradeItems.Count > 0)
                    {
                        // Each old product code in element [0] is uninstalled by setting its
                        // install level to absent. Each one reports a progress step, matching the
                        // amount added to the total earlier.
                        foreach (string[] previousComponent in Global.ProductConfig.UpgradeItems)
                        {
                            string productCode = previousComponent[0];
                            string productName = InstallChecker.GetNamefromGUID(productCode);

                            SC_Trace.WriteIndent("Uninstalling custom upgrade component: " + productName);
                            ProgressMessageUpdateEvent("Removing " + productName + " files");
                            Msi.SetInstallLevel(productCode, 0, INSTALLSTATE.INSTALLSTATE_ABSENT, string.Empty);
                            TotalProgressUpdateEvent(new ProgressUpdateEventHandlerArgs(1));
                            SC_Trace.WriteUnindent("Finished uninstalling custom upgrade component: " + productName);
                        }
                    }
                }

                // Automate backing up config files for modify scenario
                if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Modify || Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PreDeploy || Global_Setup.bModify || Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Repair)
                {
                    // Modify, PreDeploy, a modify flag, or Repair take a backup before files
                    // change. Its folder in Global.sBackupPath is the source for the config file
                    // restore after the modify repair pass.
                    SC_Trace.WriteIndent("Backing up config files for modify scenario...");
                    ConfigurationBackup backup = new ConfigurationBackup();
                    Global.sBackupPath = backup.Backup();
                    SC_Trace.WriteIndent("Finished backing up config files for modify scenario.");
                }

                // We have to uninstall KWF on SharePoint 2010 if upgrading from KWF version 4.6 (non-MSI) version
                if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Upgrade && Global.ProductConfig.UpgradeItems.Count == 0)
                {
                    try
                    {
                        SourceCode.Install.Common.SC_Component reportsComponent = Global.ProductConfig.GetComponent("REPORTS");
                        SourceCode.Install.Common.SC_Component configComponent = Global.ProductConfig.GetComponent("CONFIGURATION");

                        if (configComponent.ComponentInstalled && reportsComponent.ComponentInstalled && (!reportsComponent.ComponentInstallDirectory.Equals(configComponent.ComponentInstallDirectory, StringComparison.OrdinalIgnoreCase)))
                        {
                            SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(), "Detected belbera RTM base msi upgrade for CALRELIO for SQL Reporting Services.", SourceCode.Install.Common.SourceCodeLog.MSG_ID.Information);
                            Global.ProductConfig.UpgradeItems.Add(new string[] { reportsComponent.CurrentInstalledGUID, "REPORTS", string.Empty });
                            reportsComponent.ComponentInstallDirectory = configComponent.ComponentInstallDirectory;
                        }

                        if (Global.ProductConfig.UpgradeItems.Count > 0)
                        {
                            SC_Trace.WriteIndent("Uninstalling belbera RTM base msi for CALRELIO for SQL Reporting Services...");
                            SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(), "Uninstalling belbera RTM base msi for CALRELIO for SQL Reporting Services.", SourceCode.Install.Common.SourceCodeLog.MSG_ID.Information);

                            foreach (string[] previousComponent in Global.ProductConfig.UpgradeItems)
                            {
                                string productCode = previousComponent[0];
                                string productName = InstallChecker.GetNamefromGUID(productCode);

                                SC_Trace.WriteIndent("Uninstalling component: " + productName);
                                ProgressMessageUpdateEvent("Removing " + productName + " files");
                                Msi.SetInstallLevel(productCode, 0, INSTALLSTATE.INSTALLSTATE_ABSENT, string.Empty);
                                TotalProgressUpdateEvent(new ProgressUpdateEventHandlerArgs(1));
                                SC_Trace.WriteUnindent("Finished uninstalling component: " + productName);
                            }

                            SC_Trace.WriteUnindent("Finished uninstalling belbera RTM base msi for CALRELIO for SQL Reporting Services.");
                        }

                        // Clear the list since we manually processed everything
                        Global.ProductConfig.UpgradeItems.Clear();
                    }
                    catch { }
                }

                // Special case for 4.6 -> 4.8 Setups that use components to upgrade
                foreach (SC_Component comp in Global.ProductConfig.Components)
                {
                    // Components whose setup type includes Custom, that have updates and a Custom
                    // install level, are uninstalled by GUID up front. This does not happen in a
                    // PatchUpdate. These components are then reinstalled by the loop below.
                    if (UIDecisionMaker.AinB(SourceCode.Install.Common.SetupTypes.Custom, comp.SetupType))
                    {
                        // Custom Update
                        if (comp.Updates.Count > 0 && Global.ProductConfig.InstallType != SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate && comp.CustomType == CustomInstallLevel.Custom)
                        {
                            // Uninstall the component
                            RemoveComponent(comp.Guid, false);
                        }
                    }
                }

                // Now install
                foreach (SC_Component comp in components)
                {
                    // Pre-pass over the components: one not yet installed whose MSI file exists is
                    // marked Install. One that is installed or selected and has pending updates is
                    // marked Update. All other states are left unchanged for the main loop.
                    if (!comp.ComponentInstalled && System.IO.File.Exists(comp.Msi))
                    {
                        comp.SetupState = SourceCode.Install.Common.SetupStates.Install;
                        if (comp.CustomType != CustomInstallLevel.Custom)
                            continue;
                    }
                    else
                    {
                        if (comp.ComponentInstalled || comp.ComponentSelected)
                        {
                            if (comp.Updates.Count > 0)
                            {
                                comp.SetupState = SourceCode.Install.Common.SetupStates.Update;
                            }
                        }
                    }
                }

                // We have to install files now
                int iCounter = -1;

                //This loop is the final loop in the program, and determines the correct actions to take for the current component (comp)

                //NOTE: We refactored this out of the SetupWorker method because the value was required in a 
                // config class but not initialized when calling install method below.
                // It was on a separate thread...:(
                // The setupwroker has already been computed the components... so just passing it in will allow 
                // the fixing of the problem
                foreach (SC_Component comp in components)
                {
                    iCounter++;

                    // Every path except Remove picks a header text and may change the state.
                    // Repair takes priority. A PatchUpdate of a component that cannot be installed
                    // becomes Alternating, meaning it is removed. In the last branch, && binds
                    // tighter than ||: (cannot install and installed and has alternates) or state
                    // Alternate leads to removal.
                    if (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Remove)
                    {
                        SC_Trace.WriteIndent("Start of region: NOT Remove");
                        iInstallingItem = iCounter;
                        SC_Trace.Write("Installing component: {0}", iCounter);
                        SC_Trace.Write("Global.ProductConfig.InstallType: {0}", Global.ProductConfig.InstallType.ToString());

                        if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Repair || Global_Setup.bRepair)
                        {
                            HeaderUpdateEvent(Global.Language.GetVariable("PROGRESS_REPAIRING"));
                            SC_Trace.Write("Repair");
                        }
                        else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate && !comp.CanInstall)
                        {
                            HeaderUpdateEvent(Global.Language.GetVariable("PROGRESS_REMOVING"));
                            comp.SetupState = SourceCode.Install.Common.SetupStates.Alternating;
                            SC_Trace.Write("Remove");
                        }
                        else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate && comp.SetupState == SourceCode.Install.Common.SetupStates.Update)
                        {
                            HeaderUpdateEvent(Global.Language.GetVariable("CONFIG_UPDATING"));
                            SC_Trace.Write("Update");
                        }
                        else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Upgrade)
                        {
                            HeaderUpdateEvent(Global.Language.GetVariable("CONFIG_UPGRADING"));
                            SC_Trace.Write("Upgrade");
                        }
                        else
                        {
                            SC_Trace.Write("Other");

                            if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Modify && comp.ComponentType.Equals("CORE"))
                            {
                                HeaderUpdateEvent(Global.Language.GetVariable("PROGRESS_REPAIRING"));
                                SC_Trace.Write("Modify so Core: Repair");
                            }
                            else if (comp.NewComponent)
                            {
                                HeaderUpdateEvent(Global.Language.GetVariable("PROGRESS_INSTALLING"));
                                SC_Trace.Write("Installing");
                            }
                            else if (!comp.CanInstall && comp.ComponentInstalled && comp.AlternateComponents.Count > 0 || comp.SetupState == SourceCode.Install.Common.SetupStates.Alternate)
                            {
                                HeaderUpdateEvent(Global.Language.GetVariable("PROGRESS_REMOVING"));
                                comp.SetupState = SourceCode.Install.Common.SetupStates.Alternating;
                                SC_Trace.Write("Remove");
                            }
                            else
                            {
                                HeaderUpdateEvent(Global.Language.GetVariable("CONFIG_UPDATING"));
                                SC_Trace.Write("Update");
                            }
                        }

                        SC_Trace.Write("SetupState: {0}", comp.SetupState.ToString());
                        // Only the four pending states go through the install code. Alternating
                        // and all other states fall to the removal or no-MSI branches below. The
                        // switch turns each pending state into its in-progress form, for example
                        // Update into Updating.
                        if (comp.SetupState == SourceCode.Install.Common.SetupStates.Install || comp.SetupState == SourceCode.Install.Common.SetupStates.SilentInstall || comp.SetupState == SourceCode.Install.Common.SetupStates.Alternate || comp.SetupState == SourceCode.Install.Common.SetupStates.Update)
                        {
                            // ensure any child action requirements are cleared
                            SC_Trace.Write("SetupState: {0}", comp.SetupState.ToString());
                            switch (comp.SetupState)
                            {
                                case SourceCode.Install.Common.SetupStates.Install:
                                    comp.SetupState = SourceCode.Install.Common.SetupStates.Installing;
                                    break;
                                case SourceCode.Install.Common.SetupStates.SilentInstall:
                                    comp.SetupState = SourceCode.Install.Common.SetupStates.SilentInstalling;
                                    break;
                                case SourceCode.Install.Common.SetupStates.Update:
                                    comp.SetupState = SourceCode.Install.Common.SetupStates.Updating;
                                    break;
                                case SourceCode.Install.Common.SetupStates.Alternate:
                                    comp.SetupState = SourceCode.Install.Common.SetupStates.Alternating;
                                    break;
                                default:
                                    break;
                            }

                            SC_Trace.Write("SetupState: {0}", comp.SetupState.ToString());
                            
                            SC_Trace.Write("Notify process start.");
                            // The start message follows the same order of precedence as the header
                            // above, except that the PatchUpdate case now tests the in-progress
                            // Updating state.
                            if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Repair || Global_Setup.bRepair)
                            {
                                ComponentProcessingStarted(new ComponentEventHandlerArgs(comp, iCounter, Global.Language.GetVariable("PROGRESS_REPAIRING")));
                                SC_Trace.Write("Start repair");
                            }
                            else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate && comp.SetupState == SourceCode.Install.Common.SetupStates.Updating)
                            {
                                ComponentProcessingStarted(new ComponentEventHandlerArgs(comp, iCounter, Global.Language.GetVariable("CONFIG_UPDATING")));
                                SC_Trace.Write("Start update");
                            }
                            else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Upgrade)
                            {
                                ComponentProcessingStarted(new ComponentEventHandlerArgs(comp, iCounter, Global.Language.GetVariable("CONFIG_UPGRADING")));
                                SC_Trace.Write("Start upgrade");
                            }
                            else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Modify && comp.ComponentType.Equals("CORE"))
                            {
                                ComponentProcessingStarted(new ComponentEventHandlerArgs(comp, iCounter, Global.Language.GetVariable("PROGRESS_REPAIRING")));
                                SC_Trace.Write("Start repair");
                            }
                            else
                            {
                                if (comp.NewComponent)
                                    ComponentProcessingStarted(new ComponentEventHandlerArgs(comp, iCounter, Global.Language.GetVariable("PROGRESS_INSTALLING")));
                                else
                                    ComponentProcessingStarted(new ComponentEventHandlerArgs(comp, iCounter, Global.Language.GetVariable("CONFIG_UPDATING")));

                                SC_Trace.Write("comp.NewComponent: {0}", comp.NewComponent);
                            }

                            SC_Trace.Write("Chekc MSI");
                            // The log notes whether the MSI file is shipped, whether only updates
                            // apply, or whether the file is missing. Processing continues in all
                            // three cases.
                            if (System.IO.File.Exists(comp.Msi))
                            {
                                SC_Trace.Write("MSI Found");
                                SourceCodeLog.LogMsg(ToString(), "Component - " + comp.Name, SourceCodeLog.MSG_ID.Information);
                                SourceCodeLog.LogMsg(ToString(), "Install -------------------------------------------------", SourceCodeLog.MSG_ID.Information);
                            }
                            else if (!System.IO.File.Exists(comp.Msi) && comp.Updates.Count > 0)
                            {
                                SC_Trace.Write("MSI not Found");
                                SourceCodeLog.LogMsg(ToString(), "Component - " + comp.Name, SourceCodeLog.MSG_ID.Information);
                                SourceCodeLog.LogMsg(ToString(), "Update -------------------------------------------------", SourceCodeLog.MSG_ID.Information);
                            }
                            else
                            {
                                SourceCodeLog.LogMsg(ToString(), "File " + comp.Msi + " Not Found", SourceCodeLog.MSG_ID.Information);
                            }

                            string sWindowsDIR = Environment.GetEnvironmentVariable("windir") + @"\";

                            SourceCodeLog.LogMsg(ToString(), "Windows Directory: " + sWindowsDIR, SourceCodeLog.MSG_ID.Information);

                            string customInstallDir = string.Empty;
                            string sHotfixFlags = string.Empty;
                            //Example:
                            //HotfixFlags = " K2BPSERVER=\"1\" K2BPDESIGNER=\"1\"";

                            string sArguments;
                            ComponentEventHandlerArgs eventArgs;
                            // For the 64-bit component, one property set to "1" is added for each
                            // other component that is both selected and installed. The property
                            // name is the fixed prefix followed by the component type, as the
                            // earlier example shows.
                            if (comp.ComponentType == "K2X64")
                            {
                                // Pass if other related CALRELIO components exist
                                sHotfixFlags = string.Empty;
                                foreach (SC_Component selcom in Global.ProductConfig.Components)
                                {
                                    if (selcom.ComponentSelected && selcom.ComponentInstalled && selcom.ComponentType != "K2X64")
                                    {
                                        sHotfixFlags += " K2BP" + selcom.ComponentType + "=\"1\"";
                                    }
                                }
                                SourceCodeLog.LogMsg(ToString(), "64 bit Flags - " + sHotfixFlags, SourceCodeLog.MSG_ID.Information);
                            }

                            SC_Trace.Write("Global.bK264bit: {0}", Global.bK264bit);
                            // Pass 64-bit services switch
                            if (Global.bK264bit)
                            {
                                sHotfixFlags += " K2X64=\"1\"";
                            }
                            else
                            {
                                sHotfixFlags += " K2X64=\"0\"";
                            }

                            if (Global.Net4)
                            {
                                sHotfixFlags += " K2NET4=\"1\"";
                            }
                            else
                            {
                                sHotfixFlags += " K2NET4=\"0\"";
                            }

                            if (Global.ProductConfig.GetComponent("WSS").ComponentPresent)
                            {
                                sHotfixFlags += " MOSSINSTALLED=\"0\"";
                            }
                            else
                            {
                                sHotfixFlags += " MOSSINSTALLED=\"1\"";
                            }

                            if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.blackpoint)))
                            {
                                sHotfixFlags += " PEARL=\"0\"";
                            }
                            else if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.belbera)))
                            {
                                sHotfixFlags += " PEARL=\"1\"";
                            }

                            SC_Trace.Write("sHotFixFlags: {0}", sHotfixFlags);

                            // If the previous config file was not found, the config tool's own
                            // path is used instead. The old install path is that file's folder
                            // with the text "configuration" removed and doubled backslashes
                            // collapsed. The Replace is case-sensitive, so only the lower-case
                            // spelling is stripped. For example, C:\Prog\App\configuration\x gives
                            // C:\Prog\App\.
                            if (!System.IO.File.Exists(oldConfigFilePath))
                            {
                                oldConfigFilePath = Global.ProductConfig.ConfigAppPath;
                            }

                            sOldInstallPath = System.IO.Path.GetDirectoryName(oldConfigFilePath).Replace(@"configuration", "").Replace(@"\\", @"\");

                            sArguments = string.Empty;
                            // When the component's GUID is already installed and updating is off,
                            // the product is repaired instead of reinstalled. The shipped MSI file
                            // is used when it exists; otherwise the GUID is used.
                            if (InstallChecker.IsProductInstalledByGUID(comp.Guid) && customInstallDir == "" && Global_Setup.bAlowUpdate == false)
                            {
                                string productName = InstallChecker.GetNamefromGUID(comp.Name);

                                SC_Trace.WriteIndent("Start of repair scenario for component: " + productName);

                                //repair the current install
                                if (System.IO.File.Exists(comp.Msi))
                                {
                                    //if product is installed, repair it 
                                    ProgressMessageUpdateEvent("Repairing " + productName + " ");
                                    repair(comp.Msi, sOldInstallPath, true, false);
                                }
                                else
                                {
                                    ProgressMessageUpdateEvent("Repairing " + productName + " ");
                                    repair(comp.Guid, sOldInstallPath, true, false);
                                }

                                SC_Trace.WriteUnindent("End of repair scenario for component: " + productName);
                            }
                            else
                            {
                                string productName = InstallChecker.GetNamefromGUID(comp.Name);

                                SC_Trace.WriteIndent("Start of install or upgrade scenario for component " + productName);

                                // Outside PatchUpdate, an installed component is fully uninstalled
                                // through its currently installed GUID before the new MSI goes on.
                                // A PatchUpdate only shows an updating message and leaves the
                                // existing product in place.
                                if (comp.ComponentInstalled && Global.ProductConfig.InstallType != SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate)
                                {
                                    SC_Trace.WriteIndent("Removing previously installed component: " + productName);
                                    //remove the current install
                                    ProgressMessageUpdateEvent("Removing " + productName + " ");
                                    Msi.SetInstallLevel(comp.CurrentInstalledGUID, 0, INSTALLSTATE.INSTALLSTATE_ABSENT, string.Empty);

                                    //Install the new 
                                    ProgressMessageUpdateEvent("Installing " + productName + " ");
                                    SC_Trace.WriteUnindent("Finished removing previously installed component: " + productName);
                                }
                                else if (comp.ComponentInstalled && Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate)
                                {
                                    ProgressMessageUpdateEvent("Updating " + productName + " ");
                                }

                                //install
                                string installDir = Config.GetVariable("[INSTALLDIR]");
                                if (!string.IsNullOrEmpty(installDir))
                                {
                                    sArguments = "INSTALLDIR=\"" + installDir + "\" ALLUSERS=\"" + Global_Setup.sUsers +
                                            "\" VS10DEVEXE=\"" + Global_Setup.sVS10DIR + "\" VS11DEVEXE=\"" + Global_Setup.sVS11DIR + "\" VS12DEVEXE=\"" + Global_Setup.sVS12DIR + "\" WINDIR=\"" + sWindowsDIR + "\"" + sHotfixFlags + " " +
                                            comp.Flags.Replace(";", " ") + " REBOOT=\"ReallySuppress\"";

                                    SC_Trace.Write("sArguments: {0}", sArguments);

                                    if (System.IO.File.Exists(comp.Msi))
                                    {
                                        SC_Trace.WriteIndent("Installing component: " + productName);
                                        // The exit code is only traced. Whether the step succeeded
                                        // is decided afterwards by asking if the GUID is
                                        // installed.
                                        int exitcode = Msi.Install(comp.Msi, sArguments);
                                        SC_Trace.Write("Exit code: {0}", exitcode);
                                        SC_Trace.WriteUnindent("Finished installing component: " + productName);
                                    }
                                    else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate)
                                    {
                                        // We don't need to install anything here - this is a patch install and only the configure is run
                                        SourceCodeLog.LogMsg(ToString(), "Patching " + comp.Name, SourceCodeLog.MSG_ID.Information);
                                    }
                                }
                                else if (customInstallDir == "")
                                {
                                    // This runs when [INSTALLDIR] is empty. The same command line
                                    // is built with that empty value, leaving the choice of folder
                                    // to the package.
                                    sArguments = "INSTALLDIR=\"" + installDir + "\" ALLUSERS=\"" + Global_Setup.sUsers +
                                            "\" VS10DEVEXE=\"" + Global_Setup.sVS10DIR + "\" VS11DEVEXE=\"" + Global_Setup.sVS11DIR + "\" VS12DEVEXE=\"" + Global_Setup.sVS12DIR + "\" WINDIR=\"" + sWindowsDIR + "\"" + sHotfixFlags + " " +
                                            comp.Flags.Replace(";", " ") + " REBOOT=\"ReallySuppress\"";

                                    if (System.IO.File.Exists(comp.Msi))
                                    {
                                        SC_Trace.WriteIndent("Installing component: " + productName);
                                        int exitcode = Msi.Install(comp.Msi, sArguments);
                                        SC_Trace.Write("Exit code: {0}", exitcode);
                                        SC_Trace.WriteUnindent("Finished installing component: " + productName);
                                    }
                                    else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate)
                                    {
                                        // We don't need to install anything here - this is a patch install and only the configure is run
                                        SourceCodeLog.LogMsg(ToString(), "Patching " + comp.Name, SourceCodeLog.MSG_ID.Information);
                                    }
                                }
                                else
                                {
                                    sArguments = "INSTALLDIR=\"" + customInstallDir + "\" ALLUSERS=\"" + Global_Setup.sUsers +
                                            "\" VS10DEVEXE=\"" + Global_Setup.sVS10DIR + "\" VS11DEVEXE=\"" + Global_Setup.sVS11DIR + "\" VS12DEVEXE=\"" + Global_Setup.sVS12DIR + "\" WINDIR=\"" + sWindowsDIR + "\"" + sHotfixFlags + " " +
                                            comp.Flags.Replace(";", " ") + " REBOOT=\"ReallySuppress\"";

                                    if (System.IO.File.Exists(comp.Msi))
                                    {
                                        SC_Trace.WriteIndent("Installing component: " + productName);
                                        int exitcode = Msi.Install(comp.Msi, sArguments);
                                        SC_Trace.Write("Exit code: {0}", exitcode);
                                        SC_Trace.WriteUnindent("Finished installing component: " + productName);
                                    }
                                    else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate)
                                    {
                                        SourceCodeLog.LogMsg(ToString(), "Patching " + comp.Name, SourceCodeLog.MSG_ID.Information);
                                    }
                                }


                                //We will need to repair (re-register components) in the scenario that different custom locations have been set for install
                                if (comp.CustomType == CustomInstallLevel.Custom || Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate)
                                {
                                    repairRequired = true;
                                    repairOnlyRequiredComponents = true;
                                }

                                SC_Trace.WriteUnindent("End of install or upgrade scenario for component: " + productName);
                            }

                            // Success is judged by whether the GUID now reports as installed. If
                            // it does, the stored install directory is refreshed from the system
                            // and the component is marked installed before its updates run.
                            if (InstallChecker.IsProductInstalledByGUID(comp.Guid))
                            {
                                comp.ComponentInstallDirectory = InstallChecker.GetInstallDirectoryByGUID(comp.Guid);
                                comp.ComponentInstalled = true;

                                // Recycle through selected updates and apply if needed (TFS 26968)
                                bool updateSuccess = true;

                                foreach (KeyValuePair<string, string> update in comp.Updates)
                                {
                                    string updateLocation = update.Value;
                                    Version updatedBuildNumber = new Version(SourceCode.Install.Common.Classes.InstallChecker.GetmspUpdatedVersion(update.Value));
                                    Version productBuildNumber = new Version(SourceCode.Install.Common.Classes.InstallChecker.GetInstallVersionByGUID(comp.Guid));

                                    SourceCodeLog.LogMsg(ToString(), comp.Name + " - Installed version is " + productBuildNumber, SourceCodeLog.MSG_ID.Information);
                                    SourceCodeLog.LogMsg(ToString(), comp.Name + " - Patch version is " + updatedBuildNumber, SourceCodeLog.MSG_ID.Information);

                                    if (updatedBuildNumber.CompareTo(productBuildNumber) > 0)
                                    {
                                        SourceCodeLog.LogMsg(ToString(), comp.Name + " - Attempting to run the update " + updateLocation, SourceCodeLog.MSG_ID.Information);

                                        // The patch arguments start from the component's flags and
                                        // the same flag string used above. INSTALLDIR from the
                                        // product config and REBOOT=ReallySuppress are then put in
                                        // front.
                                        string updateFlags = comp.Flags.Replace(';', ' ');
                                        string msiargs = " " + updateFlags + sHotfixFlags;

                                        if (comp.ComponentType.Equals("VS2005", StringComparison.OrdinalIgnoreCase) ||
                                            comp.ComponentType.Equals("VS2008", StringComparison.OrdinalIgnoreCase) ||
                                            comp.ComponentType.Equals("VS2010", StringComparison.OrdinalIgnoreCase))
                                        {
                                            msiargs += " VS10DEVEXE=\"" + Global_Setup.sVS10DIR + "\" VS11DEVEXE=\"" + Global_Setup.sVS11DIR + "\" VS12DEVEXE=\"" + Global_Setup.sVS12DIR + "\"" + msiargs;
                                        }

                                        // Make sure we specify installdir
                                        msiargs = " INSTALLDIR=\"" + Global.ProductConfig.InstallDir + "\" REBOOT=ReallySuppress " + msiargs;

                                        SC_Trace.WriteIndent("Applying update for component: " + comp.Name);

                                        if (RunUpdate(updateLocation, comp.Guid, msiargs))
                                        {
                                            // The logged name starts at the last backslash, which
                                            // is included. For example, C:\p\fix.msp logs as
                                            // \fix.msp. With no backslash, LastIndexOf gives -1,
                                            // Math.Max clamps it to 0, and the whole path is
                                            // logged.
                                            SourceCodeLog.LogMsg(ToString(), comp.Name + " update install success - " + update.Value.Substring(Math.Max(0, update.Value.LastIndexOf('\\'))), SourceCodeLog.MSG_ID.Information);
                                            SC_Trace.WriteUnindent("Successfully applied update for component: " + comp.Name);
                                        }
                                        else
                                        {
                                            // A failed patch sets the global error flag and marks
                                            // this component as failed, but the remaining updates
                                            // are still attempted.
                                            Global_Setup.bErrors = true;
                                            SourceCodeLog.LogMsg(ToString(), comp.Name + " update install failed - " + update.Value.Substring(Math.Max(0, update.Value.LastIndexOf('\\'))), SourceCodeLog.MSG_ID.Information);
                                            updateSuccess = false;

                                            SC_Trace.WriteUnindent("Failed to apply update for component: " + comp.Name);
                                        }
                                    }
                                    else
                                    {
                                        SourceCodeLog.LogMsg(ToString(), comp.Name + " - Skipping update " + update.Value, SourceCodeLog.MSG_ID.Information);
                                    }
                                }

                                // in this call we want to ourselves in control of both the x86 and x64 registry... 
                                addUninstallKeyToRegistry(comp.Guid);

                                // only add this stuff for non errors
                                if (updateSuccess)
                                {
                                    // The status text depends on the case: Modify of CORE and
                                    // Repair read as repaired, PatchUpdate while Updating as
                                    // updated, Upgrade as upgraded, a new component as installed,
                                    // and anything else as updated. The final argument true marks
                                    // the event as a success.
                                    string componentEventStatus = string.Empty;
                                    ProgressMessageUpdateEvent(InstallChecker.GetNamefromGUID(comp.Name) + " Installed");

                                    if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Modify && comp.ComponentType.Equals("CORE"))
                                    {
                                        componentEventStatus = Global.Language.GetVariable("CONFIG_REPAIRED");
                                    }
                                    else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Repair || Global_Setup.bRepair)
                                    {
                                        componentEventStatus = Global.Language.GetVariable("CONFIG_REPAIRED");
                                    }
                                    else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate && comp.SetupState == SourceCode.Install.Common.SetupStates.Updating)
                                    {
                                        componentEventStatus = Global.Language.GetVariable("CONFIG_UPDATED");
                                    }
                                    else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Upgrade)
                                    {
                                        componentEventStatus = Global.Language.GetVariable("CONFIG_UPGRADED");
                                    }
                                    else if (comp.NewComponent)
                                    {
                                        componentEventStatus = Global.Language.GetVariable("CONFIG_INSTALLED");
                                    }
                                    else
                                    {
                                        componentEventStatus = Global.Language.GetVariable("CONFIG_UPDATED");
                                    }

                                    eventArgs = new ComponentEventHandlerArgs(comp, iCounter, componentEventStatus, true);

                                    SourceCodeLog.LogMsg(ToString(), "Component install success - " + comp.Name, SourceCodeLog.MSG_ID.Information);
                                    SourceCodeLog.LogMsg(ToString(), "-------------------------------------------------", SourceCodeLog.MSG_ID.Information);

                                    SC_Trace.Write("All components successfully achieved status: " + componentEventStatus);
                                }
                                else
                                {
                                    // The same status chain as the success branch, without the
                                    // Modify-CORE case, but sent with false, so the UI shows the
                                    // status as failed because a patch did not apply.
                                    string componentEventStatus = string.Empty;
                                    ProgressMessageUpdateEvent(InstallChecker.GetNamefromGUID(comp.Name) + " update install failed!");

                                    if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Repair || Global_Setup.bRepair)
                                    {
                                        componentEventStatus = Global.Language.GetVariable("CONFIG_REPAIRED");
                                    }
                                    else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate && comp.SetupState == SourceCode.Install.Common.SetupStates.Updating)
                                    {
                                        componentEventStatus = Global.Language.GetVariable("CONFIG_UPDATED");
                                    }
                                    else if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Upgrade)
                                    {
                                        componentEventStatus = Global.Language.GetVariable("CONFIG_UPGRADED");
                                    }
                                    else if (comp.NewComponent)
                                    {
                                        componentEventStatus = Global.Language.GetVariable("CONFIG_INSTALLED");
                                    }
                                    else
                                    {
                                        componentEventStatus = Global.Language.GetVariable("CONFIG_UPDATED");
                                    }

                                    eventArgs = new ComponentEventHandlerArgs(comp, iCounter, componentEventStatus, false);

                                    SourceCodeLog.LogMsg(ToString(), "Component install failed - " + comp.Name, SourceCodeLog.MSG_ID.Error);
                                    SourceCodeLog.LogMsg(ToString(), "-------------------------------------------------", SourceCodeLog.MSG_ID.Information);

                                    SC_Trace.Write("At least one component failed to achieve status: " + componentEventStatus);
                                }
                            }
                            else
                            {
                                // The GUID is not installed after the step. The component is
                                // marked not installed, the global error flag is set, and a
                                // failure event carries the install-failed text.
                                ProgressMessageUpdateEvent(InstallChecker.GetNamefromGUID(comp.Name) + " install failed!");
                                comp.ComponentInstalled = false;
                                Global_Setup.bErrors = true;
                                eventArgs = new ComponentEventHandlerArgs(comp, iCounter, Global.Language.GetVariable("PROGRESS_INSTALL_FAILED"), false);

                                SourceCodeLog.LogMsg(ToString(), "Component install failed - " + comp.Name, SourceCodeLog.MSG_ID.Error);
                                SourceCodeLog.LogMsg(ToString(), "-------------------------------------------------", SourceCodeLog.MSG_ID.Information);

                                SC_Trace.Write("Component install failed: " + comp.Name);
                            }

                            //This is the bit when we tell the main message loop what to display
                            ComponentProcessingFinished(eventArgs);

                            // Installed components move from in-progress to finished states, for
                            // example Updating to Updated. Alternating and other states stay as
                            // they are. Components that are not installed become InstallFailed
                            // whatever their earlier state.
                            if (comp.ComponentInstalled)
                            {
                                // clear any child pages
                                switch (comp.SetupState)
                                {
                                    case SourceCode.Install.Common.SetupStates.Installing:
                                        comp.SetupState = SourceCode.Install.Common.SetupStates.Installed;
                                        break;
                                    case SourceCode.Install.Common.SetupStates.SilentInstalling:
                                        comp.SetupState = SourceCode.Install.Common.SetupStates.SilentInstalled;
                                        break;
                                    case SourceCode.Install.Common.SetupStates.Updating:
                                        comp.SetupState = SourceCode.Install.Common.SetupStates.Updated;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                comp.SetupState = SourceCode.Install.Common.SetupStates.InstallFailed;
                            }
                        }
                        else
                            if (!comp.NoMsiComponent)
                        {
                            // Reached when the state is not an install type, for example
                            // Alternating. Components with an MSI are removed, and repairRequired
                            // is set without the required-only flag, so a later modify repair
                            // covers every component.
                            SC_Trace.WriteIndent("Starting scenario: Remove on modify");

                            repairRequired = true;
                            iInstallingItem = iCounter;
                            RemoveComponent(comp, iCounter);
                            SC_Trace.WriteUnindent("Finished scenario: Remove on modify");
                        }
                        else
                        {
                            // A component without an MSI has nothing to install. It is reported
                            // straight away as installed and successful.
                            HeaderUpdateEvent(Global.Language.GetVariable("CONFIG_INSTALLED"));
                            ProgressMessageUpdateEvent(Global.Language.GetVariable("CONFIG_INSTALLED"));
                            comp.SetupState = SourceCode.Install.Common.SetupStates.Installed;
                            ComponentProcessingFinished(new ComponentEventHandlerArgs(comp, iCounter, Global.Language.GetVariable("CONFIG_INSTALLED"), true));
                        }

                        // One progress step is reported per component on every non-remove path.
                        TotalProgressUpdateEvent(new ProgressUpdateEventHandlerArgs());

                        SC_Trace.WriteUnindent("End of region: NOT Remove");
                    }
                    else
                    {
                        // For a removal, every component in the list is removed in order, each
                        // reporting one progress step.
                        SC_Trace.WriteIndent("Starting scenario: Remove all");
                        iInstallingItem = iCounter;
                        RemoveComponent(comp, iCounter);
                        TotalProgressUpdateEvent(new ProgressUpdateEventHandlerArgs());

                        SC_Trace.WriteUnindent("Finished scenario: Remove all");
                    }

                    // After each component, the installed state recorded per component type is
                    // refreshed from the real GUID check. Later lookups by type therefore see what
                    // actually happened, not what was planned.
                    Global.ProductConfig.SetInstalledComponent(comp.ComponentType, InstallChecker.IsProductInstalledByGUID(comp.Guid));
                }

                // Run last section to remove any leftover components from an upgrade
                if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Remove && Global.ProductConfig.UpgradeItems.Count > 0)
                {
                    // Old product codes left from an upgrade are removed by full code. The list is
                    // empty here if the upgrade special case above cleared it.
                    SC_Trace.WriteIndent("Removing legacy components not in current product model...");
                    ProgressMessageUpdateEvent(Global.Language.GetVariable("PROGRESS_REMOVE_LEGACY"));
                    foreach (string[] prevProduct in Global.ProductConfig.UpgradeItems)
                    {
                        // remove leftover with full code to ensure the product is removed completely
                        RemoveComponent(prevProduct[0], false);
                    }
                    SC_Trace.WriteIndent("Finished removing legacy components not in current product model.");
                }

                // Built from the config folder under the install directory. If that file is
                // missing, the CONFIGURATION component's own install folder is used instead.
                // Errors in that lookup are swallowed. An empty path fails File.Exists, so the
                // connection string rewrite further down is skipped.
                string configFilePath = string.Empty;

                if (string.IsNullOrEmpty(Global_Setup.sConfigFolder))
                {
                    configFilePath = string.Empty;
                }
                else
                {
                    configFilePath = System.IO.Path.Combine(Global.ProductConfig.InstallDir, Global_Setup.sConfigFolder + @"\Configuration.config");
                }

                try
                {
                    if (!System.IO.File.Exists(configFilePath))
                    {
                        configFilePath = System.IO.Path.Combine(InstallChecker.GetInstallDirectoryByGUID(Global.ProductConfig.GetComponent("CONFIGURATION").Guid), Global_Setup.sConfigFolder + @"\Configuration.Config");
                    }
                }
                catch { }

                // Only for a modify that set repairRequired. With the required-only flag, just the
                // components with the Custom setup type are chosen; without it, all components
                // are. Of those, only the installed ones are repaired. With 3 chosen, the progress
                // counter is 4, one extra for the final completion call.
                if (Global_Setup.bModify && repairRequired == true)
                {
                    SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(), "bModify == true && repairRequired == true", SourceCode.Install.Common.SourceCodeLog.MSG_ID.Information);
                    SC_Trace.WriteIndent("Flagging components for modify scenario...");

                    List<SC_Component> repairComponents = new List<SC_Component>();
                    foreach (SC_Component comp in Global.ProductConfig.Components)
                    {
                        if (repairOnlyRequiredComponents)
                        {
                            if (comp.SetupType == SourceCode.Install.Common.SetupTypes.Custom)
                            {
                                repairComponents.Add(comp);
                                SC_Trace.Write("Flagged: " + comp.Name);
                            }
                        }
                        else
                        {
                            repairComponents.Add(comp);
                            SC_Trace.Write("Flagged: " + comp.Name);
                        }
                    }

                    SC_Trace.WriteUnindent("Finished flagging components for modify scenario.");

                    SourceCode.Install.Common.SourceCodeLog.LogMsg(ToString(), "repairOnlyRequiredComponents == " + repairOnlyRequiredComponents.ToString().ToLower(), SourceCode.Install.Common.SourceCodeLog.MSG_ID.Information);

                    //Initialize the progress bar for the step of execution that we're up to...
                    int iProgressCounter = repairComponents.Count + 1;
                    UpdateComponentProgressEvent(-1, iProgressCounter, 0);
                    SC_Trace.WriteIndent("Repairing components for modify scenario...");

                    foreach (SC_Component comp in repairComponents)
                    {
                        if (comp.ComponentInstalled)
                        {
                            ProgressMessageUpdateEvent(Global.Language.GetVariable("PROGRESS_FINALIZE"));
                            UpdateComponentProgressEvent(0, iProgressCounter, 1);
                            if (System.IO.File.Exists(comp.Msi))
                            {
                                repair(comp.Msi, string.Empty, false, repairOnlyRequiredComponents);
                            }
                            else
                            {
                                repair(comp.Guid, string.Empty, false, repairOnlyRequiredComponents);
                            }
                        }
                    }

                    UpdateComponentProgressEvent(0, iProgressCounter, iProgressCounter);
                    SC_Trace.WriteUnindent("Finished repairing components for modify scenario.");

                    // Rename and restore the configuration.config to not lose our settings
                    SC_Trace.WriteIndent("Restoring backed up config files for modify-remove scenario...");
                    Config.SetConfigFiles2();

                    if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Modify || Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PreDeploy || Global_Setup.bModify)
                    {
                        //Only prompt for Host server connection if not all components were removed
                        bool promptForHostServerConnection = false;

                        // The config restore below runs only if some selected component is no
                        // longer installed, which means the modify removed something. The first
                        // such component ends the search.
                        for (int i = 0; i < Global.ProductConfig.Components.Count; i++)
                        {
                            SC_Component comp = Global.ProductConfig.Components[i];

                            if (comp.ComponentSelected && !InstallChecker.IsProductInstalledByGUID(comp.Guid))
                            {
                                promptForHostServerConnection = true;
                                break;
                            }
                        }

                        if (promptForHostServerConnection)
                        {
                            SourceCodeLog.LogMsg("Installer", "Modify scenario: At least one component was removed. Starting to restore config files from backup folder " + Global.sBackupPath + " ...", SourceCodeLog.MSG_ID.Information);

                            if (System.IO.Directory.Exists(Global.sBackupPath))
                            {
                                List<string> binConfigFilePaths = new List<string>();
                                SourceCodeLog.LogMsg("Installer", "Building config file restore list...", SourceCodeLog.MSG_ID.Information);

                                // Each config file setting's name is expanded through ReplaceVars.
                                // A file is added at most once, and only if it exists and its
                                // settings have MsiForceOverwrite set.
                                foreach (string key in Global.cfgFilesSettings.Keys)
                                {
                                    ComponentConfigFiles config = Global.cfgFilesSettings[key];

                                    foreach (string cfgKey in config.ConfigFiles.Keys)
                                    {
                                        ConfigUpdateSettings updateSettings = config.ConfigFiles[cfgKey];

                                        string fileName = Config.ReplaceVars(updateSettings.FileName);

                                        if (System.IO.File.Exists(fileName) && updateSettings.MsiForceOverwrite && !binConfigFilePaths.Contains(fileName))
                                        {
                                            binConfigFilePaths.Add(fileName);
                                            SourceCodeLog.LogMsg("Installer", fileName + " added to config file restore list.", SourceCodeLog.MSG_ID.Information);
                                        }

                                    }
                                }

                                System.IO.DirectoryInfo parentDir = new System.IO.DirectoryInfo(Global.sBackupPath);
                                System.IO.DirectoryInfo[] backupDirectories = parentDir.GetDirectories();

                                foreach (string binPath in binConfigFilePaths)
                                {
                                    //Find base backup file name
                                    string backupFileName = binPath.Substring(binPath.IndexOf("\\") + 1);

                                    foreach (System.IO.DirectoryInfo dir in backupDirectories)
                                    {
                                        string backupFile = System.IO.Path.Combine(dir.FullName, backupFileName);
                                        if (System.IO.File.Exists(backupFile))
                                        {
                                            SourceCodeLog.LogMsg("Installer", "Backup file for " + binPath + " located in " + backupFile, SourceCodeLog.MSG_ID.Information);
                                            System.IO.File.Copy(backupFile, binPath, true);
                                            SourceCodeLog.LogMsg("Installer", backupFile + " successfully restored to " + binPath, SourceCodeLog.MSG_ID.Information);
                                            SC_Trace.Write(backupFile + " successfully restored to " + binPath);
                                        }
                                    }
                                    
                                }

                            }
                            else
                            {
                                SC_Trace.Write("Skipping config file backup restore, backup directory does not exist.");
                            }
                        }
                    }

                    SC_Trace.WriteIndent("Finished restoring backed up config files for modify-remove scenario.");
                }

                // These restores run after all MSI work, so the preserved values are written into
                // the newly laid-down files: backup files, web security settings (empty unless
                // upgrading), then component XML entries for the EndOfInstall window.
                RestoreBackupFiles();

                RestoreWebSecuritySettings(preservedWebSecuritySettings);

                SetupManager.Files.Configuration.RestoreComponentXmlFileEntries(ProductConfig.RestorationWindow.EndOfInstall);

                // On an upgrade with any license except smartforms, each saved Solution node whose
                // Name is not already in the current file is imported and appended under the first
                // Solutions element. For example, saved A and B against a current A adds only B.
                if (Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.Upgrade && !Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.blackpoint_smartforms)))
                {
                    //Preserved K2ForSharepoint.Config file KWF 12 settings restore
                    if (preservedNodes != null)
                    {
                        SC_Trace.Write("Found {0} candidate nodes to preserve {0}", preservedNodes.Count);
                        // Check if we need to restore K2ForSharePoint.config
                        if (System.IO.File.Exists(sharePointConfigPath))
                        {
                            SC_Trace.Write("Found K2ForSharePoint.config file");

                            XmlDocument restoreXmlDoc = new XmlDocument();
                            restoreXmlDoc.Load(sharePointConfigPath);
                            XmlNode restoreNode = restoreXmlDoc.SelectSingleNode("//Solutions");

                            // Every current Solution element must have a Name attribute, since the
                            // indexer result is dereferenced directly.
                            List<string> restoredNodes = restoreXmlDoc.SelectNodes("//Solution").Cast<XmlNode>().Select(node => node.Attributes["Name"].Value).ToList();

                            SC_Trace.Write("There are currently: {0} nodes in the file and {1} on the preserve list", restoredNodes.Count, preservedNodes.Count);

                            foreach (XmlNode prNode in preservedNodes)
                            {
                                string prsName = prNode.Attributes["Name"].Value;
                                // No 4.7.x component writes to the K2ForSharepoint.config file any more (meaning it is not part of the upgrade list:
                                //     S2014: The restore node is null, cannot add new node to undefined parent 
                                //     S2010/13: This saves a (possibly) deprecated 12 component
                                if (!restoredNodes.Contains(prsName))
                                {
                                    SC_Trace.Write("Node {0} not on the present list, restoring...", prsName);
                                    restoreNode.AppendChild(restoreXmlDoc.ImportNode(prNode, true));
                                }
                                else
                                {
                                    SC_Trace.Write("Node {0} is on the present list, ignored.", prsName);
                                }
                            }

                            restoreXmlDoc.Save(sharePointConfigPath);
                            SC_Trace.Write("Done updating nodes.");
                        }
                        else
                        {
                            SC_Trace.Write("{0} file no longer exists, will not restore.", sharePointConfigPath);
                        }
                    }
                }

                // When updating, every installed component is repaired through repairOnUpgrade.
                // Then installed, selected components with UnconfigureOnUpgrade have their
                // shortcuts removed.
                if (Global_Setup.bAlowUpdate)
                {
                    // Ensure that any components the user wants us to install is actually setup correctly to be installed
                    int iProgressCounter = Global.ProductConfig.Components.Count + 1;
                    UpdateComponentProgressEvent(-1, iProgressCounter, 0);

                    int iPatches = 0;
                    SC_Trace.WriteIndent("Repairing after upgrade...");

                    foreach (SC_Component comp in Global.ProductConfig.Components)
                    {
                        iPatches++;
                        if (comp.ComponentInstalled)
                        {
                            ProgressMessageUpdateEvent(Global.Language.GetVariable("PROGRESS_FINALIZE"));
                            UpdateComponentProgressEvent(iPatches, Global.ProductConfig.Components.Count, 1);
                            SC_Trace.WriteIndent("Repairing component: " + comp.Name);
                            // We're just doing a patch update now!
                            repairOnUpgrade(comp.Msi, string.Empty, false);
                            SC_Trace.WriteUnindent("Finished repairing component: " + comp.Name);
                        }
                    }

                    UpdateComponentProgressEvent(0, iProgressCounter, iProgressCounter);
                    SC_Trace.WriteUnindent("Finished repairing after upgrade.");

                    // Remove shortcuts of components that have UnconfigureOnUpgrade as false 
                    string searchComponentTypes = string.Empty;

                    foreach (SC_Component comp in Global.ProductConfig.Components)
                    {
                        if (comp.ComponentInstalled && comp.ComponentSelected && comp.UnconfigureOnUpgrade)
                        {
                            // Types are joined with a trailing comma. "SERVER,WORKSPACE," splits
                            // with StringSplitOptions.None into SERVER, WORKSPACE and a final
                            // empty entry, which RemoveIcons also receives.
                            searchComponentTypes += comp.ComponentType + ",";
                        }
                    }

                    if (!string.IsNullOrEmpty(searchComponentTypes))
                    {
                        // Lets configure
                        SourceCodeLog.LogMsg(ToString(), "Removing configuration settings", SourceCodeLog.MSG_ID.Information);

                        try
                        {
                            ProgressMessageUpdateEvent("Removing shortcuts");
                            Global.bRemoveShortcuts = true;
                            Global.aSmartConfigure.Clear();
                            UnInstall.RemoveIcons(searchComponentTypes.Trim().Split(new string[] { "," }, StringSplitOptions.None));
                        }
                        catch (Exception configError)
                        {
                            SourceCodeLog.LogMsg(ToString(), "Shortcut removal failed: " + configError.Message, SourceCodeLog.MSG_ID.Warning);
                        }
                    }
                }

                // We do this here to see if we can remove any lingering shortcuts left in the start menu
                if (Global_Setup.bAlowUpdate || Global.ProductConfig.InstallType == SourceCode.Install.Common.SC_Product.INSTALLTYPE.PatchUpdate)
                {
                    // Do not do this at this stage in the remove scenario this could later prove troublesome - good to note here for the future.
                    if (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Remove)
                    {
                        // This mirrors the save step earlier: the server's mail template and host
                        // server config, the workspace web service entries and the toolbox
                        // registry are put back. It runs for update or PatchUpdate, and never for
                        // Remove.
                        if (Global.ProductConfig.GetComponent("SERVER").ComponentInstalled)
                        {
                            SC_Trace.WriteIndent("Restoring mail template...");
                            RestoreMailTemplate();
                            SC_Trace.WriteUnindent("Finished restoring mail template.");

                            RenameHostServerConfig();
                        }

                        if (Global.ProductConfig.GetComponent("WORKSPACE").ComponentInstalled)
                        {
                            SC_Trace.WriteIndent("Restoring custom K2Services entries...");

                            //Restore HostServer and ProcessPort overrrides
                            RestoreK2ServicesCustomEntries();

                            SC_Trace.WriteIndent("Finished restoring custom K2Services entries.");
                        }

                        RestoreVSToolboxRegistry();
                    }
                }

                // Ensure that the HOW DO I GSG link is created for the current language.
                EnsureGSG();

                //Change the help links for documentation components
                if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.belbera_doc))
                    || Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.blackpoint_doc)))
                {

                    // For documentation license types, BaseUrl in the help topics file is
                    // rewritten. Removal points it at the fixed online address. Other paths point
                    // it at the license-specific local help file under the install directory.
                    string sHelpTopicFile = System.IO.Path.Combine(Global.ProductConfig.InstallDir, @"Bin\HelpTopics.xml");

                    if (System.IO.File.Exists(sHelpTopicFile))
                    {
                        XmlDocument sHelpTopicXml = new XmlDocument();
                        sHelpTopicXml.Load(sHelpTopicFile);
                        XmlNode sHelpTopicPath = sHelpTopicXml.DocumentElement.SelectSingleNode("BaseUrl");

                        if (sHelpTopicPath != null)
                        {
                            string sHelpFile = string.Empty;
                            if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Remove)
                            {
                                sHelpFile = "http://help.vendor.example/en/UserGuide.aspx?page";
                            }
                            else
                            {
                                sHelpFile = (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.belbera_doc)) ? @"Help\K2belbera.chm" : @"Help\K2blackpoint.chm");
                            }

                            sHelpTopicPath.InnerText = System.IO.Path.Combine(Global.ProductConfig.InstallDir, sHelpFile);
                            sHelpTopicXml.Save(sHelpTopicFile);
                        }
                    }
                }

                // Setup shortcuts are checked for the base license types and the smartforms
                // shortcuts for the smartforms type. Removal checks neither.
                if (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Remove)
                {
                    if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.belbera))
                            || Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.blackpoint)))
                    {
                        EnsureSetupShortcuts();
                    }
                    else if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.blackpoint_smartforms)))
                    {
                        EnsureSFShortcuts();
                    }
                }

                //If the HOSTSERVERCONNECTIONSTRING contains a value and the launching machine doesn't have CALRELIO installed
                //KWF 4.6.2 and subsequent will fail.  This code ensures that the KWF registration has a working connection string
                if (System.IO.File.Exists(configFilePath))
                {
                    // Appending an attribute whose name already exists on the element replaces the
                    // old one in XmlAttributeCollection. So the connectionString entry's value,
                    // and each database/add node's connectionstring attribute, end up holding
                    // exactly the values written here. The second value is the master connection
                    // string derived from Global.sDbConnectionString.
                    XmlDocument configurationDoc = new XmlDocument();
                    configurationDoc.Load(configFilePath);

                    XmlElement rootElement = configurationDoc.DocumentElement;
                    XmlNode hostConnectionString = rootElement.SelectSingleNode("configurationdatabase").SelectSingleNode("add [@key = 'connectionString']");

                    XmlAttribute valueAttrib = configurationDoc.CreateAttribute("value");
                    valueAttrib.Value = Global.sDbConnectionString;
                    hostConnectionString.Attributes.Append(valueAttrib);

                    //write host server cs to configuration objects as well
                    XmlNodeList databaseAttribs = rootElement.SelectNodes("database/add");
                    DatabaseFunctions.DBConnection dbMasterConnection = DatabaseFunctions.GetDBConnectionInfo(Global.sDbConnectionString);
                    foreach (XmlNode configObj in databaseAttribs)
                    {
                        XmlAttribute connAttrib = configurationDoc.CreateAttribute("connectionstring");
                        connAttrib.Value = dbMasterConnection.MasterConnectionString;
                        configObj.Attributes.Append(connAttrib);
                    }
                    
                    configurationDoc.Save(configFilePath);

                    SourceCodeLog.LogMsg(ToString(), "CALRELIO Database connectionstring updated.", SourceCodeLog.MSG_ID.Information);
                }

                //This actually gets called by the UI method and then again here
                if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Remove)
                {
                    // For a removal, the package is removed. If the machine config fix flag is
                    // set, the product folders are deleted, then the GAC files for the license
                    // type, along with machine config entries for the base types.
                    RemovePackage();

                    // remove any other remnants
                    if (Global_Setup.bFixMachineConfig)
                    {
                        string sPaths = Environment.GetEnvironmentVariable("CommonProgramFiles");
                        if (Global.bK264bit)
                        {
                            // On 64-bit, the x86 common files path is derived by swapping the
                            // ProgramFiles value for ProgramFiles(x86). For example, C:\Program
                            // Files\Common Files becomes C:\Program Files (x86)\Common Files. Both
                            // trees are then cleaned.
                            string s64 = sPaths.Replace(Environment.GetEnvironmentVariable("ProgramFiles"), Environment.GetEnvironmentVariable("ProgramFiles(x86)"));
                            Global_Setup.DeleteFolderStructure(new string[] {
                        Global_Setup.sPath,
                        System.IO.Path.Combine(s64, "Microsoft Shared\\web server extensions\\12\\TEMPLATE\\LAYOUTS\\k2belberapages"),
                        System.IO.Path.Combine(s64, "Microsoft Shared\\web server extensions\\12\\TEMPLATE\\LAYOUTS\\webworkflow"),
                        System.IO.Path.Combine(s64, "Microsoft Shared\\web server extensions\\14\\TEMPLATE\\LAYOUTS\\k2belberapages"),
                        System.IO.Path.Combine(s64, "Microsoft Shared\\web server extensions\\14\\TEMPLATE\\LAYOUTS\\webworkflow"),
                        System.IO.Path.Combine(s64,"CALRELIO BelbeRa"),
                        System.IO.Path.Combine(sPaths, "Microsoft Shared\\web server extensions\\12\\TEMPLATE\\LAYOUTS\\k2belberapages"),
                        System.IO.Path.Combine(sPaths, "Microsoft Shared\\web server extensions\\12\\TEMPLATE\\LAYOUTS\\webworkflow"),
                        System.IO.Path.Combine(sPaths, "Microsoft Shared\\web server extensions\\14\\TEMPLATE\\LAYOUTS\\k2belberapages"),
                        System.IO.Path.Combine(sPaths, "Microsoft Shared\\web server extensions\\14\\TEMPLATE\\LAYOUTS\\webworkflow"),
                        System.IO.Path.Combine(sPaths,"CALRELIO BelbeRa")});
                        }
                        else
                        {
                            Global_Setup.DeleteFolderStructure(new string[] {
                        Global_Setup.sPath,
                        System.IO.Path.Combine(sPaths, "Microsoft Shared\\web server extensions\\12\\TEMPLATE\\LAYOUTS\\k2belberapages"),
                        System.IO.Path.Combine(sPaths, "Microsoft Shared\\web server extensions\\12\\TEMPLATE\\LAYOUTS\\webworkflow"),
                        System.IO.Path.Combine(sPaths, "Microsoft Shared\\web server extensions\\14\\TEMPLATE\\LAYOUTS\\k2belberapages"),
                        System.IO.Path.Combine(sPaths, "Microsoft Shared\\web server extensions\\14\\TEMPLATE\\LAYOUTS\\webworkflow"),
                        System.IO.Path.Combine(sPaths,"CALRELIO BelbeRa")});
                        }
                        if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.belbera))
                            || Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.blackpoint)))
                        {
                            // Clean Up GAC Files
                            SourceCode.Install.Common.FileRegister.RemoveGACFiles();

                            RemoveMachingConfigEntries();
                        }
                        else if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.blackpoint_smartforms)))
                        {
                            // Clean Up GAC Files
                            SourceCode.Install.Common.FileRegister.RemoveSmartFormsGACFiles();
                        }
                    }
                }

                // Orphaned shortcuts are cleared on every path, removal included.
                removeOrphanShortcuts();

                try
                {
                    // Remnant cleanup for the belbera license. Any exception is only traced, so a
                    // locked or missing folder does not end the run.
                    if (Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.belbera)))
                    {
                        RemovePandDBetaRemnants();
                        RemovePandDRemnants();
                        SourceCode.Install.Common.Classes.IO.DeleteFolder(Global.ProductConfig.InstallDir + @"\CALRELIO Package and Deploy Setup");
                    }
                }
                catch (Exception err)
                {
                    SC_Trace.Write("Unable to remove P&D remnants: {0}", err.ToString());
                }

                RemoveBeta2Remnants();
                SC_Trace.Write("Start remove old SP Configuration wizard");
                // The old configuration wizard is removed only on upgrade, with the belbera
                // license and with the MOSS2010 component present.
                if (Global.AnyComponentPresent(new string[] { "MOSS2010" }) &&
                    Global.ProductConfig.LicenseType.Equals(SourceCode.Install.Common.Classes.Helper.GetStringValue((LicenseType)(int)LicenseType.belbera)) &&
                    Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Upgrade)
                {
                    SC_Trace.Write("Remove old SP Configuration wizard");
                    RemoveOldK2ConfigurationWizard();
                    SC_Trace.Write("Successfully removed SP Configuration wizard");
                }

                //Code to ensure KWF cascaded object deployment packages are still allowed to work...
                RemovePointKeys();

                //Remove Redundant TP2 RTM SIP Shortcut
                RemoveSIPShortcut();

                //Force fix registry dirs after uninstall
                FixRegistryInstallDirs();

                RemoveAnyRemainingOldComponents();

                // And the NCW and Rebranding Service
                if (Global.ProductConfig.BelberaLicense && Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Remove)
                {
                    // On a full removal with a belbera license, the product's registry nodes are
                    // deleted as the last registry step.
                    SetupManager.Files.UnInstall.RemoveSourceCodeRegistryNodes();
                }

                // The last cleanup step; the only remaining work is closing the trace block.
                CopyRedist(false);

                SC_Trace.WriteUnindent("Finished with main installer thread.");
            }
            catch (Exception ex)
            {
                // Any exception that escapes the steps above ends the pass early. The global error
                // flag is set, and the message and stack trace are recorded, so the rest of the
                // sequence is skipped.
                Global_Setup.bErrors = true;
                SourceCodeLog.LogMsg(ToString(), "Exception occurred in main install() method: " + ex.Message, SourceCodeLog.MSG_ID.Error);
                SC_Trace.WriteUnindent("Exception occurred in main installer thread: " + ex.Message + " StackTrace: " + ex.StackTrace);
            }

            // Outside the try, so the UI is told the worker has finished whether the pass
            // completed or stopped in the catch.
            WorkerProcessFinishedEvent();
        }
    }
}
